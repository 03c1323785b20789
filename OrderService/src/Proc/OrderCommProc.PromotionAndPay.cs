using BaseService.Common;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using GoodsService.Bussiness;
using OrderService.Data;
using OrderService.Order;
using System;
using System.Collections.Generic;
using System.Linq;



namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// Validates the request, loads the order, splits its goods into sales receipts, checks
        /// stock, runs promotion pricing and builds the response with exchange and gift goods.
        /// Returns false with msgInfo set on any failure; prepareOut stays null unless the
        /// promotion step succeeded.
        /// </summary>
        public static bool PrepareCalculatePromotion(string SMG_hyid, OrderCommReqAndRes.P_OrderPrepare paramInfo, out OrderCommReqAndRes.R_OrderPrepare prepareOut, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            prepareOut = null;
            if (paramInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("准备付款", "数据缺失", "");

                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单来源无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单信息无效");
                return false;
            }
            // Exchange and gift goods may only be submitted when the promotion selection sign is
            // set.
            if (paramInfo.promotionGoodsSelectSign == 0)
            {
                if ((paramInfo.exchangeGoodsInfoList != null && paramInfo.exchangeGoodsInfoList.Count > 0) || (paramInfo.giftGoodsList != null && paramInfo.giftGoodsList.Count > 0))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单促销商品标记无效");
                    return false;
                }
            }
            if (paramInfo.orderFunction == (int)OrderFunction.DJD)//定金单特殊处理
            {
                if (string.IsNullOrEmpty(paramInfo.phone))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("定金单电话信息无效！");
                    return false;
                }
            }
            // Dots and slashes become dashes, and anything after 10 characters, such as a time
            // part, is cut. A value in the form yyyy/MM/dd hh:mm becomes yyyy-MM-dd.
            if (!string.IsNullOrEmpty(paramInfo.transferDate))
            {
                paramInfo.transferDate = paramInfo.transferDate.Replace(".", "-");
                paramInfo.transferDate = paramInfo.transferDate.Replace("/", "-");
                if (paramInfo.transferDate.Length > 10)
                {
                    paramInfo.transferDate = paramInfo.transferDate.Substring(0, 10);
                }
            }


            try
            {
                //查询订单基本信息
                TicketInfo orderInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);

                if (orderInfo == null)
                {
                    return false;
                }
                // Orders in status 1, 3, 4 or 6 cannot be prepared; every other status can.
                if (!(orderInfo.Status != 1 && orderInfo.Status != 4 && orderInfo.Status != 3) || orderInfo.Status == 6)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }

                // The order function is only taken from the request when the stored order has none
                // (0); a non-zero stored value is never overwritten.
                if (orderInfo.OrderFunction == 0 && paramInfo.orderFunction != 0)
                {
                    orderInfo.OrderFunction = paramInfo.orderFunction;
                }
                //定金单订单特殊处理
                if (orderInfo.OrderFunction == (int)OrderFunction.DJD)
                {
                    //订金单电话信息
                    orderInfo.Phone = paramInfo.phone;
                    // For a deposit order, the requested deposit amount replaces the stored sale
                    // amount before pricing.
                    orderInfo.SaleMoney = CommonUtils.StringToMoney(paramInfo.djdAmount);

                }

                // For these order sources, goods come from the member's shopping cart rather than
                // the stored order lines.
                if (CheckXCX(paramInfo.ddly))
                {
                    //微协议购物车信息
                    orderInfo.GoodsList = OrderProc_SMG.GetShopCartGoodsList_SMG(SMG_hyid, paramInfo.ddly, int.Parse(paramInfo.storeCode), out msgInfo);
                }
                else
                {
                    orderInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                }
                if (orderInfo.GoodsList == null || orderInfo.GoodsList.Count <= 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单无商品");
                    return false;
                }

                if (paramInfo.deliveryList != null)
                {
                    orderInfo.DeliveryList = paramInfo.deliveryList;
                }
                else
                {
                    orderInfo.DeliveryList = OrderDB.GetDELIVERYList(int.Parse(orderInfo.StoreCode), orderInfo.OrderNo, out msgInfo);
                }

                //传递仓库代码
                if (!string.IsNullOrEmpty(paramInfo.ckdd))
                {
                    foreach (Goods goods in orderInfo.GoodsList)
                    {
                        goods.Ckdd = paramInfo.ckdd;
                    }
                }
                else if (orderInfo.DeliveryList != null)
                {
                    foreach (Goods goods in orderInfo.GoodsList)
                    {
                        foreach (DELIVERYITEM deliveryInfo in orderInfo.DeliveryList)
                        {
                            if (deliveryInfo.originalOrderNo == goods.OriginalOrderNo && deliveryInfo.originalStoreId == goods.OriginalStoreId)
                            {
                                // This cast throws unless every matching delivery entry is a
                                // JDDeliveryInfo.
                                goods.Ckdd = ((JDDeliveryInfo)deliveryInfo).ckbm;
                            }
                        }
                    }
                }

                //导购人处理
                ConfigData.ConfigDataItem configInfo = ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                List<ShopEmployeeInfo> shopEmployeeInfoList = new List<ShopEmployeeInfo>();
                // Mode 1 groups goods into receipts by department code. All departments whose code
                // starts with the supermarket code are merged onto one receipt. Receipt indexes
                // are assigned here, 0, 1, 2 and so on, in order of first appearance, so each
                // receipt's index matches its position in the list.
                if (configInfo.XPHLY == 1)
                {
                    string csmcCodeStr = string.Empty;
                    string csmcNameStr = string.Empty;
                    int csmcDeptId = 0;
                    VELLAVANProc.GetCSMCDM(int.Parse(paramInfo.storeCode), orderInfo.VellavanNo, ref csmcCodeStr, ref csmcNameStr, ref csmcDeptId);

                    //根据超市码单存储导购信息
                    int csmcCodeLength = csmcNameStr.Length;
                    int iTicktInx = 0;
                    for (int i = 0; i < orderInfo.GoodsList.Count; i++)
                    {
                        bool isContain = false;
                        int iFind = 0;

                        Goods goods = new Goods();
                        goods = orderInfo.GoodsList[i];
                        if (shopEmployeeInfoList.Count == 0)
                        {
                            //系统消费小票号处理 获取系统消费小票号
                            ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                            // The first receipt takes the supermarket code and department when the
                            // goods' department matches the prefix. Otherwise it takes the goods'
                            // own department.
                            if (!string.IsNullOrEmpty(csmcNameStr) && goods.DeptCode.Substring(0, csmcCodeLength) == csmcNameStr)
                            {
                                shopInfo.PersonDeptCode = csmcNameStr;
                                shopInfo.PersonDeptId = csmcDeptId;
                            }
                            else
                            {
                                shopInfo.PersonDeptCode = goods.DeptCode;
                                shopInfo.PersonDeptId = goods.DeptId;
                            }
                            shopInfo.TicktInx = iTicktInx;
                            shopInfo.MaxInx = 0;
                            shopInfo.PersonId = goods.PersonId;
                            shopEmployeeInfoList.Add(shopInfo);
                            goods.SubGoodsInx = shopInfo.MaxInx;
                            goods.SubTicktInx = iTicktInx;
                        }
                        else
                        {
                            for (int a = 0; a < shopEmployeeInfoList.Count; a++)
                            {
                                if (!string.IsNullOrEmpty(csmcNameStr) && shopEmployeeInfoList[a].PersonDeptCode.Substring(0, csmcCodeLength) == goods.DeptCode.Substring(0, csmcCodeLength) && goods.DeptCode.Substring(0, csmcCodeLength) == csmcNameStr)
                                {
                                    isContain = true;
                                    iFind = a;
                                    break;
                                }
                                else if (shopEmployeeInfoList[a].PersonDeptCode == goods.DeptCode)
                                {
                                    isContain = true;
                                    iFind = a;
                                    break;
                                }
                            }
                            if (isContain)
                            {
                                // SubGoodsInx numbers the goods within a receipt from 0, so the
                                // second item on a receipt gets 1.
                                shopEmployeeInfoList[iFind].MaxInx += 1;
                                goods.SubGoodsInx = shopEmployeeInfoList[iFind].MaxInx;
                                goods.SubTicktInx = iFind;
                            }
                            else
                            {
                                ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                                shopInfo.PersonDeptCode = goods.DeptCode;
                                shopInfo.PersonDeptId = goods.DeptId;
                                // A new department opens the next receipt number. The counter only
                                // increases, so receipt indexes stay unique.
                                iTicktInx += 1;
                                shopInfo.TicktInx = iTicktInx;
                                shopInfo.PersonId = goods.PersonId;
                                shopInfo.MaxInx = 0;
                                shopEmployeeInfoList.Add(shopInfo);
                                goods.SubGoodsInx = shopInfo.MaxInx;
                                goods.SubTicktInx = iTicktInx;
                            }
                        }
                    }
                }
                else if (configInfo.XPHLY == 2)
                {
                    //按照营业员
                    for (int i = 0; i < orderInfo.GoodsList.Count; i++)
                    {
                        bool isContain = false;
                        int iFind = 0;

                        Goods goods = new Goods();
                        goods = orderInfo.GoodsList[i];
                        CommonService.PubData.Person person = null;
                        if (shopEmployeeInfoList.Count == 0)
                        {
                            //当前商品的导购营业员信息不同，则重新生成一张小票导购，否则保持
                            ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                            shopInfo.TicktInx = goods.SubTicktInx;
                            shopInfo.MaxInx = 0;
                            shopInfo.PersonId = goods.PersonId;

                            //根据营业员姓名查询导购信息 营业员服务
                            if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, "", goods.PersonId, "2", out person, out msgInfo) && person != null)
                            {
                                shopInfo.PersonDeptId = person.PersonDeptId;
                                shopInfo.PersonDeptCode = person.PersonDeptCode;
                            }
                            else
                            {
                                msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息查找失败！");

                                LogHelper.Info("", "PrepareCalculatePromotion", msgInfo.msg ?? "", "");
                                return false;
                            }

                            shopEmployeeInfoList.Add(shopInfo);
                            goods.SubGoodsInx = shopInfo.MaxInx;
                        }
                        else
                        {
                            for (int a = 0; a < shopEmployeeInfoList.Count; a++)
                            {
                                if (shopEmployeeInfoList[a].PersonId == goods.PersonId)
                                {
                                    isContain = true;
                                    iFind = a;
                                    break;
                                }
                            }
                            if (isContain)
                            {
                                shopEmployeeInfoList[iFind].MaxInx += 1;
                                goods.SubGoodsInx = shopEmployeeInfoList[iFind].MaxInx;
                            }
                            else
                            {
                                ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                                shopInfo.TicktInx = goods.SubTicktInx;
                                shopInfo.PersonId = goods.PersonId;

                                //根据营业员姓名查询导购信息 营业员服务
                                if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, "", goods.PersonId, "2", out person, out msgInfo) && person != null)
                                {
                                    shopInfo.PersonDeptId = person.PersonDeptId;
                                    shopInfo.PersonDeptCode = person.PersonDeptCode;
                                }
                                else
                                {
                                    msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息查找失败！");

                                    LogHelper.Info("", "PrepareCalculatePromotion", msgInfo.msg ?? "", "");
                                    return false;
                                }


                                shopInfo.MaxInx = 0;
                                shopEmployeeInfoList.Add(shopInfo);
                                goods.SubGoodsInx = shopInfo.MaxInx;
                            }
                        }
                    }
                }
                else//按营业员部门区分小票
                {
                    //根据导购编码单存储导购信息
                    for (int i = 0; i < orderInfo.GoodsList.Count; i++)
                    {
                        bool isContain = false;
                        int iFind = 0;

                        Goods goods = new Goods();
                        goods = orderInfo.GoodsList[i];
                        if (shopEmployeeInfoList.Count == 0)
                        {
                            ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                            shopInfo.PersonDeptCode = goods.DeptCode;
                            shopInfo.PersonDeptId = goods.DeptId;
                            shopInfo.TicktInx = goods.SubTicktInx;
                            shopInfo.MaxInx = 0;
                            shopInfo.PersonId = goods.PersonId;
                            shopEmployeeInfoList.Add(shopInfo);
                            goods.SubGoodsInx = shopInfo.MaxInx;
                        }
                        else
                        {
                            for (int a = 0; a < shopEmployeeInfoList.Count; a++)
                            {
                                if (shopEmployeeInfoList[a].TicktInx == goods.SubTicktInx)
                                {
                                    isContain = true;
                                    iFind = a;
                                    break;
                                }
                            }
                            if (isContain)
                            {
                                shopEmployeeInfoList[iFind].MaxInx += 1;
                                goods.SubGoodsInx = shopEmployeeInfoList[iFind].MaxInx;
                            }
                            else
                            {
                                ShopEmployeeInfo shopInfo = new ShopEmployeeInfo();
                                shopInfo.PersonDeptCode = goods.DeptCode;
                                shopInfo.PersonDeptId = goods.DeptId;
                                shopInfo.TicktInx = goods.SubTicktInx;
                                shopInfo.PersonId = goods.PersonId;
                                shopInfo.MaxInx = 0;
                                shopEmployeeInfoList.Add(shopInfo);
                                goods.SubGoodsInx = shopInfo.MaxInx;
                            }
                        }
                    }
                }
                orderInfo.SalerInfoList = shopEmployeeInfoList;
                // A prefix of "-1" turns package numbering off entirely.
                if (configInfo.BGHQD != "-1")
                {
                    int totalTicketCount = orderInfo.SalerInfoList.Count;
                    int ticketCount = 1;
                    foreach (var shopEmployee in orderInfo.SalerInfoList)
                    {
                        foreach (var goodsInfo in orderInfo.GoodsList)
                        {
                            if (goodsInfo.SubTicktInx == shopEmployee.TicktInx)
                            {
                                // The package number is prefix + order number + zero-padded
                                // receipt number + receipt count. For example, with prefix "P",
                                // order "A1", 12 receipts and the 3rd receipt, it is "P" + "A1" +
                                // "03" + "12", giving "PA10312". All goods on the same receipt
                                // share it.
                                goodsInfo.PackageNo = configInfo.BGHQD + orderInfo.OrderNo + ticketCount.ToString().PadLeft(totalTicketCount.ToString().Length, '0') + totalTicketCount;
                            }
                        }
                        ticketCount++;
                    }
                }

                //查询款台配置
                VELLAVAN VELLAVANInfo;
                VELLAVANProc.GetVELLAVANInfo(orderInfo.VellavanNo, orderInfo.StoreCode, out VELLAVANInfo, out msgInfo);
                if (VELLAVANInfo == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }

                //优先检查库存 顺序不要改变
                if (!CheckStock(orderInfo, out msgInfo))
                {
                    return false;
                }

                //查询订单付款信息
                orderInfo.PayList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, out msgInfo);

                //查询订单扫银联信息
                if (orderInfo.Skyid > 0)
                {
                    orderInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (orderInfo.SKYInfo == null)
                    {
                        return false;
                    }
                }



                //查询会员信息
                orderInfo.Vip = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo);



                #region New

                //促销计算
                List<OrderCommReqAndRes.PreSaleDateItem> cyPromotion;
                List<OrderCommReqAndRes.R_PromationGoods> exchangePromGoodsList;
                List<OrderCommReqAndRes.R_PromationGoods> giftPromGoodsList;
                bool ret = OrderProc.PrepareCalculatePromotion(orderInfo, null, null, out msgInfo, out cyPromotion, out exchangePromGoodsList, out giftPromGoodsList, paramInfo.promotionGoodsSelectSign, paramInfo.transferDate, paramInfo.ysdbh);
                if (!ret)
                {
                    return false;
                }

                //数据填充
                prepareOut = new OrderCommReqAndRes.R_OrderPrepare();
                prepareOut.goodsList = new List<OrderCommReqAndRes.R_OrderGoods>();
                // Payable total = goods total - discount - reduction + tax. For example, 100 - 10
                // - 0.5 + 3 = 92.5.
                prepareOut.totalAmount = CommonUtils.MoneyToString(orderInfo.TotalMoney - orderInfo.TotalDiscount - orderInfo.TotalDecPreferential + orderInfo.TotalTaxMoney);
                prepareOut.totalCount = orderInfo.TotalCount.ToString();
                prepareOut.totalTaxAmount = CommonUtils.MoneyToString(orderInfo.TotalTaxMoney);
                prepareOut.totalDiscount = CommonUtils.MoneyToString(orderInfo.TotalDiscount);
                // A non-zero decimal discount is reported in preference to the preferential
                // reduction; the two are never reported together.
                if (orderInfo.TotalDecDiscount != 0)
                {
                    prepareOut.decMoney = CommonUtils.MoneyToString(orderInfo.TotalDecDiscount);
                }
                else
                {
                    prepareOut.decMoney = CommonUtils.MoneyToString(orderInfo.TotalDecPreferential);
                }
                prepareOut.jlbh = orderInfo.Jlbh.ToString();//补充
                prepareOut.serverBillId = orderInfo.CrmServiceBillId.ToString();
                prepareOut.orderNo = orderInfo.OrderNo;
                prepareOut.sktno = orderInfo.VellavanNo;
                prepareOut.storeCode = orderInfo.StoreCode;
                prepareOut.ddly = orderInfo.Ddly.ToString();
                prepareOut.orderFunction = orderInfo.OrderFunction;//定金单

                //商品处理
                foreach (Goods goodsInfo in orderInfo.GoodsList)
                {
                    var assign = GoodsAssign(goodsInfo);

                    prepareOut.goodsList.Add(assign);
                }


                if (cyPromotion != null)
                {
                    prepareOut.ysDateList = cyPromotion;
                }

                //促销相关赠品、换购商品处理
                if (exchangePromGoodsList != null && exchangePromGoodsList.Count > 0)
                {
                    foreach (OrderCommReqAndRes.R_PromationGoods exchangeGoods in exchangePromGoodsList)
                    {
                        OrderCommReqAndRes.R_PromationGoods info = GetPromationGoods(exchangeSign: 1, storeCode: orderInfo.StoreCode, sktno: orderInfo.VellavanNo, orderNo: orderInfo.OrderNo, promationGoods: exchangeGoods, msgInfo: out msgInfo);
                        // A non-null message is the failure signal. A null result with no message
                        // means the goods are simply skipped, not that the call failed.
                        if (msgInfo != null)
                        {
                            return false;
                        }

                        if (info != null)
                        {
                            prepareOut.exchangeGoodsBillInfoList.Add(info);
                        }
                    }
                }
                if (giftPromGoodsList != null && giftPromGoodsList.Count > 0)
                {
                    foreach (OrderCommReqAndRes.R_PromationGoods giftGoods in giftPromGoodsList)
                    {
                        OrderCommReqAndRes.R_PromationGoods info = GetPromationGoods(exchangeSign: 0, storeCode: orderInfo.StoreCode, sktno: orderInfo.VellavanNo, orderNo: orderInfo.OrderNo, promationGoods: giftGoods, msgInfo: out msgInfo);
                        if (msgInfo != null)
                        {
                            return false;
                        }

                        if (info != null)
                        {
                            prepareOut.giftGoodsBillList.Add(info);
                        }
                    }
                }

                // msgInfo is overwritten by every lookup above, including the pay list lookup. Any
                // message still left by the last call that set it makes the whole preparation
                // fail, even after a full response was built.
                if (msgInfo != null)
                {
                    return false;
                }

                #endregion

                return true;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Loads one exchange (exchangeSign 1) or gift (0) goods item, checks its department and
        /// price, and returns it in the promotion result shape. Returns null when it fails, with
        /// msgInfo saying why.
        /// </summary>
        public static OrderCommReqAndRes.R_PromationGoods GetPromationGoods(int exchangeSign, string storeCode, string sktno, string orderNo, OrderCommReqAndRes.R_PromationGoods promationGoods, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            OrderCommReqAndRes.R_PromationGoods billInfo = null;

            if (promationGoods == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("准备付款", "数据缺失", "");
                return billInfo;
            }
            if (string.IsNullOrEmpty(promationGoods.id))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("促销商品id无效");
                return billInfo;
            }
            if (string.IsNullOrEmpty(promationGoods.deptId))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("促销商品部门无效");
                return billInfo;
            }

            try
            {
                CommonService.PubData.VELLAVAN VELLAVANInfo;
                VELLAVANProc.GetVELLAVANInfo(sktno, storeCode, out VELLAVANInfo, out msgInfo);
                if (VELLAVANInfo == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                    return billInfo;
                }

                Goods goodsInfo = GoodsProc.GetGoodsInfo(int.Parse(storeCode), OrderJYLX.JYLX_SALE, "", orderNo, sktno, out msgInfo, 0, int.Parse(promationGoods.id));
                if (goodsInfo == null)
                {
                    return billInfo;
                }

                //非特价商品
                goodsInfo.SaleCount = 0;
                goodsInfo.InputCode = goodsInfo.Code;
                goodsInfo.GoodsGuid = System.Guid.NewGuid().ToString("N");
                goodsInfo.Stamp = "0";


                // -1 marks a store or department that was not supplied.
                int iStoreId = -1;
                int iDeptId = -1;
                if (!string.IsNullOrEmpty(promationGoods.shopId))
                {
                    iStoreId = int.Parse(promationGoods.shopId);
                }
                if (!string.IsNullOrEmpty(promationGoods.deptId))
                {
                    iDeptId = int.Parse(promationGoods.deptId);
                }


                //检查商品超市码单 商品条码需要传递部门信息。
                if (!GoodsProc.CheckGoodsBMOrCSMCDM(int.Parse(storeCode), goodsInfo, iDeptId, iStoreId, VELLAVANInfo, out msgInfo))
                {
                    return billInfo;
                }

                //非整进零
                if (!goodsInfo.Packaged)
                {
                    if (!GoodsProc.CheckGoodsBM(goodsInfo, int.Parse(promationGoods.deptId), -1, out msgInfo))
                    {
                        return billInfo;
                    }
                }
                // A zero price is accepted only for goods of type 0.
                if (goodsInfo.GoodsType != 0 && goodsInfo.Price == 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("促销商品单价无效！");
                    return billInfo;
                }

                goodsInfo.SaleMoney = CommonService.Utils.Common.CommonUtils.RoundMoney(goodsInfo.Price);

                OrderCommReqAndRes.R_OrderGoods billGoodsInfo = GoodsAssign(goodsInfo);

                #region 换购特殊性
                //如果是换购商品，进行换购商品折扣
                if (exchangeSign == 1)
                {
                    //有折扣金额时按折扣金额计算，否则按折扣率计算
                    if (double.Parse(promationGoods.zkje) != 0)
                    {
                        // A fixed discount amount takes precedence and is scaled by 0.01, so zkje
                        // "500" gives a discount of 5.
                        billGoodsInfo.discount = (double.Parse(promationGoods.zkje) * 0.01).ToString();
                    }
                    else
                    {
                        // Otherwise the discount is a percentage of the price. For example, price
                        // 50 with zkl "20" gives 50 * 20 * 0.01 = 10.
                        billGoodsInfo.discount = (goodsInfo.Price * double.Parse(promationGoods.zkl) * 0.01).ToString();
                    }
                }

                #endregion

                billInfo = new OrderCommReqAndRes.R_PromationGoods();
                // The JSON round trip copies the same-named fields from the order goods item into
                // a promotion goods item. Fields that exist only on the promotion type are filled
                // in afterwards.
                billInfo = CommonService.Utils.Common.JsonHelper.FromJson<OrderCommReqAndRes.R_PromationGoods>(CommonService.Utils.Common.JsonHelper.ToJson(billGoodsInfo));
                billInfo.cxdbh = promationGoods.cxdbh;
                billInfo.cxfaid = promationGoods.cxfaid;
                billInfo.cxfaxh = promationGoods.cxfaxh;
                billInfo.maxSaleCount = promationGoods.maxSaleCount;
                billInfo.maxSaleCountdb = promationGoods.maxSaleCountdb;
                billInfo.CompensationAmount = promationGoods.CompensationAmount;
                billInfo.promotionPrice = promationGoods.promotionPrice;

            }
            catch (Exception ex)
            {
                LogHelper.Error("GetPromationGoods异常", ex);
                msgInfo = CommonService.PubData.ErrorMsg.E1002("促销商品处理", "", ex);
            }

            return billInfo;
        }

        /// <summary>
        /// Validates and converts the payments in the request before passing them to the order
        /// processor. When clearPay is set, all payment checks are skipped and the request is
        /// passed on as it is.
        /// </summary>
        public static bool OrderAddPay(string SMG_hyid, OrderCommReqAndRes.P_OrderAddPay paramInfo, out OrderCommReqAndRes.R_OrderAddPay addPayRes, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            addPayRes = null;

            if (paramInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "数据缺失", "");

                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "订单来源无效", "");

                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "订单信息无效", "");

                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "分店无效", "");

                return false;
            }
            if (!paramInfo.clearPay)
            {
                if (paramInfo.payList == null || paramInfo.payList.Count <= 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "付款信息无效", "");

                    return false;
                }

                foreach (OrderCommReqAndRes.PayItem payInfo in paramInfo.payList)
                {
                    if (string.IsNullOrEmpty(payInfo.payType) || int.Parse(payInfo.payType) < 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "付款方式类型无效！", "");

                        return false;
                    }
                    // For pay type 7571 the code is copied from the type, so the code check below
                    // always sees a positive value.
                    if (payInfo.payType == 7571.ToString())
                    {
                        payInfo.payCode = payInfo.payType;
                    }
                    if (string.IsNullOrEmpty(payInfo.payCode) || int.Parse(payInfo.payCode) <= 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "付款方式代码无效！", "");

                        return false;
                    }
                    if (string.IsNullOrEmpty(payInfo.payAmount))
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("订单付款信息同步", "付款方式金额无效！", "");

                        return false;
                    }

                    //定金单收款方式，但是抵付金额不为0 需递交抵价券信息
                    if (payInfo.payType == 7571.ToString() && CommonService.Utils.Common.CommonUtils.StringToMoney(payInfo.payAmount) != 0)
                    {
                        if (payInfo.djdInfoList == null || payInfo.djdInfoList.Count <= 0)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E1003("定金单收款方式", "缺少定金单号！");
                            return false;
                        }
                    }

                    // An empty overflow amount is stored as "0" so later parsing does not fail.
                    if (string.IsNullOrEmpty(payInfo.overflowAmount))
                    {
                        payInfo.overflowAmount = "0";
                    }

                    payInfo.rate = payInfo.hl;
                    // The entered amount is kept as it was, and payAmount becomes the amount times
                    // the rate, rounded. For example, 100 at rate 6.5 becomes 650.
                    payInfo.payAmount_original = payInfo.payAmount;
                    payInfo.payAmount = CommonService.Utils.Common.CommonUtils.MoneyToString(CommonService.Utils.Common.CommonUtils.RoundMoney(CommonService.Utils.Common.CommonUtils.StringToMoney(payInfo.payAmount) * payInfo.rate));

                }
            }

            //添加付款信息
            bool ret = OrderProc.OrderAddPay(SMG_hyid, paramInfo, out addPayRes, out msgInfo);
            if (!ret)
            {
                return false;
            }

            return true;
        }
    }
}
