/*
 * Prepares an order for payment. OrderPrepare validates the request and rewrites the swap-purchase
 * and gift rows inside a POS transaction. It then reloads the order and its goods, groups the
 * goods into sub-tickets by the store's split mode, stamps package numbers and checks stock. Next
 * it hands the ticket to OrderProc.PreparePaymoney and maps the result into an R_OrderPrepare.
 * OrderPrepare_Receive runs only the later half on a ticket the caller has already built, and
 * OrderPrepare_PreSale stores a transfer date on a presale order and returns its stored totals.
 * Each method signals failure by returning false, mostly with msgInfo set, and leaves prepareOut
 * null on its early failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OrderService.Data;
using CommonService;
using CommonService.Utils.Common;
using CommonService.PubData;
using DataProvider;
using OrderService.Order;
using static OrderService.Data.OrderCommReqAndRes;
namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// 准备订单付款
        /// </summary>
        public static bool OrderPrepare(string SMG_hyid, P_OrderPrepare paramInfo, out R_OrderPrepare prepareOut, out MsgInfo msgInfo)
        {
            // Both out values are cleared first, so every early return below hands the caller a
            // defined null pair.
            msgInfo = null;
            prepareOut = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("准备付款", "数据缺失", "");
                return false;
            }
            // Order source is required up front; the receive branch later feeds it to int.Parse,
            // so a non-numeric value would throw there.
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

            // A selection sign of 0 may not come with any swap or gift goods. A request carrying
            // either list must set a nonzero sign or it is refused before any database work.
            if (paramInfo.promotionGoodsSelectSign == 0)
            {
                if ((paramInfo.exchangeGoodsInfoList != null && paramInfo.exchangeGoodsInfoList.Count > 0) || (paramInfo.giftGoodsList != null && paramInfo.giftGoodsList.Count > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单促销商品标记无效");
                    return false;
                }
            }
            // Deposit orders need a phone because it is copied onto the ticket further down when
            // the order function is the deposit one.
            if (paramInfo.orderFunction == (int)OrderFunctionEnum.定金单 && string.IsNullOrEmpty(paramInfo.phone))
            {
                msgInfo = ErrorMsg.E2001("定金单电话信息无效！");
                return false;
            }
            // Normalises the transfer date to dash separators and at most ten characters, so a
            // value shaped yyyy.MM.dd HH:mm becomes yyyy-MM-dd. A shorter value keeps its length.
            if (!string.IsNullOrEmpty(paramInfo.transferDate))
            {
                paramInfo.transferDate = paramInfo.transferDate.Replace(".", "-");
                paramInfo.transferDate = paramInfo.transferDate.Replace("/", "-");
                if (paramInfo.transferDate.Length > 10)
                {
                    paramInfo.transferDate = paramInfo.transferDate.Substring(0, 10);
                }

            }

            // Set to true as soon as any promotion row is saved, and cleared only just before the
            // successful return. The finally block therefore deletes the swap and gift rows on any
            // later false return or exception.
            bool bUpdatePrepareInfo = false;
            try
            {
                // Saved swap goods (dz) and gift goods (hl); each stays null when its request list
                // is empty and both are passed on to PreparePaymoney.
                List<Goods> goodsList_dz = null;
                List<Goods> goodsList_hl = null;

                // With any promotion goods selected, the old rows of each supplied kind are
                // replaced inside one transaction on the POS provider.
                if ((paramInfo.exchangeGoodsInfoList != null && paramInfo.exchangeGoodsInfoList.Count > 0) || (paramInfo.giftGoodsList != null && paramInfo.giftGoodsList.Count > 0))
                {
                    IDataProvider dataProvider_pos;
                    dataProvider_pos = CommonService.Utils.Db.DbHelper.PosProvider();
                    CommonService.Utils.Db.DbHelper.BeginTransaction(dataProvider_pos);
                    try
                    {
                        bool accout_OK = false;

                        P_AddGoodsInfo addGoodsInfo = new P_AddGoodsInfo();
                        addGoodsInfo.orderNo = paramInfo.orderNo;
                        addGoodsInfo.sktno = paramInfo.sktno;
                        addGoodsInfo.storeCode = paramInfo.storeCode;
                        addGoodsInfo.ddly = paramInfo.ddly;
                        addGoodsInfo.ddlx = paramInfo.ddlx;

                        // Running item sequence shared by both loops, so gift rows continue after
                        // the swap rows: with two swaps numbered 0 and 1, the first gift gets 2.
                        int tznmid = 0;

                        if (paramInfo.exchangeGoodsInfoList != null && paramInfo.exchangeGoodsInfoList.Count > 0)
                        {
                            // Earlier swap rows for the order are deleted before reinserting, so
                            // calling prepare again replaces the selection rather than adding to
                            // it.
                            OrderDB.Delete_ORDER_ITEM(dataProvider_pos, addGoodsInfo.orderNo, "", int.Parse(addGoodsInfo.storeCode), "", out msgInfo, ExchangeGoodsEnum.换购品);

                            goodsList_dz = new List<CommonService.PubData.Goods>();
                            foreach (OrderService.Data.OrderCommReqAndRes.R_PromationGoods exchangeGoodsInfo in paramInfo.exchangeGoodsInfoList)
                            {
                                CommonService.PubData.Goods exchangeGood = GoodsAssign(exchangeGoodsInfo);
                                // The marker "1" tags swap goods here and "2" tags gifts in the
                                // loop below; the finally cleanup and the delete calls select rows
                                // by these kinds through ExchangeGoodsEnum.
                                exchangeGood.PromotionGoodsbj = "1";
                                exchangeGood.Cxdbh = exchangeGoodsInfo.cxdbh;
                                exchangeGood.Cxfaid = exchangeGoodsInfo.cxfaid;
                                exchangeGood.Cxfaxh = exchangeGoodsInfo.cxfaxh;
                                // Sale money is list price times quantity, and the discount is the
                                // gap to the promotion price times quantity. Example: price 30,
                                // count 2, promotion price 10 gives SaleMoney 60 and Discount 40.
                                exchangeGood.SaleMoney = CommonUtils.RoundMoney(exchangeGood.Price * exchangeGood.SaleCount);
                                exchangeGood.PromotionPrice = CommonUtils.StringToMoney(exchangeGoodsInfo.promotionPrice);

                                exchangeGood.Discount = CommonUtils.RoundMoney((exchangeGood.Price - exchangeGood.PromotionPrice) * exchangeGood.SaleCount);
                                accout_OK = OrderDB.SaveORDER_ITEM(dataProvider_pos, addGoodsInfo, exchangeGood, out msgInfo, true, tznmid);
                                tznmid++;

                                // A failed save rolls back every row written in this transaction
                                // and returns; the finally block still runs and, if an earlier
                                // item set the flag, issues its own deletes.
                                if (!accout_OK)
                                {
                                    msgInfo = ErrorMsg.E2001("促销商品处理失败！" + msgInfo.msg);
                                    CommonService.Utils.Db.DbHelper.RollBackTransaction(dataProvider_pos);
                                    return false;
                                }
                                goodsList_dz.Add(exchangeGood);
                                bUpdatePrepareInfo = true;
                            }
                        }

                        if (paramInfo.giftGoodsList != null && paramInfo.giftGoodsList.Count > 0)
                        {
                            // Gift rows get the same replace-then-insert treatment as swap rows,
                            // but keep list-price sale money and no promotion price or discount.
                            OrderDB.Delete_ORDER_ITEM(dataProvider_pos, addGoodsInfo.orderNo, "", int.Parse(addGoodsInfo.storeCode), "", out msgInfo, ExchangeGoodsEnum.赠品);

                            goodsList_hl = new List<CommonService.PubData.Goods>();
                            foreach (OrderService.Data.OrderCommReqAndRes.R_PromationGoods giftInfo in paramInfo.giftGoodsList)
                            {
                                CommonService.PubData.Goods gift = GoodsAssign(giftInfo);
                                gift.PromotionGoodsbj = "2";
                                gift.Cxdbh = giftInfo.cxdbh;
                                gift.Cxfaid = giftInfo.cxfaid;
                                gift.Cxfaxh = giftInfo.cxfaxh;
                                gift.SaleMoney = CommonUtils.RoundMoney(gift.Price * gift.SaleCount);

                                accout_OK = OrderDB.SaveORDER_ITEM(dataProvider_pos, addGoodsInfo, gift, out msgInfo, true, tznmid);
                                tznmid++;

                                if (!accout_OK)
                                {
                                    msgInfo = ErrorMsg.E2001("促销商品处理失败！" + msgInfo.msg);
                                    CommonService.Utils.Db.DbHelper.RollBackTransaction(dataProvider_pos);
                                    return false;
                                }
                                goodsList_hl.Add(gift);
                                bUpdatePrepareInfo = true;
                            }
                        }
                        // Every failed save has already returned, so reaching here with at least
                        // one list present means the last save succeeded and the transaction is
                        // committed.
                        if (accout_OK)
                        {
                            CommonService.Utils.Db.DbHelper.CommitTransaction(dataProvider_pos);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception in the promotion branch, including a non-numeric store
                        // code in int.Parse, rolls back and fails the call.
                        msgInfo = ErrorMsg.E2001("促销商品处理失败！" + ex.Message);
                        CommonService.Utils.Db.DbHelper.RollBackTransaction(dataProvider_pos);
                        return false;
                    }
                }
                else
                {
                    // With no promotion goods in the request, all earlier promotion rows are
                    // removed so a previous choice does not linger. A failure here is rolled back
                    // and otherwise ignored, and preparation goes on.
                    IDataProvider dataProvider_pos;
                    dataProvider_pos = CommonService.Utils.Db.DbHelper.PosProvider();
                    CommonService.Utils.Db.DbHelper.BeginTransaction(dataProvider_pos);
                    try
                    {
                        OrderDB.Delete_ORDER_ITEM(dataProvider_pos, paramInfo.orderNo, "", int.Parse(paramInfo.storeCode), "", out msgInfo, ExchangeGoodsEnum.所有促销商品);
                        CommonService.Utils.Db.DbHelper.CommitTransaction(dataProvider_pos);
                    }
                    catch (Exception)
                    {
                        CommonService.Utils.Db.DbHelper.RollBackTransaction(dataProvider_pos);
                    }

                }



                
                // The order is read after the promotion writes; when it is missing, msgInfo comes
                // from GetOrderInfo itself.
                TicketInfo ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (ticketInfo == null)
                {

                    return false;
                }
                // Orders in statuses 1, 3, 4 or 6 are refused; any other status may be prepared.
                if (ticketInfo.Status == 1 || ticketInfo.Status == 4 || ticketInfo.Status == 3 || ticketInfo.Status == 6)
                {

                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }
                // The receive path applies when the stored order is already a counter pickup or
                // the request asks for receiving; only orders with Jylx 0 qualify.
                if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.收款台取单 || paramInfo.receiveSign == true)
                {
                    if (ticketInfo.Jylx != 0)
                    {
                        msgInfo = ErrorMsg.E2001("退款订单不允许收单！");
                        return false;
                    }
                    // Moving the order to the requesting counter also clears its record number,
                    // which is only set again below when the request carries a positive jlbh.
                    if (ticketInfo.VellavanNo != paramInfo.sktno)
                    {
                        ticketInfo.VellavanNo = paramInfo.sktno;
                        ticketInfo.Jlbh = 0;
                    }
                    if (paramInfo.receiveSkyid != 0)
                    {
                        ticketInfo.Skyid = paramInfo.receiveSkyid;
                    }
                    ticketInfo.OrderFunction = (int)OrderFunctionEnum.收款台取单;
                    ticketInfo.Ddly = int.Parse(paramInfo.ddly);
                    // The counter, cashier, function and source changes are saved before goods are
                    // loaded, and a failed save ends the call.
                    if (!OrderDB.ChangeOrderForReceive(ticketInfo, out msgInfo))
                    {
                        return false;
                    }
                }
                // Only a plain sale takes the requested function; an order already stored with
                // another function keeps it.
                if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.普通销售 && paramInfo.orderFunction != (int)OrderFunctionEnum.普通销售)
                {
                    ticketInfo.OrderFunction = paramInfo.orderFunction;
                }
                if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.定金单)
                {
                    // For deposit orders the sale money is replaced by the deposit amount from the
                    // request, so later totals work from that figure.
                    ticketInfo.Phone = paramInfo.phone;
                    ticketInfo.SaleMoney = CommonUtils.StringToMoney(paramInfo.djdAmount);
                }

                //先获取商品信息
                if (CheckXCX(paramInfo.ddly))
                {
                    // For sources that CheckXCX accepts, goods come from the member's shopping
                    // cart keyed by SMG_hyid; otherwise they are read from the stored order items.
                    ticketInfo.GoodsList = OrderProc_SMG.GetShopCartGoodsList_SMG(SMG_hyid, paramInfo.ddly, int.Parse(paramInfo.storeCode), out msgInfo, 1);
                }

                else
                {
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, 0, (int)QuantityEnum.普通商品, false,-1);

                }
                if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单无商品");
                    return false;
                }
                // A delivery list in the request takes precedence over the one stored with the
                // order.
                if (paramInfo.deliveryList != null)
                {
                    ticketInfo.DeliveryList = paramInfo.deliveryList;
                }
                else
                {
                    ticketInfo.DeliveryList = OrderDB.GetDELIVERYList(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                }

                // A warehouse in the request applies to every good. Otherwise each good takes the
                // warehouse of the delivery entry with the same original order number and store
                // id, the last match winning. Those entries must be JDDeliveryInfo for the cast to
                // succeed.
                if (!string.IsNullOrEmpty(paramInfo.ckdd))
                {
                    foreach (Goods goodsinfo in ticketInfo.GoodsList)
                    {
                        goodsinfo.Ckdd = paramInfo.ckdd;
                    }
                }
                else
                {
                    if (ticketInfo.DeliveryList != null)
                    {
                        foreach (Goods goodsinfo in ticketInfo.GoodsList)
                        {
                            foreach (DELIVERYITEM deliveryinfo in ticketInfo.DeliveryList)
                            {
                                if (deliveryinfo.originalOrderNo == goodsinfo.OriginalOrderNo && deliveryinfo.originalStoreId == goodsinfo.OriginalStoreId)
                                {
                                    goodsinfo.Ckdd = ((JDDeliveryInfo)deliveryinfo).ckbm;
                                }
                            }
                        }
                    }

                }

                // When the caller supplies a positive record number, the larger of it and a
                // freshly issued one is used: caller 105 and generator 103 give 105. A non-numeric
                // jlbh throws from long.Parse, which the outer try does not catch, so only the
                // finally cleanup runs.
                if (!string.IsNullOrEmpty(paramInfo.jlbh) && long.Parse(paramInfo.jlbh) > 0)
                {
                    long jlbh = OrderProc.GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                    if (jlbh <= 0)
                    {
                        msgInfo = ErrorMsg.E2001("准备付款,记录编号获取失败！");
                        return false;
                    }
                    ticketInfo.Jlbh = Math.Max(long.Parse(paramInfo.jlbh), jlbh);
                }

                // The store configuration selects how goods are split into sub-tickets (XPHLY) and
                // whether package numbers are stamped (BGHQD).
                ConfigData.ConfigDataItem configItemInfo = BaseService.Common.ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                List<ShopEmployeeInfo> salerInfoList = new List<ShopEmployeeInfo>();
                //默认为非联营_按小票划分
                if (configItemInfo.XPHLY == 1)
                {
                    string csmc = string.Empty;
                    string csdm = string.Empty;
                    int csdm_dept = 0;
                    // Fills the counter's department code prefix and department id, which decide
                    // which goods are pooled into one sub-ticket.
                    BaseService.Common.VELLAVANProc.GetCSMCDM(int.Parse(paramInfo.storeCode), ticketInfo.VellavanNo, ref csmc, ref csdm, ref csdm_dept);

                    int csdm_length = csdm.Length;
                    // Sub-ticket numbers in this mode are assigned here: the first group gets 0
                    // and each new group takes the next number.
                    int highlight = 0;

                    for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                    {
                        bool isFind = false;
                        int index = 0;
                        Goods goodsInfo = new Goods();
                        goodsInfo = ticketInfo.GoodsList[i];

                        if (salerInfoList.Count == 0)
                        {
                            ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();
                            // The first good opens group 0 under the counter's department when its
                            // department code starts with the counter prefix, otherwise under its
                            // own department.
                            if (!string.IsNullOrEmpty(csdm) && (goodsInfo.DeptCode.Substring(0, csdm_length) == csdm))
                            {
                                shopEmployeeInfo.PersonDeptCode = csdm;
                                shopEmployeeInfo.PersonDeptId = csdm_dept;
                            }
                            else
                            {
                                shopEmployeeInfo.PersonDeptCode = goodsInfo.DeptCode;
                                shopEmployeeInfo.PersonDeptId = goodsInfo.DeptId;
                            }
                            shopEmployeeInfo.TicktInx = highlight;
                            shopEmployeeInfo.MaxInx = 0;
                            shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                            salerInfoList.Add(shopEmployeeInfo);
                            goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;
                            goodsInfo.SubTicktInx = highlight;

                        }
                        else
                        {
                            for (int j = 0; j < salerInfoList.Count; j++)
                            {
                                // A good joins a group when both codes share the counter prefix,
                                // or when the department codes are equal. Example with prefix
                                // "01": goods "0102" and "0107" share group 0, with item positions
                                // 0 and 1, while "0301" opens group 1.
                                if (((!string.IsNullOrEmpty(csdm)) && (salerInfoList[j].PersonDeptCode.Substring(0, csdm_length) == (goodsInfo.DeptCode.Substring(0, csdm_length))) && (goodsInfo.DeptCode.Substring(0, csdm_length) == csdm)) || salerInfoList[j].PersonDeptCode == goodsInfo.DeptCode)
                                {
                                    isFind = true;
                                    index = j;
                                    break;
                                }
                            }
                            if (isFind)
                            {
                                // MaxInx counts the goods already placed in a group, so each
                                // good's SubGoodsInx is its 0-based position inside its
                                // sub-ticket.
                                salerInfoList[index].MaxInx = salerInfoList[index].MaxInx + 1;
                                goodsInfo.SubGoodsInx = salerInfoList[index].MaxInx;
                                goodsInfo.SubTicktInx = index;

                            }
                            else
                            {
                                ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();
                                shopEmployeeInfo.PersonDeptCode = goodsInfo.DeptCode;
                                shopEmployeeInfo.PersonDeptId = goodsInfo.DeptId;
                                highlight += 1;
                                shopEmployeeInfo.TicktInx = highlight;
                                shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                                shopEmployeeInfo.MaxInx = 0;
                                salerInfoList.Add(shopEmployeeInfo);
                                goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;
                                goodsInfo.SubTicktInx = highlight;
                            }
                        }
                    }
                }//按营业员
                else if (configItemInfo.XPHLY == 2)
                {
                    // Grouping by salesperson: goods with the same PersonId share a group, and the
                    // group keeps the sub-ticket number already on its first good instead of
                    // renumbering.
                    for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                    {
                        bool isFind = false;
                        int index = 0;
                        Goods goodsInfo = new Goods();
                        goodsInfo = ticketInfo.GoodsList[i];
                        Person personInfo = null;
                        if (salerInfoList.Count == 0)
                        {
                            ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();

                            shopEmployeeInfo.TicktInx = goodsInfo.SubTicktInx;
                            shopEmployeeInfo.MaxInx = 0;
                            shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                            // The group's department comes from the salesperson record; a failed
                            // lookup is logged and fails the whole preparation.
                            if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, "", goodsInfo.PersonId, ((int)LimitTypeEnum.营业员).ToString(), out personInfo, out msgInfo) && personInfo != null)
                            {
                                shopEmployeeInfo.PersonDeptId = personInfo.PersonDeptId;
                                shopEmployeeInfo.PersonDeptCode = personInfo.PersonDeptCode;
                            }
                            else
                            {
                                msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                                LogHelper.Info("", "OrderPrepare", msgInfo.msg ?? "");
                                return false;
                            }
                            salerInfoList.Add(shopEmployeeInfo);
                            goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;

                        }
                        else
                        {
                            for (int j = 0; j < salerInfoList.Count; j++)
                            {
                                if (salerInfoList[j].PersonId == goodsInfo.PersonId)
                                {
                                    isFind = true;
                                    index = j;
                                    break;
                                }
                            }
                            if (isFind)
                            {
                                salerInfoList[index].MaxInx = salerInfoList[index].MaxInx + 1;
                                goodsInfo.SubGoodsInx = salerInfoList[index].MaxInx;

                            }
                            else
                            {
                                ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();
                                shopEmployeeInfo.TicktInx = goodsInfo.SubTicktInx;
                                shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                                if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, "", goodsInfo.PersonId, ((int)LimitTypeEnum.营业员).ToString(), out personInfo, out msgInfo) && personInfo != null)
                                {
                                    shopEmployeeInfo.PersonDeptId = personInfo.PersonDeptId;
                                    shopEmployeeInfo.PersonDeptCode = personInfo.PersonDeptCode;
                                }
                                else
                                {
                                    msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                                    LogHelper.Info("", "OrderPrepare", msgInfo.msg ?? "");
                                    return false;
                                }
                                shopEmployeeInfo.MaxInx = 0;
                                salerInfoList.Add(shopEmployeeInfo);
                                goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;
                            }
                        }
                    }
                }
                //按小票
                else
                {
                    // Grouping by existing sub-ticket: goods with the same SubTicktInx share a
                    // group, whose department and salesperson are taken from its first good.
                    for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                    {
                        bool isFind = false;
                        int index = 0;
                        Goods goodsInfo = new Goods();
                        goodsInfo = ticketInfo.GoodsList[i];
                        if (salerInfoList.Count == 0)
                        {
                            ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();
                            shopEmployeeInfo.PersonDeptCode = goodsInfo.DeptCode;
                            shopEmployeeInfo.PersonDeptId = goodsInfo.DeptId;
                            shopEmployeeInfo.TicktInx = goodsInfo.SubTicktInx;
                            shopEmployeeInfo.MaxInx = 0;
                            shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                            salerInfoList.Add(shopEmployeeInfo);
                            goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;
                        }
                        else
                        {
                            for (int j = 0; j < salerInfoList.Count; j++)
                            {
                                if (salerInfoList[j].TicktInx == goodsInfo.SubTicktInx)
                                {
                                    isFind = true;
                                    index = j;
                                    break;
                                }
                            }
                            if (isFind)
                            {
                                salerInfoList[index].MaxInx = salerInfoList[index].MaxInx + 1;
                                goodsInfo.SubGoodsInx = salerInfoList[index].MaxInx;
                            }
                            else
                            {
                                ShopEmployeeInfo shopEmployeeInfo = new ShopEmployeeInfo();
                                shopEmployeeInfo.PersonDeptCode = goodsInfo.DeptCode;
                                shopEmployeeInfo.PersonDeptId = goodsInfo.DeptId;
                                shopEmployeeInfo.TicktInx = goodsInfo.SubTicktInx;
                                shopEmployeeInfo.PersonId = goodsInfo.PersonId;
                                shopEmployeeInfo.MaxInx = 0;
                                salerInfoList.Add(shopEmployeeInfo);
                                goodsInfo.SubGoodsInx = shopEmployeeInfo.MaxInx;
                            }
                        }
                    }
                }

                // The groups are attached to the ticket so PreparePaymoney and the response can
                // see them.
                ticketInfo.SalerInfoList = salerInfoList;

                // Unless BGHQD is "-1", each good gets a package number made of BGHQD, the order
                // number, its group's 1-based position padded to the width of the group count,
                // then the count. Example: BGHQD "P", order "A1", 12 groups: goods in the third
                // group get "PA10312".
                if (configItemInfo.BGHQD != "-1")
                {
                    int count = ticketInfo.SalerInfoList.Count;
                    int index = 1;
                    foreach (ShopEmployeeInfo salerInfo in ticketInfo.SalerInfoList)
                    {
                        foreach (Goods goodInfo in ticketInfo.GoodsList)
                        {
                            if (goodInfo.SubTicktInx == salerInfo.TicktInx)
                            {
                                goodInfo.PackageNo = configItemInfo.BGHQD + ticketInfo.OrderNo + index.ToString().PadLeft(count.ToString().Length, '0') + count;
                            }
                        }
                        index++;
                    }
                }

                VELLAVAN vellaVanInfo;
                // The counter configuration must exist; a missing one fails preparation after the
                // goods have been grouped.
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellaVanInfo, out msgInfo);

                if (vellaVanInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }


                // Stock is checked against the prepared goods before any amounts are computed.
                if (!CheckStock(ticketInfo, out msgInfo, 0))
                {
                    return false;
                }

                // Payments already recorded for the order are loaded, and cashier details are
                // required only when the ticket names a cashier.
                ticketInfo.PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);
                if (ticketInfo.Skyid > 0)
                {
                    ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (ticketInfo.SKYInfo == null)
                    {
                        return false;
                    }
                }
                ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo);
                List<PreSaleDateItem> ysDateList;
                List<OrderService.Data.OrderCommReqAndRes.R_PromationGoods> exchangeGoodsInfoList;
                List<OrderService.Data.OrderCommReqAndRes.R_PromationGoods> giftGoodsList;
                ticketInfo.TjrCode = paramInfo.tjrCode;
                // PreparePaymoney computes the amounts from the ticket and the saved promotion
                // goods. It returns the presale dates and the swap and gift goods still on offer,
                // and receives the selection sign, normalised transfer date, presale number and
                // contract number.
                if (!OrderProc.PreparePaymoney(ticketInfo, goodsList_dz, goodsList_hl, out msgInfo, out ysDateList, out exchangeGoodsInfoList, out giftGoodsList, paramInfo.promotionGoodsSelectSign, paramInfo.transferDate, ysdbh: paramInfo.ysdbh,xshth:ticketInfo.Xshth))
                {
                    return false;
                }

                // On counter pickups with a delivery list in the request, customer details are
                // saved; any exception is only logged and does not fail preparation.
                if (ticketInfo.OrderFunction == (int)OrderFunctionEnum.收款台取单 && paramInfo.deliveryList!=null )
                {
                    try
                    {
                        List<PlatformService.Data.PlatformOrderData.P_SaveGKXXitem> SaveGKXXitemList;
                        string errMsg = null;
                        SaveGKXXitemList = OrderService.Order.PlatProc.GetSaveGKXXParam(paramInfo.storeCode, paramInfo.deliveryList, out errMsg);
                        if (SaveGKXXitemList != null)
                        {
                            PlatformService.Proc.PlatformProc.SaveGKXX(SaveGKXXitemList, out errMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("保存顾客信息失败", ex);
                        LogHelper.Info("保存顾客信息失败","");
                    }
                }

                // OrderPrepareAssign builds the response; a message from it counts as failure, and
                // the still-set flag then makes the finally block remove the promotion rows.
                prepareOut = OrderPrepareAssign(ticketInfo, ysDateList, exchangeGoodsInfoList, giftGoodsList, out msgInfo);
                if (msgInfo != null)
                {
                    return false;
                }
                // Clearing the flag keeps the promotion rows saved in this call, since preparation
                // succeeded.
                bUpdatePrepareInfo = false;
                return true;
            }
            finally
            {
                // Runs outside any transaction, and its delete results in msgInfo1 are discarded
                // so they cannot replace the message returned to the caller.
                if (bUpdatePrepareInfo)
                {//促销商品处理失败后，要把已经插入的订单项删除

                    MsgInfo msgInfo1 = null;
                    IDataProvider dataProvider_pos;
                    dataProvider_pos = CommonService.Utils.Db.DbHelper.PosProvider();

                    if (paramInfo.exchangeGoodsInfoList != null && paramInfo.exchangeGoodsInfoList.Count > 0)
                    {
                        OrderDB.Delete_ORDER_ITEM(dataProvider_pos, paramInfo.orderNo, "", int.Parse(paramInfo.storeCode), "", out msgInfo1, ExchangeGoodsEnum.换购品);
                    }
                    if (paramInfo.giftGoodsList != null && paramInfo.giftGoodsList.Count > 0)
                    {
                        OrderDB.Delete_ORDER_ITEM(dataProvider_pos, paramInfo.orderNo, "", int.Parse(paramInfo.storeCode), "", out msgInfo1, ExchangeGoodsEnum.赠品);
                    }

                }

            }
        }
        /// <summary>
        /// Prepares a counter-pickup ticket that the caller has already loaded, with StoreCode,
        /// VellavanNo, OrderNo and GoodsList filled. It skips request validation, promotion row
        /// handling and sub-ticket grouping, and passes the original orders to the amount
        /// calculation.
        /// </summary>
        public static bool OrderPrepare_Receive(TicketInfo ticketInfo, List<OriginalOrderList> originalOrderLists, out R_OrderPrepare prepareOut, out MsgInfo msgInfo)
        {
            msgInfo = null;
            prepareOut = null;
            try
            {
                // A new record number is always taken here, whereas OrderPrepare keeps the larger
                // of the caller's and the generated one.
                long jlbh = OrderProc.GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                if (jlbh <= 0)
                {
                    msgInfo = ErrorMsg.E2001("准备付款,记录编号获取失败！");
                    return false;
                }
                ticketInfo.Jlbh = jlbh;

                ConfigData.ConfigDataItem configItemInfo = BaseService.Common.ConfigProc.GetConfigData(ticketInfo.StoreCode, out msgInfo);
                // Stock is checked before amounts are computed, with the same mode argument as in
                // OrderPrepare.
                if (!CheckStock(ticketInfo, out msgInfo, 0))
                {
                    return false;
                }

                // Cashier details are loaded only when the ticket names a cashier, and a missing
                // record fails the call.
                if (ticketInfo.Skyid > 0)
                {
                    ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                    if (ticketInfo.SKYInfo == null)
                    {
                        return false;
                    }
                }
                ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo);
                List<PreSaleDateItem> ysDateList;
                List<OrderService.Data.OrderCommReqAndRes.R_PromationGoods> exchangeGoodsInfoList;
                List<OrderService.Data.OrderCommReqAndRes.R_PromationGoods> giftGoodsList;
                // The original orders tell the amount calculation that this is a received order.
                // No swap or gift selection is passed.
                if (!OrderProc.PreparePaymoney(ticketInfo, null, null, out msgInfo, out ysDateList, out exchangeGoodsInfoList, out giftGoodsList, originalOrderLists: originalOrderLists,xshth:""))
                {
                    return false;
                }
                prepareOut = new R_OrderPrepare();
                prepareOut.goodsList = new List<R_OrderGoods>();
                // The payable total is money minus discount minus reduction preferential plus tax:
                // 100 - 10 - 2 + 5 gives 93.
                prepareOut.totalAmount = CommonUtils.MoneyToString(ticketInfo.TotalMoney - ticketInfo.TotalDiscount - ticketInfo.TotalDecPreferential + ticketInfo.TotalTaxMoney);
                prepareOut.totalCount = ticketInfo.TotalCount.ToString();
                prepareOut.totalTaxAmount = CommonUtils.MoneyToString(ticketInfo.TotalTaxMoney);
                prepareOut.totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount);
                prepareOut.deliveryList = ticketInfo.DeliveryList;
                prepareOut.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecDiscount);
                prepareOut.decPreferentialMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecPreferential);
                prepareOut.jlbh = ticketInfo.Jlbh.ToString();
                prepareOut.serverBillId = ticketInfo.CrmServiceBillId.ToString();
                prepareOut.orderNo = ticketInfo.OrderNo;
                prepareOut.sktno = ticketInfo.VellavanNo;
                prepareOut.storeCode = ticketInfo.StoreCode;
                prepareOut.ddly = ((int)ticketInfo.Ddly).ToString();
                prepareOut.orderFunction = ticketInfo.OrderFunction;
                // Every ticket good is mapped into the response in list order.
                foreach (Goods goodsInfo in ticketInfo.GoodsList)
                {
                    R_OrderGoods r_OrderGoods = GoodsAssign(goodsInfo);
                    prepareOut.goodsList.Add(r_OrderGoods);
                }
                if (ysDateList != null)
                {
                    prepareOut.ysDateList = ysDateList;
                }

                if (exchangeGoodsInfoList != null && exchangeGoodsInfoList.Count > 0)
                {
                    foreach (R_PromationGoods exchangeGoodsInfo in exchangeGoodsInfoList)
                    {
                        // GetPromationGoods is called with 1 for swap goods and 0 for gifts. Any
                        // message it returns aborts the call with prepareOut already partly
                        // filled, and null results are skipped.
                        R_PromationGoods r_ExchangeGoodsInfo = GetPromationGoods(1, ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, exchangeGoodsInfo, out msgInfo);
                        if (msgInfo != null)
                        {
                            return false;
                        }
                        if (r_ExchangeGoodsInfo != null)
                        {
                            prepareOut.exchangeGoodsBillInfoList.Add(r_ExchangeGoodsInfo);
                        }
                    }
                }
                if (giftGoodsList != null && giftGoodsList.Count > 0)
                {
                    foreach (R_PromationGoods giftInfo in giftGoodsList)
                    {
                        R_PromationGoods r_GiftInfo = GetPromationGoods(0, ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, giftInfo, out msgInfo);
                        if (msgInfo != null)
                        {
                            return false;
                        }
                        if (r_GiftInfo != null)
                        {
                            prepareOut.giftGoodsBillList.Add(r_GiftInfo);
                        }
                    }
                }
                // The salesperson groups are passed through as the caller built them, since this
                // path does no regrouping.
                prepareOut.salerInfoList = ticketInfo.SalerInfoList;

                // A message that PreparePaymoney or the last promotion lookup left alongside
                // success still turns the result into false, even though prepareOut has been
                // filled.
                if (msgInfo != null)
                {
                    return false;
                }
                return true;
            }
            finally
            {

            }
        }

        /// <summary>
        ///  预售单准备付款（退定金时）
        /// </summary>
        public static bool OrderPrepare_PreSale(OrderService.Data.OrderCommReqAndRes.P_OrderPrepare paramInfo, out OrderService.Data.OrderCommReqAndRes.R_OrderPrepare prepareOut, out MsgInfo msgInfo)
        {
            // Presale preparation for deposit refunds; request checks mirror OrderPrepare but no
            // promotion goods are handled.
            msgInfo = null;
            prepareOut = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("准备付款", "数据缺失", "");
                return false;
            }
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
            // A presale request must carry a transfer date; unlike OrderPrepare, it is stored as
            // given without separator or length normalisation.
            if (paramInfo.orderFunction == (int)OrderFunctionEnum.预售单 && string.IsNullOrEmpty(paramInfo.transferDate))
            {
                msgInfo = ErrorMsg.E2001("预售单记账日期无效！");
                return false;
            }
            // When the order is missing, msgInfo comes from GetOrderInfo itself.
            TicketInfo ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (ticketInfo == null)
            {

                return false;
            }
            // Only orders still in presale status can be prepared here.
            if (ticketInfo.Status != (int)TicketInfoStatusEnum.预售)
            {
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }
           
        
                //先获取商品信息
                ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, 0, (int)QuantityEnum.普通商品, false, -1);
                // A missing or empty goods list means the order has no goods.
                if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单无商品");
                    return false;
                }
         
            // The transfer date is written onto the order before the response is built, so a
            // failure here returns without output.
            if (!OrderDB.UpdataORDER_JZRQ_ForPreSale(ticketInfo.OrderNo, paramInfo.transferDate, out msgInfo, "", ""))
            {
                return false;
            }
            
            prepareOut = new R_OrderPrepare();
            prepareOut.goodsList = new List<R_OrderGoods>();
            // The total is money minus discount only; tax and reduction preferential are not
            // applied, so 100 and 10 give 90.
            prepareOut.totalAmount = CommonUtils.MoneyToString(ticketInfo.TotalMoney- ticketInfo.TotalDiscount);
            prepareOut.totalCount = ticketInfo.TotalCount.ToString();
            prepareOut.totalDiscount = CommonUtils.MoneyToString(ticketInfo.TotalDiscount);
            // One decMoney field carries the reduction discount when it is nonzero, otherwise the
            // reduction preferential.
            if (ticketInfo.TotalDecDiscount != 0)
            {
                prepareOut.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecDiscount);
            }
            else
            {
                prepareOut.decMoney = CommonUtils.MoneyToString(ticketInfo.TotalDecPreferential);
            }
            prepareOut.jlbh = ticketInfo.Jlbh.ToString();
            prepareOut.serverBillId = ticketInfo.CrmServiceBillId.ToString();
            prepareOut.orderNo = ticketInfo.OrderNo;
            prepareOut.sktno = ticketInfo.VellavanNo;

            // Goods are mapped into the response in the order they were read from the order items.
            foreach (Goods goodsInfo in ticketInfo.GoodsList)
            {
                R_OrderGoods r_OrderGoods = GoodsAssign(goodsInfo);
                prepareOut.goodsList.Add(r_OrderGoods);
            }

            // A message left by the goods read or the date update fails the call even though
            // prepareOut has been built.
            if (msgInfo != null)
            {
                return false;
            }
            return true;

        }
    }
}
