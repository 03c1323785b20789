/*
 * Two static order operations. QueryGroupBuyInfo checks the request and loads an order in status
 * 0. It fetches a group-buy record from the promotion platform and rebuilds the order's goods from
 * the record's lines, with the requesting person as salesperson. It may upload those goods to CRM,
 * then saves the order, items, delivery rows and payment data in one transaction with status 2,
 * and returns the prepared order reshaped as the response. CheckPoundage rejects orders in status
 * 1 or 4 or without goods, then hands the result to an order database query. Both report failure
 * as false plus msgInfo.
 */
using CommonService;
using CommonService.PubData;
using System;
using System.Collections.Generic;
namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        public static bool QueryGroupBuyInfo(Data.OrderCommReqAndRes.P_QueryGroupBuyInfo paramInfo, out Data.OrderCommReqAndRes.R_QueryGroupBuyInfo result, out MsgInfo msgInfo)
        {
            result = null;
            msgInfo = null;
            // Checks run in order and stop at the first failure, so msgInfo names only that one
            // problem. The group-buy number is required here, but orderNo is not checked.
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("团购信息查询", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("收款台号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.groupBuyOrderNo))
            {
                msgInfo = ErrorMsg.E2001("团购单号无效");
                return false;
            }
            try
            {
                // Int32.Parse throws on a non-numeric store code. The outer catch turns that into
                // the "exception" message. A null order returns false and keeps the msgInfo set by
                // GetOrderInfo.
                Data.TicketInfo orderInfo = Order.OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (orderInfo == null)
                {
                    return false;
                }
                // Only an order in status 0 can take a group-buy record. On success it is saved as
                // status 2, so the same order cannot be used twice.
                if (orderInfo.Status != 0)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }
                VELLAVAN vellavan;
                // The station lookup's return value is ignored. vellavan is used later for the goods
                // check and the loyalty branch.
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo);
                InterfaceParamBase ipbQuery;
                string savePath;
                // The interface parameters are read per store and per interface type. Val1 is sent
                // to the platform as the ERPID, and savePath is appended to error messages to help
                // tracing.
                ipbQuery = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(paramInfo.storeCode, ((int)POSInterfaceType.QueryGroupBuyInfo).ToString(), out savePath);
                if (ipbQuery == null)
                {
                    msgInfo = ErrorMsg.E2001("促销中台参数查找失败！" + savePath);
                    return false;
                }
                var cxQueryTGDRequest = new PlatformService.Data.PlatformDiscountData.CxQueryTGDRequest
                {
                    JLBH = paramInfo.groupBuyOrderNo,
                    ERPID = ipbQuery.Val1
                };
                PlatformService.Data.PlatformDiscountData.CxQueryTGDResponse cxQueryTGDResponse;
                cxQueryTGDResponse = PlatformService.Proc.PlatformProc.PlatformProcQueryTGD(paramInfo.storeCode, paramInfo.orderNo, cxQueryTGDRequest, out savePath);
                // A record with a null or empty goods list is treated as a failed query, because
                // no order lines could be built from it.
                if (cxQueryTGDResponse == null || cxQueryTGDResponse.goodList == null || cxQueryTGDResponse.goodList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("团购单查询失败！" + savePath);
                    return false;
                }

                orderInfo.SKYInfo = Order.OrderDB.GetOrderSKY(Int32.Parse(orderInfo.StoreCode), orderInfo.OrderNo, out msgInfo);
                Int32 personDeptId = -1;
                Int32 ShopID = -1;
                orderInfo.SalerInfoList = new List<Data.ShopEmployeeInfo>();
                Person this_Person;
                // The salesperson must resolve, or the whole operation stops. The failure is
                // logged under the "AddGoods" tag. this_Person is used again for every goods line
                // below.
                if (BaseService.Common.PersonProc.GetPerson(orderInfo.StoreCode, orderInfo.VellavanNo, paramInfo.personCode, paramInfo.personId, "2", out this_Person, out msgInfo) && this_Person != null)
                {
                    personDeptId = this_Person.PersonDeptId;
                    ShopID = this_Person.ShopID;
                    Data.ShopEmployeeInfo shopEmployeeInfo = new Data.ShopEmployeeInfo();
                    shopEmployeeInfo.TicktInx = 0;
                    shopEmployeeInfo.PersonDeptId = this_Person.PersonDeptId;
                    shopEmployeeInfo.PersonCode = this_Person.PersonCode;
                    shopEmployeeInfo.PersonId = this_Person.PersonId;
                    shopEmployeeInfo.PersonName = this_Person.PersonName;
                    shopEmployeeInfo.PersonDeptCode = this_Person.PersonDeptCode;
                    shopEmployeeInfo.PersonDeptId = this_Person.PersonDeptId;
                    shopEmployeeInfo.PersonDeptName = this_Person.PersonDeptName;
                    shopEmployeeInfo.ShopID = this_Person.ShopID;
                    orderInfo.SalerInfoList.Add(shopEmployeeInfo);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                    LogHelper.Info("", "AddGoods", msgInfo.msg ?? "");
                    return false;
                }
                // The ddlx value is compared as the numeric string of JYLX_01. Any other value,
                // null included, falls back to JYLX_02.
                OrderJYLX orderType = OrderJYLX.JYLX_02;
                if (paramInfo.ddlx == ((int)OrderJYLX.JYLX_01).ToString())
                {
                    orderType = OrderJYLX.JYLX_01;
                }
                // The goods list is replaced, not merged, so the order's lines come only from the
                // group-buy record.
                orderInfo.GoodsList = new List<Goods>();
                int ticketInx = 0;
                int crmInx = 0;
                foreach (var item in cxQueryTGDResponse.goodList)
                {
                    // Goods are looked up by the platform's SP_ID. An unknown item aborts the
                    // whole operation before anything is saved.
                    Goods goods = GoodsService.Bussiness.GoodsProc.GetGoodsInfo(Int32.Parse(orderInfo.StoreCode), orderType, "", orderInfo.OrderNo, orderInfo.VellavanNo, out msgInfo, 0, item.SP_ID, -1, null);
                    if (goods == null)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + item.SP_ID + ")信息查找失败！");
                        return false;
                    }
                    // SubGoodsInx and CrmInx both count 0, 1, 2… in the order the response lists
                    // the goods.
                    goods.SubTicktInx = 0;
                    goods.SubGoodsInx = ticketInx;
                    goods.CrmInx = crmInx;
                    goods.PersonId = this_Person.PersonId;
                    goods.PersonCode = this_Person.PersonCode;
                    goods.GoodsGuid = Guid.NewGuid().ToString("N");
                    // For GoodsType 0, the platform unit price must equal the catalog price; other
                    // types may take the platform price.
                    if (goods.GoodsType == 0 && CommonService.Utils.Common.CommonUtils.StringToMoney(item.LSDJ.ToString()) != goods.Price)
                    {
                        msgInfo = ErrorMsg.E2001("此商品不支持修改价格销售！");
                        return false;
                    }
                    goods.Price = CommonService.Utils.Common.CommonUtils.StringToMoney(item.LSDJ.ToString());
                    goods.SaleCount = (double)item.XSSL;
                    // Example: LSDJ 10.00 and XSSL 3 give SaleMoney 30.00. The check below passes
                    // only if XSJE plus ZKJE is also 30.00, for example 27.00 + 3.00. Otherwise
                    // the line is rejected as unbalanced.
                    goods.SaleMoney = CommonService.Utils.Common.CommonUtils.RoundMoney(CommonService.Utils.Common.CommonUtils.StringToMoney(item.LSDJ.ToString()) * (double)item.XSSL);
                    if (goods.SaleMoney != CommonService.Utils.Common.CommonUtils.StringToMoney(item.XSJE.ToString()) + CommonService.Utils.Common.CommonUtils.StringToMoney(item.ZKJE.ToString()))
                    {
                        msgInfo = ErrorMsg.E2001("商品" + goods.Name + "(" + goods.Id + ")销售金额与单价*数量不平！");
                        return false;
                    }
                    // The line's group-buy discount is ZKJE, 3.00 in the example above.
                    goods.GroupBuyDiscount = CommonService.Utils.Common.CommonUtils.StringToMoney(item.ZKJE.ToString());
                    if (goods.GroupBuyDiscount != 0)
                    {
                        // Every discount bill of type 26 gets the group-buy record number and a
                        // group-buy label. Int32.Parse throws on a non-numeric JLBH, which lands
                        // in the outer catch.
                        for (int i = goods.DiscountBillList.Count - 1; i >= 0; i--)
                        {
                            if (goods.DiscountBillList[i].DiscountType == 26)
                            {
                                goods.DiscountBillList[i].BillId = Int32.Parse(item.JLBH);
                                goods.DiscountBillList[i].DiscountContent = "团购！";
                            }
                        }
                    }

                    // Each line is checked against the salesperson's department and shop and the
                    // station settings. The first line that fails stops the loop.
                    if (!GoodsService.Bussiness.GoodsProc.CheckGoodsBMOrCSMCDM(Int32.Parse(paramInfo.storeCode), goods, personDeptId, ShopID, vellavan, out msgInfo))
                    {
                        return false;
                    }
                    // The order total adds the net amount XSJE, not SaleMoney. In the example that
                    // adds 27.00, not 30.00.
                    orderInfo.SaleMoney += CommonService.Utils.Common.CommonUtils.StringToMoney(item.XSJE.ToString());
                    orderInfo.GoodsList.Add(goods);
                    ticketInx++;
                    crmInx++;

                }
                Order.OrderProc.ProcSL(orderInfo);
                orderInfo.Vip = Order.OrderDB.GetOrderMember(Int32.Parse(orderInfo.StoreCode), orderInfo.OrderNo);

                // An existing positive record number is kept. Otherwise a new one is fetched, and
                // a non-positive result means failure.
                if (orderInfo.Jlbh <= 0)
                {
                    orderInfo.Jlbh = Order.OrderProc.GetJLBH(orderInfo.VellavanNo, Int32.Parse(orderInfo.StoreCode));
                    if (orderInfo.Jlbh <= 0)
                    {
                        msgInfo = ErrorMsg.E2001("记录编号获取失败！");
                        return false;
                    }
                }
                // When the member has a card and the station's postCRMwithVIP is 1, no upload
                // happens here and CrmServiceBillId keeps its loaded value. In every other case
                // the goods go to CRM first, and a CRM failure stops before anything is written.
                if (orderInfo.Vip != null && orderInfo.Vip.cardId > 0 && vellavan.postCRMwithVIP == 1)
                {
                }
                else
                {
                    CrmService.Data.ConsumUploadGoodsToCrmOutputParam outputParam = new CrmService.Data.ConsumUploadGoodsToCrmOutputParam();
                    if (!Order.OrderCRM.UpGoodsToCRM(orderInfo, "", out outputParam, out msgInfo))
                    {
                        msgInfo = ErrorMsg.E2001("CRM操作失败！" + msgInfo.msg);
                        return false;
                    }
                    orderInfo.CrmServiceBillId = outputParam.serverBillId;
                }
                orderInfo.TJSJ = DateTime.Now;
                orderInfo.TJSJ = CommonService.Utils.Db.DbUtils.GetDatebaseDateTime();
                // Status 2 is set before the save, so it is written together with the order.
                orderInfo.Status = 2;
                // The order update, the delivery rewrite and the payment save share one
                // transaction on this provider. A false result from any step, or an exception,
                // rolls all of them back.
                var dp = CommonService.Utils.Db.DbHelper.PosProvider();
                try
                {
                    CommonService.Utils.Db.DbHelper.BeginTransaction(dp);
                    var ok = Order.OrderDB.UpDateOrderAndOrderItem(dp, orderInfo, out msgInfo, false);
                    if (orderInfo.DeliveryList != null && orderInfo.DeliveryList.Count > 0 && ok)
                    {
                        // Delivery rows are deleted and then written again. Once the delete or
                        // any save fails, ok stays false and the transaction is rolled back.
                        ok = Order.OrderDB.DelPOS_ORDER_DELIVERY(dp, Int32.Parse(orderInfo.StoreCode), orderInfo.OrderNo, out msgInfo);
                        foreach (var m_DELIVERYITEM in orderInfo.DeliveryList)
                        {
                            ok = ok && Order.OrderDB.SavePOS_ORDER_DELIVERY(dp, Int32.Parse(orderInfo.StoreCode), orderInfo.OrderNo, m_DELIVERYITEM, out msgInfo);
                        }

                    }

                    // The payment data is saved only when every earlier write succeeded, using the
                    // record number secured above.
                    if (ok)
                    {
                        ok = Order.OrderDB.SaveORDER_PAY_MD(dp, orderInfo.OrderNo, orderInfo.VellavanNo, orderInfo.Jlbh, orderInfo.TotalDecPreferential, out msgInfo);
                    }

                    if (ok == false)
                    {
                        CommonService.Utils.Db.DbHelper.RollBackTransaction(dp);
                        return false;
                    }
                    else
                    {
                        CommonService.Utils.Db.DbHelper.CommitTransaction(dp);
                    }
                }
                catch (Exception ex)
                {
                    CommonService.Utils.Db.DbHelper.RollBackTransaction(dp);
                    LogHelper.Error("QueryGroupBuyInfo", ex);
                    return false;
                }
                // This runs only after the commit. The prepared data is serialized to JSON and
                // read back as the response type, so only properties with matching names carry
                // over.
                var prepareInfo = OrderPrepareAssign(orderInfo, null, null, null, out msgInfo);

                result = CommonService.Utils.Common.JsonHelper.FromJson<Data.OrderCommReqAndRes.R_QueryGroupBuyInfo>(CommonService.Utils.Common.JsonHelper.ToJson(prepareInfo));
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("使用团购单异常！" + ex.Message);
                LogHelper.Error("QueryGroupBuyInfo", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 手续费检查
        /// </summary>
        public static bool CheckPoundage(Data.OrderCommReqAndRes.BaseOrderInfo paramInfo, out Data.OrderCommReqAndRes.R_CheckPoundage result, out MsgInfo msgInfo)
        {
            // The same validation chain as QueryGroupBuyInfo, except that orderNo is required here
            // instead of a group-buy number.
            result = null;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("手续费检查", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("收款台号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单号无效");
                return false;
            }
            try
            {
                Data.TicketInfo orderInfo = Order.OrderDB.GetOrderInfo(Int32.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (orderInfo == null)
                {
                    return false;
                }

                // Unlike the group-buy flow, which needs status 0, this check turns away only
                // statuses 1 and 4.
                if (orderInfo.Status == 4 || orderInfo.Status == 1)
                {
                    msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                    return false;
                }
                // The goods are loaded only to confirm the order has at least one line. An empty
                // or null list is rejected before the database query runs.
                orderInfo.GoodsList = Order.OrderDB.GetOrderGoodsList(Int32.Parse(orderInfo.StoreCode), orderInfo.OrderNo, out msgInfo);
                if (orderInfo.GoodsList == null || orderInfo.GoodsList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("此订单没有商品，不允许此操作！");
                    return false;
                }
                // The database call fills result and msgInfo, and its boolean is returned as the
                // outcome of the whole check.
                return OrderService.Order.OrderDB.GetMZKSXFSPTS(orderInfo.StoreCode, orderInfo.VellavanNo, orderInfo.OrderNo, out result, out msgInfo);
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("手续费检查异常！" + ex.Message);
                LogHelper.Error("CheckPoundage", ex);
                return false;
            }

        }
    }
}
