/*
 * Holds several independent static order operations. The first rebuilds a stored order as a signed
 * JSON request, posts it to a configured XSJL endpoint and accepts it only on a "0" or "00" reply
 * code. The others merge JD stock results with open counts per requested item, read furniture
 * sales contracts singly or by time range with their goods, bind a member to an order that has
 * none, log in to CRM and save the outcome on the order, and run a one-item promotion pass to list
 * presale rules. Each reports success as a bool and any failure through msgInfo, and none keeps
 * state between calls.
 */
using CommonService.Utils.Common;
using OrderService.Data;
using System;
using System.Collections.Generic;
using CommonService.Utils.Crypto;

using CommonService.CrmData;
using CommonService.Utils;
using System.ServiceModel;
using CommonService.PubData;
using OrderService.Order;
using CommonService;
using BaseService.Common;
using static PlatformService.Data.PlatformDiscountData;
using PlatformService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using static PlatformService.Data.PlatformOrderData;
using PromotionService.Proc;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// 订单传到XSJL
        /// </summary>
        public static bool DoPostOrdertoXSJLC_MOBILE(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // msgInfo is not reset on the success path, so a true return can carry whatever
            // message the last order or person lookup left in it.
            msgInfo = null;
            try
            {
                string errMsg = "";
                // The caller's ticket is used only for its key fields (store, order number,
                // source, flag); it is then replaced by the full order read from the database. A
                // null ticket or a non-numeric StoreCode throws here and is caught below, which
                // returns false with an error message.
                ticketInfo = OrderService.Order.OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo,"", ticketInfo.Flag);
                // A missing order and an order without a goods list both count as not found, since
                // every later step walks GoodsList.
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    msgInfo = ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                // Val1 carries the protocol version, Val2 the CRM check flag, Url is the endpoint
                // base, and Appkey/Appsecret feed the signature. Val2 must parse as an integer, or
                // int.Parse below throws and the method returns false with an error message.
                InterfaceParamBase paraInfo = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(ticketInfo.StoreCode, ((int)Pos_ParameterFunction.PosOrderToXSJL).ToString(), out errMsg);
                if (paraInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("未定义订单回传到XSJL的地址!"); return false;
                }
                if (string.IsNullOrEmpty(paraInfo.Val1))
                {
                    msgInfo = ErrorMsg.E2001("未定义订单回传到XSJL的版本号!"); return false;
                }
                if (string.IsNullOrEmpty(paraInfo.Val2))
                {
                    msgInfo = ErrorMsg.E2001("未定义订单回传到XSJL的CRM回传标记!"); return false;
                }

                R_PosOrderInfo posOrderInfo = new R_PosOrderInfo();
                posOrderInfo.orderFunction = 8;
                posOrderInfo.version = paraInfo.Val1;
                posOrderInfo.orderNo = ticketInfo.OrderNo;
                posOrderInfo.storeId = ticketInfo.StoreCode;
                posOrderInfo.cashierNo = ticketInfo.VellavanNo;
                posOrderInfo.cashierNoOld = ticketInfo.OldVellavanNo;
                // Convert.ToInt32 throws if the register-flow numbers cannot fit an int; the outer
                // catch turns that into a false return.
                posOrderInfo.flowNo = Convert.ToInt32(ticketInfo.Jlbh);
                posOrderInfo.flowNoOld =  Convert.ToInt32(ticketInfo.OldJlbh);
                posOrderInfo.saleTime = ticketInfo.TJSJ;
                // The order total is sent net of discount; for example, TotalMoney 10000 with
                // TotalDiscount 1500 gives 8500.
                posOrderInfo.totalMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount;
                posOrderInfo.personID = ticketInfo.Skyid.ToString();
                // checkCrm comes from the configured Val2, which the check above requires to be
                // present; checkFlow is fixed at 1.
                posOrderInfo.checkCrm = int.Parse(paraInfo.Val2);
                posOrderInfo.checkFlow = 1;
                posOrderInfo.goodsList = new List<R_PosGoodsItemInfo>();
                posOrderInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                posOrderInfo.payList = new List<R_PosOrderPayItemInfo>();
                // Builds one wire line per goods line, with its discounts nested under it, so
                // goodsList matches the ticket's lines in count and order.
                for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                {
                    R_PosGoodsItemInfo goodsItem = new R_PosGoodsItemInfo();
                    goodsItem.discList = new List<R_PosGoodsDisc>();
                    goodsItem.inx = ticketInfo.GoodsList[i].SubGoodsInx;
                    goodsItem.tickInx = ticketInfo.GoodsList[i].SubTicktInx;
                    goodsItem.id = ticketInfo.GoodsList[i].Id;
                    goodsItem.barcode = ticketInfo.GoodsList[i].Code;
                    goodsItem.name = ticketInfo.GoodsList[i].Name;
                    goodsItem.count = ticketInfo.GoodsList[i].SaleCount;
                    goodsItem.price = ticketInfo.GoodsList[i].Price;
                    // amount is the line's sale money after its discount, while discount itself is
                    // also sent; for SaleMoney 2000 and Discount 300, amount is 1700.
                    goodsItem.amount = ticketInfo.GoodsList[i].SaleMoney - ticketInfo.GoodsList[i].Discount;
                    goodsItem.discount = ticketInfo.GoodsList[i].Discount;
                    goodsItem.preferentialAmount = ticketInfo.GoodsList[i].PreferentialMoney;
                    goodsItem.bulkType = ticketInfo.GoodsList[i].BulkSpType.ToString();
                    // barcode and code are both filled from the same Code field.
                    goodsItem.code = ticketInfo.GoodsList[i].Code;
                    goodsItem.deptId = ticketInfo.GoodsList[i].DeptId;
                    goodsItem.deptCode = ticketInfo.GoodsList[i].DeptCode;
                    List<GoodsDiscountBill> discBillList = new List<GoodsDiscountBill>();
                    // Only lines with no stored discount bills get bills built from their per-type
                    // discount fields, one bill for each nonzero type. A line that has stored
                    // bills uses them as they are and its per-type fields are ignored.
                    if (ticketInfo.GoodsList[i].DiscountBillList.Count == 0)
                    {
                        if (ticketInfo.GoodsList[i].FrontDiscount != 0)
                        {
                            GoodsDiscountBill discInfo = new GoodsDiscountBill();
                            discInfo.DiscountType = (int)DisType.Front;
                            discInfo.DiscountMoney = ticketInfo.GoodsList[i].FrontDiscount;
                            // The rate is the share of the sale money that is kept; SaleMoney 200
                            // with FrontDiscount 50 gives 1 - 50/200 = 0.75.
                            discInfo.DiscountRate = 1- CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].FrontDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney);
                            discBillList.Add(discInfo);
                        }
                        if (ticketInfo.GoodsList[i].MemberDiscount != 0)
                        {
                            GoodsDiscountBill discInfo = new GoodsDiscountBill();
                            // Member discounts use the literal type 11 rather than a DisType
                            // member, and carry IRefNo_HY as their promotion number.
                            discInfo.DiscountType = 11;
                            discInfo.DiscountMoney = ticketInfo.GoodsList[i].MemberDiscount;
                            discInfo.Cxhdbh = ticketInfo.GoodsList[i].IRefNo_HY.ToString();
                            discInfo.DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].MemberDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney);
                            discBillList.Add(discInfo);
                        }
                        if (ticketInfo.GoodsList[i].BackDiscount != 0)
                        {
                            GoodsDiscountBill discInfo = new GoodsDiscountBill();
                            discInfo.DiscountType = (int)DisType.Back;
                            discInfo.DiscountMoney = ticketInfo.GoodsList[i].BackDiscount;
                            discInfo.DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].BackDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney);
                            discInfo.Cxhdbh = ticketInfo.GoodsList[i].IRefNo_ZK.ToString();
                            discBillList.Add(discInfo);
                        }
                        // Front and change discount bills get no Cxhdbh, so they reach the loop
                        // below with an empty number and go out as discNo 0.
                        if (ticketInfo.GoodsList[i].ChangeDiscount != 0)
                        {
                            GoodsDiscountBill discInfo = new GoodsDiscountBill();
                            discInfo.DiscountType = (int)DisType.Change;
                            discInfo.DiscountMoney = ticketInfo.GoodsList[i].ChangeDiscount;
                            discInfo.DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].ChangeDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney);
                            discBillList.Add(discInfo);
                        }
                        if (ticketInfo.GoodsList[i].DecreaseDiscount != 0)
                        {
                            GoodsDiscountBill discInfo = new GoodsDiscountBill();
                            discInfo.DiscountType = (int)DisType.Decrease;
                            discInfo.DiscountMoney = ticketInfo.GoodsList[i].DecreaseDiscount;
                            discInfo.DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].DecreaseDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney);
                            discInfo.Cxhdbh = ticketInfo.GoodsList[i].IRefNo_MJ.ToString();
                            discBillList.Add(discInfo);
                        }
                    }
                    else
                    {
                        // This is the line's own list object, so the "0" written into an empty
                        // Cxhdbh below also changes the bills held on the loaded ticket.
                        discBillList = ticketInfo.GoodsList[i].DiscountBillList;
                    }
                    for (int j = 0; j < discBillList.Count; j++)
                    {
                        R_PosGoodsDisc disc = new R_PosGoodsDisc();
                        // The internal discount type is translated by DicountTypeAssign, which
                        // also receives the configured protocol version from Val1.
                        disc.discType = DicountTypeAssign(posOrderInfo.version, discBillList[j].DiscountType);
                        disc.discDesc = "";
                        disc.discMoney = discBillList[j].DiscountMoney;
                        if (string.IsNullOrEmpty(discBillList[j].Cxhdbh))
                        {
                            discBillList[j].Cxhdbh = "0";
                        }
                        // A Cxhdbh that is not an integer throws here; the outer catch then fails
                        // the whole push, so no part of the order is sent.
                        disc.discNo = int.Parse(discBillList[j].Cxhdbh);
                        disc.discountRate = discBillList[j].DiscountRate;
                        goodsItem.discList.Add(disc);
                    }
                    posOrderInfo.goodsList.Add(goodsItem);
                }

                // A null pay list leaves payList empty instead of failing the request.
                if (ticketInfo.PayList != null)
                {
                    for (int i = 0; i < ticketInfo.PayList.Count; i++)
                    {
                        R_PosOrderPayItemInfo payItem = new R_PosOrderPayItemInfo();
                        payItem.id = ticketInfo.PayList[i].PayCode.ToString();
                        payItem.name = ticketInfo.PayList[i].PayName;
                        payItem.type = ticketInfo.PayList[i].PayType.ToString();
                        payItem.money = ticketInfo.PayList[i].PayAmount;
                        payItem.extraMoney = ticketInfo.PayList[i].OverflowAmount;
                        posOrderInfo.payList.Add(payItem);
                    }
                }

                bool ret = false;

                // Each saler is looked up to get their department. The first failed lookup returns
                // false before anything is posted, so a partly built order is never sent.
                for (int i = 0; i < ticketInfo.SalerInfoList.Count; i++)
                {
                    R_PosOrderSalerItemInfo salerItem = new R_PosOrderSalerItemInfo();
                    salerItem.tickInx = ticketInfo.SalerInfoList[i].TicktInx;
                    salerItem.personId = ticketInfo.SalerInfoList[i].PersonId;
                    Person personInfo;
                    ret = BaseService.Common.PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, "", ticketInfo.SalerInfoList[i].PersonId, "2", out personInfo,out msgInfo);
                    if (!ret || personInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("营业员信息查找失败！" + msgInfo.msg);
                        return false;
                    }
                    salerItem.personDeptId = personInfo.PersonDeptId.ToString();
                    posOrderInfo.salerInfoList.Add(salerItem);
                }
           

                string requestResult = "";
                
                // The envelope carries the key, a timestamp, the format and its own fixed version
                // "1.0", which is separate from the order protocol version in Val1.
                BaseParamInfo baseParamInfo = new BaseParamInfo();
                baseParamInfo.sys_key = paraInfo.Appkey;
                baseParamInfo.secretkey = paraInfo.Appsecret;
                baseParamInfo.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                baseParamInfo.format = "json";
                baseParamInfo.version = "1.0";
                baseParamInfo.Params_json = posOrderInfo;
                baseParamInfo.companyCode = "";
                // The signature is computed from the fully filled envelope, so it must stay the
                // last assignment; any field set after this line would not be covered by sign.
                baseParamInfo.sign = EncryptUtils.GetSignStr(baseParamInfo);

                LogHelper.Info("DoPostOrdertoXSJL", "开始发送订单：" + ticketInfo.OrderNo, "", "");

                // The order goes to the configured base Url plus a fixed save path with a 60000
                // timeout. The call's return value is ignored, and the outcome is judged only from
                // the JSON it writes into requestResult.
                NetUtils.PostTrans_Json(paraInfo.Url + "/cyapi/pos/order/saveorder", JsonHelper.ToJson(baseParamInfo), ref requestResult, "", 60000);
                ResultInfo<Object> resultInfo = JsonHelper.FromJson<ResultInfo<Object>>(requestResult);
                
                // The reply code is logged here because the failure message returned below does
                // not include it.
                LogHelper.Info("DoPostOrdertoXSJL", "发送订单结果：" + ticketInfo.OrderNo +" ,返回："+resultInfo.Code, "", "");
                
                // Only the codes "0" and "00" count as accepted; any other code returns false with
                // a generic message.
                if (resultInfo.Code == "0"|| resultInfo.Code == "00")
                {

                }
                else
                {
                    msgInfo = ErrorMsg.E2001("推订单失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // ticketInfo can be null here when the caller passed null, because the exception
                // is thrown before the reload replaces it, so the null-conditional keeps the log
                // call itself from throwing.
                LogHelper.Error("订单传XSJL异常:" + ticketInfo?.OrderNo,ex);
                msgInfo = ErrorMsg.E2001("订单传XSJL异常！");
                return false;
            }
            // true is reached only after the endpoint has returned an accepted code.
            return true;
        }


        public static bool GetVehicleTypeList(OrderService.Data.OrderCommReqAndRes.P_GetVehicleType paramInfo, out OrderService.Data.OrderCommReqAndRes.R_GetVehicleType res, out MsgInfo msgInfo)
        {
            res = null;
            msgInfo = null;
            return true;
        }

        /// <summary>
        /// Fills in stock for each requested item from the JD stock lookup, then adds open counts
        /// item by item. Any failure returns false with res null.
        /// </summary>
        public static bool GetJDGoodStock(OrderService.Data.OrderCommReqAndRes.P_GetJDGoodStock paramInfo, out OrderService.Data.OrderCommReqAndRes.R_GetJDGoodStock res, out MsgInfo msgInfo)
        {
            res = null;
            msgInfo = null;
            bool ret = false;
            PlatformService.Data.PlatformOrderData.P_GetJDSPKC condition = new PlatformService.Data.PlatformOrderData.P_GetJDSPKC();
            // A non-empty request-level ckdd overwrites CKDD on every item of the caller's list,
            // so items sent with their own CKDD lose it.
            if (!string.IsNullOrEmpty( paramInfo.ckdd))
            {
                foreach (var item in paramInfo.List)
                {
                    item.CKDD = paramInfo.ckdd;
                }
            }
            condition.List = paramInfo.List;
            string errmsg;

            // A null result list means the stock lookup failed, and errmsg then supplies the
            // message.
            List<PlatformService.Data.PlatformOrderData.R_GetJDSPKC_ITEM> resultList = PlatformService.Proc.PlatformProc.GetJDSPKC(condition, out errmsg);
            if (resultList == null)
            {
                msgInfo = ErrorMsg.E2001(errmsg);
                return false;
            }
            res = new OrderService.Data.OrderCommReqAndRes.R_GetJDGoodStock();
            // The loop walks the request items rather than the results, so the response keeps the
            // request's count and order even when the lookup returns fewer rows.
            foreach (PlatformService.Data.PlatformOrderData.GetJDSPKC_ITEM item in paramInfo.List)
            {
                OrderService.Data.OrderCommReqAndRes.R_GetJDGoodStock_item newItem = new OrderService.Data.OrderCommReqAndRes.R_GetJDGoodStock_item();
                newItem.bmdm = item.BMDM;
                newItem.spcode = item.SPCODE;
                newItem.spjx = item.SPJX;
                newItem.ckdd = item.CKDD;
                // Only the inner list of the first result is searched. A request item matches on
                // BMDM, SPCODE and SPJX together; when several rows match, the last one's stock
                // wins, and when none match, the two stock fields keep their defaults.
                foreach (PlatformService.Data.PlatformOrderData.R_GetJDSPKC_GOOD_ITEM inItem in resultList[0].List)
                {
                    if (item.BMDM == inItem.BMDM && item.SPCODE == inItem.SPCODE && item.SPJX == inItem.SPJX)
                    {
                        newItem.xsbmkc = inItem.XSBMKC.ToString();
                        newItem.pszxkc = inItem.PSZXKC.ToString();
                    }
                }
                // Any open-count failure discards every item gathered so far, and its msgInfo is
                // returned as is.
                ret = OrderService.Order.OrderProc.GetGoodsOpenCount(paramInfo, paramInfo.ckdd, newItem, out msgInfo);
                if (!ret)
                {
                    res = null;
                    return false;
                }
                res.list.Add(newItem);
            }
            return true;
        }

        /// <summary>
        /// 获取家居销售合同
        /// </summary>
        public static bool GetXSHT(OrderService.Data.OrderCommReqAndRes.P_GetXSHT paramInfo, out List<OrderService.Data.OrderCommReqAndRes.R_GetXSHT> res, out MsgInfo msgInfo)
        {
            res = null;
            msgInfo = null;
            // A contract number is required unless a begin or end time is given; either time on
            // its own is enough to reach the batch query.
            if (string.IsNullOrEmpty(paramInfo.xshth) && string.IsNullOrEmpty(paramInfo.beginTime) && string.IsNullOrEmpty(paramInfo.endTime))
            {
                msgInfo = ErrorMsg.E2001("参数不正确！");
                return false;
            }
            try
            {
                // A contract number takes precedence, and any time range is then ignored.
                if (!string.IsNullOrEmpty(paramInfo.xshth))
                {
                    // 单笔交易查询
                    OrderService.Data.OrderCommReqAndRes.R_GetXSHT resItem = new OrderService.Data.OrderCommReqAndRes.R_GetXSHT();
                    if (!OrderService.Order.OrderDB.GetXSHT(paramInfo.xshth, paramInfo.storeCode, out resItem, out msgInfo))
                    {
                        return false;
                    }
                    res = new List<OrderService.Data.OrderCommReqAndRes.R_GetXSHT>();
                    // 商品区域
                    var goodslist = OrderService.Order.OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), resItem.orderNo, out msgInfo, resItem.flag);
                    resItem.goodsList = new List<R_OrderGoods>();
                    foreach (var item in goodslist)
                    {
                        // 返回的商品信息
                        var goodsitem = GoodsAssign(item);
                        resItem.goodsList.Add(goodsitem);
                    }
                    res.Add(resItem);
                }
                else
                {
                    List<xshtorderItem> xshtList;
                    // 批量交易查询
                    if (!OrderService.Order.OrderDB.GetXSHTList(paramInfo, out xshtList, out msgInfo))
                    {
                        return false;
                    }
                    res = new List<OrderService.Data.OrderCommReqAndRes.R_GetXSHT>();
                    // A batch query that finds no contracts still succeeds, returning an empty
                    // list rather than null.
                    if (xshtList != null && xshtList.Count > 0)
                    {
                        foreach (xshtorderItem xshtitem in xshtList)
                        {
                            // 返回的对象
                            OrderService.Data.OrderCommReqAndRes.R_GetXSHT resItem = new OrderService.Data.OrderCommReqAndRes.R_GetXSHT();
                            // Each contract is read with the store code carried on its own row
                            // (fdbh).
                            if (!OrderService.Order.OrderDB.GetXSHT(xshtitem.xshth, xshtitem.fdbh, out resItem, out msgInfo))
                            {
                                // One failing contract ends the batch with false, and res keeps
                                // the contracts already added.
                                return false;
                            }

                            // 商品区域
                            var goodslist = OrderService.Order.OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), resItem.orderNo, out msgInfo, resItem.flag);
                            resItem.goodsList = new List<R_OrderGoods>();
                            foreach (var item in goodslist)
                            {
                                // 返回的商品信息
                                var goodsitem = GoodsAssign(item);
                                resItem.goodsList.Add(goodsitem);
                            }

                            res.Add(resItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns false, with msgInfo set and res possibly null or
                // partly filled.
                LogHelper.Error("获取家居销售合同", ex);
                msgInfo = ErrorMsg.E2001("获取家居销售合同异常！");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 非会员交易，绑定会员
        /// </summary>
        public static bool OnlineTicketBindVipid(OrderService.Data.OrderCommReqAndRes.P_OnlineTicketBindVipid paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (paramInfo == null )
            {
                msgInfo = ErrorMsg.E2001("非会员交易绑定会员", "数据缺失", "");
                return false;
            }
            // The order must be named either by orderNo or by both sktno and jlbh; a lone sktno or
            // a lone jlbh is rejected.
            if (string.IsNullOrEmpty(paramInfo.orderNo) && (string.IsNullOrEmpty(paramInfo.sktno)  || string.IsNullOrEmpty(paramInfo.jlbh)))
            {
                msgInfo = ErrorMsg.E2001("订单信息（订单号或小票号）无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.vipId))
            {
                msgInfo = ErrorMsg.E2001("会员id无效");
                return false;
            }
            int flag;
            // The order's flag is resolved first and then passed to the reads below, which use it
            // to find the order.
            if (OrderDB.GetOrderFlag(paramInfo.storeCode, paramInfo.orderNo, paramInfo.jlbh, paramInfo.sktno, paramInfo.ddly, out flag) == false)
            {
                msgInfo = ErrorMsg.E2001("未查询到订单信息，请检查单号是否正确！");                                       
                return false;
            }
            OrderService.Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, "", "", flag, paramInfo.sktno, paramInfo.jlbh);
            if (ticketInfo == null)
            {
                return false;
            }
            // Binding is allowed only for orders whose Status is 1.
            if (ticketInfo.Status != 1)
            {
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }
            // Missing request fields are filled from the loaded order, so the bind record saved
            // below is complete even when the caller gave only an order number or only a register
            // and flow number.
            if (string.IsNullOrEmpty(paramInfo.bindTime))
            {
                paramInfo.bindTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                paramInfo.storeCode = ticketInfo.StoreCode;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                paramInfo.orderNo = ticketInfo.OrderNo;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                paramInfo.sktno = ticketInfo.VellavanNo;
            }
            if (string.IsNullOrEmpty(paramInfo.jlbh))
            {
                paramInfo.jlbh = ticketInfo.Jlbh.ToString();
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                paramInfo.ddly = ticketInfo.Ddly.ToString();
            }
            if (string.IsNullOrEmpty(paramInfo.ddlx))
            {
                paramInfo.ddlx = ticketInfo.Jylx.ToString();
            }
            // Fields filled just above match the order by construction, so this check rejects only
            // caller-supplied values that disagree. For example, a caller that gives orderNo alone
            // gets sktno and jlbh copied from the order, and only orderNo is really compared.
            if ((ticketInfo.OrderNo != paramInfo.orderNo) || (ticketInfo.VellavanNo != paramInfo.sktno) || (ticketInfo.Jlbh.ToString()!= paramInfo.jlbh))
            {
                msgInfo = ErrorMsg.E2001("传入信息与订单信息不符！");
                return false;
            }
            DateTime bindTimeDate;
            // The parsed date is used only to validate the format; the original bindTime string is
            // what gets saved.
            if (!DateTime.TryParse(paramInfo.bindTime, out bindTimeDate))
            {
                msgInfo = ErrorMsg.E2001("绑定时间参数格式异常！");
                return false;
            }
            // An order that already has a member cannot be bound again.
            ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Flag);
            if (ticketInfo.Vip != null)
            {
                msgInfo = ErrorMsg.E2001("此订单已有会员，不允许重复绑定！");
                return false;
            }
            // An existing bind record for the same store, order, register and flow number also
            // blocks binding, which stops duplicate requests before the member is attached.
            OrderCommReqAndRes.P_OnlineTicketBindVipid p_OnlineTicketBindVipid = OrderDB.Query_ORDER_MEM_ADDCENT(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo,ticketInfo.VellavanNo, ticketInfo.Jlbh.ToString(), out msgInfo);
            if (p_OnlineTicketBindVipid != null)
            {
                msgInfo = ErrorMsg.E2001("不允许重复绑定会员！");
                return false;
            }
            //记录绑定会员日志
            if (!OrderDB.Save_ORDER_MEM_ADDCENT(paramInfo, out  msgInfo))
            {
                return false;
            }
            return true;
        }
        public static bool CheckCrmOnline(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // Below the required version, or when the register is unknown or not on the CRM
            // channel, the method returns true without touching CrmOnline.
            if (CommonUtils.CheckVersionBig(VersionConstant.O2OVersion122))
            {
                VELLAVAN vellaVanInfo;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellaVanInfo, out msgInfo);
                if (vellaVanInfo != null && vellaVanInfo.crmChannel == (int)CrmEnum.yes)
                {
                    try
                    {
                        // When NOCRM is "Y" in any letter case, login is skipped, but the finally
                        // block still saves the order's current CrmOnline value.
                        string NOCRM = System.Configuration.ConfigurationManager.AppSettings["NOCRM"];
                        if (string.IsNullOrEmpty(NOCRM) || NOCRM.ToUpper() != "Y")
                        {
                            CrmConfigData crmInfo = null;
                            string respMsg = ""; string lginType = ""; int loginFailNum = 0; int posindex = 0;
                            bool isCrmSuccess = false;
                            int poslistencounts = 0;
                            // Login is tried only when checkHasLogin returns true. Otherwise
                            // isCrmSuccess stays false and the order is marked for later CRM sync
                            // with a failure result.
                            bool nopos = CrmService.CrmTrans.CrmTransfer.checkHasLogin(ticketInfo.VellavanNo, out crmInfo, out respMsg, "-1");
                            if (nopos)
                            {
                                // isCrmSuccess is passed as an out argument and also takes Login's
                                // return value; the assignment runs after the call, so the return
                                // value is what counts.
                                isCrmSuccess = CrmService.CrmTrans.CrmTransfer.Login(ticketInfo.VellavanNo, crmInfo, out respMsg, out lginType, out loginFailNum, out poslistencounts, out isCrmSuccess, out posindex);
                            }
                            if (isCrmSuccess)
                            {
                                // A successful login marks the order with IsAsyn.No, and a failed
                                // one with IsAsyn.Yes.
                                ticketInfo.CrmOnline = (int)IsAsyn.No;
                            }
                            else
                            {
                                ticketInfo.CrmOnline = (int)IsAsyn.Yes;
                                msgInfo = ErrorMsg.E2001("crm登陆失败" + respMsg);
                                return false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Login", "crm登陆失败", ex, "");
                        ticketInfo.CrmOnline = (int)IsAsyn.Yes;
                        msgInfo = ErrorMsg.E2001("crm登陆失败");
                        return false;
                    }
                    finally
                    {
                        // The CRM state is saved on every path through the try block, including
                        // the early return false and the caught exception. Its msgInfo output
                        // is not returned to the caller.
                        MsgInfo updMsgInfo;
                        OrderDB.UpdateTicketCrmOnline(ticketInfo.CrmOnline, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out updMsgInfo);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 查询预售规则
        /// </summary>
        public static bool QueryPresaleRule(OrderService.Data.OrderCommReqAndRes.P_QueryPresaleRule paramInfo, out OrderService.Data.OrderCommReqAndRes.R_QueryPresaleRule res, out MsgInfo msgInfo)
        {
            res = null;
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("预售规则查询", "数据缺失", "");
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
            // A person can be named by personCode or by a positive personId; at least one is
            // required.
            if (string.IsNullOrEmpty(paramInfo.personCode) && paramInfo.personId <= 0)
            {
                msgInfo = ErrorMsg.E2001("人员信息无效");
                return false;
            }

            try
            { 
                Person personInfo = new Person();
                if (string.IsNullOrEmpty(paramInfo.personType))
                {
                    // An empty personType defaults to "2" before the person lookup.
                    paramInfo.personType = "2";
                }
                VELLAVAN vellaVanInfo;
                // This call's msgInfo is overwritten by the person lookup that follows, so
                // register lookup errors are not reported.
                VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellaVanInfo, out msgInfo);
                bool ret = PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personId, paramInfo.personType, out personInfo, out msgInfo);
                // When the person lookup fails, none of the code below runs, and the method
                // returns true with res null and msgInfo from that lookup.
                if (ret)
                {
                    int version = 1;
                    // sktno has already been checked as non-empty, so this branch always runs.
                    // Project code "105" set to N forces version 0; otherwise the register's
                    // permit_zg is used when the register was found, and 1 is kept when it was
                    // not.
                    if (!string.IsNullOrEmpty(paramInfo.sktno))
                    {
                        if (VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.N.ToString())
                        {
                            version = 0;
                        }
                        else
                        {
                            if (vellaVanInfo != null)
                            {
                                version = vellaVanInfo.permit_zg;
                            }
                        }
                    }

                    List<BaseGoods> baseGoodsList; //查询当前收款台人员可售商品列表
                    // Lists the goods this person's shop and department may sell for delivery,
                    // using the version chosen above.
                    ret = GoodsService.Bussiness.GoodsProc.GetSPList(version, paramInfo.storeCode, personInfo.ShopID, personInfo.PersonDeptId.ToString(), out baseGoodsList, out msgInfo, (int)SPListProcType.DELIVERY);
                    if (!ret || baseGoodsList == null)
                    {
                        if (msgInfo == null)
                        {
                            msgInfo = ErrorMsg.E2001("人员可销售商品查询失败");
                        }
                        return false;
                    }
                    // Only the first sellable item is loaded, because the promotion pass below
                    // just needs one real goods line to find the presale rules for the store and
                    // presale number.
                    Goods goods = GoodsService.Bussiness.GoodsProc.GetGoodsInfo(int.Parse(paramInfo.storeCode), OrderJYLX.SALE, baseGoodsList[0].barcode,"",paramInfo.sktno, out msgInfo,0);  //可售商品列表第一条商品，查询商品信息
                    if (goods == null)
                    {
                        if (msgInfo == null)
                        {
                            msgInfo = ErrorMsg.E2001("人员可销售商品信息查询失败");
                        }
                        return false;
                    }

                    List<Goods> goodsList = new List<Goods>();
                    goodsList.Add(goods);
                    // The promotion pass runs with order type "1" and a one-item goods list, and
                    // its results come back through the ref lists declared below.
                    string orderType = "1";

                    List<CXYSD_JZRQItem> JzrqList = null;
                    List<CXYSDExtInfo> cxysdList = null;
                    bool ismj = false;
                    List<GoodBuyInfo> goodBuyInfo = null;
                    List<CxReqGoodGift> giftInfo = null;
                    string fullprice = null;
                    // Since vellaVanInfo is dereferenced here, an unknown register throws at this
                    // point. The exception is caught and logged, and the method returns false
                    // with res null.
                    PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderType, goodsList, null, null, vellaVanInfo.ztcxms, ref JzrqList, ref cxysdList, ref ismj, ref goodBuyInfo, ref giftInfo, ref fullprice,"",0, paramInfo.ysdbh,true);

                    res = new OrderService.Data.OrderCommReqAndRes.R_QueryPresaleRule();
                    // Presale dates and presale rules are copied only when present, so either list
                    // in res can be null on success.
                    if (JzrqList != null && JzrqList.Count > 0)
                    {
                        res.ysDateList = new List<PreSaleDateItem>();
                        foreach (var item in JzrqList)
                        {
                            PreSaleDateItem itemInfo = new PreSaleDateItem
                            {
                                jlbh = item.JLBH.ToString(),
                                jzrq = item.JZRQ
                            };
                            res.ysDateList.Add(itemInfo);
                        }                        
                    }

                    if (cxysdList != null && cxysdList.Count > 0)
                    {
                        res.cxysdList = new List<CXYSDInfo>();
                        foreach (var item in cxysdList)
                        {
                            CXYSDInfo itemInfo = new CXYSDInfo
                            {
                                YSDBH = item.YSDBH,
                                BJ_KDJ = item.BJ_KDJ,
                                description = item.description
                            };
                            res.cxysdList.Add(itemInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("查询预售规则", ex);
                msgInfo = ErrorMsg.E2001("查询预售规则异常！");
                res = null;
                return false;
            }
            return true;
        }
    }
}
