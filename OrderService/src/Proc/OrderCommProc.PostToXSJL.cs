/*
 * Reloads a stored order, maps it into the POS order payload for the XSJL interface, signs it and
 * posts it as JSON, reporting the outcome as a bool plus a MsgInfo. Both methods follow the same
 * path. They reload the order with its goods and read the store's XSJL interface settings. They
 * then map header, goods with their discount lines, payments and salespeople into an
 * R_PosOrderInfo, wrap it in a signed BaseParamInfo envelope, post it and check the response code.
 * DoPostOrdertoXSJL also adds write-off fields and amounts grouped by DJDH when the till's project
 * code is dianjingdian, while DoPostOrdertoSKTDJD sends the payload without that block. Neither
 * method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using OrderService.Data;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;

namespace OrderService.Proc
{
    //订单基础类
    public partial class OrderCommProc
    {
        /// <summary>
        ///  订单推送到xsjl
        /// </summary>
        /// <param name="ticketInfo">单据信息</param>
        /// <param name="msgInfo">返回信息</param>
        /// <returns>响应结果 true:成功;false:失败</returns>
        public static bool DoPostOrdertoXSJL(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // msgInfo starts as null and is overwritten by the lookups below. On an exception the
            // method logs and returns false with an error message.
            msgInfo = null;
            // Everything inside the try can throw, including the numeric parses of StoreCode,
            // Val2, Jlbh and Cxhdbh. Those failures end in the catch block with a generic message
            // rather than a specific one.
            try
            {
                String errInfo = "";
                // bRet carries the result of each salesperson lookup in the loop further down.
                bool bRet = true;

                //订单查询
                ticketInfo = OrderService.Order.OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo, "1",ticketInfo.Flag);


                // GetOrderInfoAll replaces the caller's ticketInfo with the full stored order,
                // keyed by StoreCode parsed as int, OrderNo, Ddly and Flag. A null result, or one
                // without goods, stops here, so the goods loop below can rely on GoodsList
                // existing.
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                //电静店支付信息
                string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, ((int)VELLAVANParam.Project_Code).ToString());
                // The project code is looked up by the till number (VellavanNo). Only the
                // dianjingdian project loads its extra payment list, and only when the reloaded
                // order does not already carry one.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.dianjingdian.ToString()))
                {
                    if (ticketInfo.DjdPayInfoList == null)
                    {
                        ticketInfo.DjdPayInfoList = OrderService.Order.OrderDB.GetOrderDJDPayList(
                            int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, ticketInfo.Flag);
                    }
                }

                //校验参数
                InterfaceParamBase interfaceParamBase = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(
                  ticketInfo.StoreCode, ((int)POSInterfaceList.XSJL_POSPOST_INTERFACE).ToString(), out errInfo);
                // The store's XSJL interface settings supply the base Url, Appkey and Appsecret
                // for the post, Val1 as the payload version and Val2 as the checkCrm flag. Each
                // missing piece gets its own error message and stops before any mapping starts.
                if (interfaceParamBase == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的地址!");
                    return false;
                }
                if (string.IsNullOrEmpty(interfaceParamBase.Val1))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的版本号!");
                    return false;
                }
                if (string.IsNullOrEmpty(interfaceParamBase.Val2))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的CRM回传标记!");
                    return false;
                }
              

                //组装数据
                R_PosOrderInfo r_posOrderInfo = new R_PosOrderInfo();

                // Header fields are copied from the reloaded order. The conversions of Oldjzrq,
                // Jlbh and OldJlbh throw on values that cannot be converted.
                r_posOrderInfo.orderFunction = ticketInfo.OrderFunction;

                r_posOrderInfo.version = interfaceParamBase.Val1;
                r_posOrderInfo.storeId = ticketInfo.StoreCode;
                r_posOrderInfo.jzrq = Convert.ToDateTime(ticketInfo.Oldjzrq);
                r_posOrderInfo.cashierNo = ticketInfo.VellavanNo;
                r_posOrderInfo.cashierNoOld = ticketInfo.OldVellavanNo;
                r_posOrderInfo.flowNo = Convert.ToInt32(ticketInfo.Jlbh);
                r_posOrderInfo.flowNoOld = Convert.ToInt32(ticketInfo.OldJlbh);
                r_posOrderInfo.saleTime = ticketInfo.TJSJ;
                // The sent total is net of the order-level discount: TotalMoney 100 with
                // TotalDiscount 15 gives totalMoney 85.
                r_posOrderInfo.totalMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount;
                r_posOrderInfo.personID = ticketInfo.Skyid.ToString();
                // Val2 must be an integer string, since int.Parse fails otherwise; checkFlow is
                // always sent as 1.
                r_posOrderInfo.checkCrm = int.Parse(interfaceParamBase.Val2);
                r_posOrderInfo.checkFlow = 1;
                // The three lists are created empty here so that the goods, payment and
                // salesperson loops can append to them.
                r_posOrderInfo.goodsList = new List<R_PosGoodsItemInfo>();
                r_posOrderInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                r_posOrderInfo.payList = new List<R_PosOrderPayItemInfo>();


                r_posOrderInfo.xfjlId = ticketInfo.CrmServiceBillId;
                //赋值会员信息
                if (ticketInfo.Vip != null)
                {
                    // Member card fields are set only when the order has a Vip; otherwise vipid,
                    // vipType and vipNo keep their defaults.
                    r_posOrderInfo.vipid = ticketInfo.Vip.cardId;
                    r_posOrderInfo.vipType = ticketInfo.Vip.cardTypeId.ToString();
                    r_posOrderInfo.vipNo = ticketInfo.Vip.cardCode;
                }

                //整理商品信息
                for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                {
                    // Each goods line maps to one R_PosGoodsItemInfo. Its discList is created
                    // before the discount loop, which appends to it.
                    R_PosGoodsItemInfo r_posGoodsInfo = new R_PosGoodsItemInfo();
                    r_posGoodsInfo.discList = new List<R_PosGoodsDisc>();

                    r_posGoodsInfo.inx = ticketInfo.GoodsList[i].SubGoodsInx;
                    r_posGoodsInfo.tickInx = ticketInfo.GoodsList[i].SubTicktInx;
                    r_posGoodsInfo.id = ticketInfo.GoodsList[i].Id;
                    // The goods Code is sent twice, once as barcode and once as code further down.
                    r_posGoodsInfo.barcode = ticketInfo.GoodsList[i].Code;
                    r_posGoodsInfo.name = ticketInfo.GoodsList[i].Name;
                    r_posGoodsInfo.count = ticketInfo.GoodsList[i].SaleCount;
                    r_posGoodsInfo.price = ticketInfo.GoodsList[i].Price;
                    // amount is the line's net value: SaleMoney 200 with Discount 30 gives 170,
                    // while discount carries the 30 itself.
                    r_posGoodsInfo.amount = ticketInfo.GoodsList[i].SaleMoney - ticketInfo.GoodsList[i].Discount;
                    r_posGoodsInfo.discount = ticketInfo.GoodsList[i].Discount;
                    r_posGoodsInfo.preferentialAmount = ticketInfo.GoodsList[i].PreferentialMoney;
                    r_posGoodsInfo.bulkType = ticketInfo.GoodsList[i].BulkSpType.ToString();
                    r_posGoodsInfo.code = ticketInfo.GoodsList[i].Code;
                    r_posGoodsInfo.deptId = ticketInfo.GoodsList[i].DeptId;
                    r_posGoodsInfo.deptCode = ticketInfo.GoodsList[i].DeptCode;
                    r_posGoodsInfo.remark = ticketInfo.GoodsList[i].Remark;
                    //商品折扣信息
                    //首先判断是否存在折扣信息对象，
                    List<GoodsDiscountBill> discountBillList = new List<GoodsDiscountBill>();
                    // Stored discount bills take priority. The line's DiscountBillList must not be
                    // null, since its Count is read directly. With no stored bills, up to five
                    // bills are built from the line's discount fields, one per non-zero amount, in
                    // the order front, member, back, change and decrease.
                    if (ticketInfo.GoodsList[i].DiscountBillList.Count == 0)
                    {
                        //如果不存在，按照不同的折扣类型以及金额生成折扣信息
                        if (ticketInfo.GoodsList[i].FrontDiscount != 0)
                        {
                            // Each built rate is 1 minus the discount's share of SaleMoney after
                            // MoneyToFloat. A discount converting to 20 on a sale converting to
                            // 200 gives 1 - 0.1 = 0.9.
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.Zheku, DiscountMoney = ticketInfo.GoodsList[i].FrontDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].FrontDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].MemberDiscount != 0)
                        {
                            // Member, back and decrease bills also carry their reference
                            // (IRefNo_HY, IRefNo_ZK, IRefNo_MJ) as Cxhdbh, while front and change
                            // bills leave Cxhdbh at its default.
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.VIP, DiscountMoney = ticketInfo.GoodsList[i].MemberDiscount, Cxhdbh = ticketInfo.GoodsList[i].IRefNo_HY.ToString(), DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].MemberDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].BackDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.BulkSpZhe, DiscountMoney = ticketInfo.GoodsList[i].BackDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].BackDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney), Cxhdbh = ticketInfo.GoodsList[i].IRefNo_ZK.ToString() };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].ChangeDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.ChangeAmount, DiscountMoney = ticketInfo.GoodsList[i].ChangeDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].ChangeDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].DecreaseDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.Satisfy, DiscountMoney = ticketInfo.GoodsList[i].DecreaseDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].DecreaseDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney), Cxhdbh = ticketInfo.GoodsList[i].IRefNo_MJ.ToString() };
                            discountBillList.Add(_discount);
                        }
                    }
                    else
                    {
                        // The stored list is used by reference, not copied. The blank-Cxhdbh
                        // defaulting below therefore writes "0" back into the reloaded order's own
                        // bills.
                        discountBillList=ticketInfo.GoodsList[i].DiscountBillList;
                       
                    }

                    //如果存在就直接填入
                    for (int j = 0; j < discountBillList.Count; j++)
                    {
                        // Each bill, built or stored, becomes one R_PosGoodsDisc, in the same
                        // order as the bill list.
                        R_PosGoodsDisc discount = new R_PosGoodsDisc();
                        //折扣类型不同版本需要转换
                        discount.discType = DicountTypeAssign(r_posOrderInfo.version, discountBillList[j].DiscountType);
                        // discDesc is always sent empty.
                        discount.discDesc = "";
                        discount.discMoney = discountBillList[j].DiscountMoney;
                    
                        // An empty or null Cxhdbh becomes "0" so that int.Parse succeeds. Any
                        // other non-numeric reference still throws and ends in the catch block.
                        if (string.IsNullOrEmpty(discountBillList[j].Cxhdbh))
                        {
                            discountBillList[j].Cxhdbh = "0";
                        }
                        discount.discNo = int.Parse(discountBillList[j].Cxhdbh);
                        discount.discountRate = discountBillList[j].DiscountRate;

                        r_posGoodsInfo.discList.Add(discount);
                    }

                    // Goods items are appended in GoodsList order, each with its full discount
                    // list already attached.
                    r_posOrderInfo.goodsList.Add(r_posGoodsInfo);
                }

                //整理支付信息
                for (int i = 0; i < ticketInfo.PayList.Count; i++)
                {
                    // Payments map one to one in PayList order, with PayCode and PayType sent as
                    // strings and OverflowAmount as extraMoney. PayList must not be null.
                    R_PosOrderPayItemInfo r_posPayItemInfo = new R_PosOrderPayItemInfo();

                    r_posPayItemInfo.id = ticketInfo.PayList[i].PayCode.ToString();
                    r_posPayItemInfo.name = ticketInfo.PayList[i].PayName;
                    r_posPayItemInfo.type = ticketInfo.PayList[i].PayType.ToString();
                    r_posPayItemInfo.money = ticketInfo.PayList[i].PayAmount;
                    r_posPayItemInfo.extraMoney = ticketInfo.PayList[i].OverflowAmount;
                    r_posOrderInfo.payList.Add(r_posPayItemInfo);
                }

                //整理营业员信息
                for (int i = 0; i < ticketInfo.SalerInfoList.Count; i++)
                {
                    // Each salesperson needs a successful GetPerson lookup as a ShopCash person
                    // for this store and till. The first failure returns false with the lookup's
                    // message appended, and nothing is posted.
                    R_PosOrderSalerItemInfo r_posOrderSalerItemInfo = new R_PosOrderSalerItemInfo();

                    r_posOrderSalerItemInfo.tickInx = ticketInfo.SalerInfoList[i].TicktInx;
                    r_posOrderSalerItemInfo.personId = ticketInfo.SalerInfoList[i].PersonId;
                    Person _person;
                    bRet = BaseService.Common.PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, "", ticketInfo.SalerInfoList[i].PersonId, ((int)PersonType.ShopCash).ToString(), out _person, out msgInfo);
                    if (!bRet || _person == null)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息查找失败！" + msgInfo.msg);
                        return false;
                    }
                    // personDeptId comes from the looked-up person record, not from the order.
                    r_posOrderSalerItemInfo.personDeptId = _person.PersonDeptId.ToString();
                    r_posOrderInfo.salerInfoList.Add(r_posOrderSalerItemInfo);
                }
              
              
                //电静店参数
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.dianjingdian.ToString()))
                {
                    // Write-off orders under dianjingdian also send the order number, Phone as
                    // param1 and the original order number.
                    if (ticketInfo.OrderFunction == (int)OrderFunction.WriteOff)
                    {
                        r_posOrderInfo.orderNo = ticketInfo.OrderNo;
                        r_posOrderInfo.param1 = ticketInfo.Phone;
                        r_posOrderInfo.oldOrderNo = ticketInfo.OldOrderNo;
                    }

                    // djdList is built only when payment records exist. Records with the same DJDH
                    // are merged and their PayAmount summed, so (A, 30), (B, 20), (A, 10) becomes
                    // A 40 then B 20, in order of first appearance.
                    if (ticketInfo.DjdPayInfoList != null && ticketInfo.DjdPayInfoList.Count > 0)
                    {
                        r_posOrderInfo.djdList = new List<R_PosOrderDjdInfo>();
                        foreach (TicketPayItem item in ticketInfo.DjdPayInfoList)
                        {
                            bool bExist = false;
                            foreach (R_PosOrderDjdInfo djdItem in r_posOrderInfo.djdList)
                            {
                                if (item.DJDH == djdItem.djdOrderno)
                                {
                                    djdItem.usedMoney = djdItem.usedMoney + item.PayAmount;
                                    bExist = true;
                                    break;
                                }
                            }
                            // A DJDH not yet in the list starts a new entry holding this record's
                            // amount.
                            if (!bExist)
                            {
                                R_PosOrderDjdInfo djdInfo = new R_PosOrderDjdInfo();
                                djdInfo.djdOrderno = item.DJDH;
                                djdInfo.usedMoney = item.PayAmount;
                                r_posOrderInfo.djdList.Add(djdInfo);
                            }
                        }
                    }
                }

                //传输
                String retMsg = "";
                // The envelope's version is fixed at 1.0, separate from the payload version taken
                // from Val1. The timestamp is local server time in yyyy-MM-dd HH:mm:ss.
                BaseParamInfo paramInfo = new BaseParamInfo();
                paramInfo.sys_key = interfaceParamBase.Appkey;
                paramInfo.secretkey =interfaceParamBase.Appsecret;
                paramInfo.timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                paramInfo.format = "json";
                paramInfo.version = "1.0";

                paramInfo.Params_json = r_posOrderInfo;
                paramInfo.companyCode = "";
                // GetSignStr is given the completed envelope, including Params_json, so any new
                // envelope field belongs above this line.
                paramInfo.sign = CommonService.Utils.Crypto.EncryptUtils.GetSignStr(paramInfo);
                // The order goes to a fixed path under the configured Url. The outcome is judged
                // only from the text left in retMsg.
                NetUtils.PostTrans_Json(interfaceParamBase.Url + @"/cyapi/pos/order/saveorder", JsonHelper.ToJson(paramInfo), ref retMsg);

                //返回结果解析
                CommonService.PubData.ResultInfo<object> resultInfo = JsonHelper.FromJson<CommonService.PubData.ResultInfo<object>>(retMsg, true);
                // Only a response Code of "0" or "00" counts as success. Any other code returns
                // false with a generic push-failure message that does not include the response's
                // own text.
                if (resultInfo.Code == "0" || resultInfo.Code == "00")
                {
                }
                else
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("推订单失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // ticketInfo here is the reloaded order once the reload has run. The
                // null-conditional keeps the log call working when the caller passed null and the
                // first access inside the try threw.
                LogHelper.Error("订单传XSJL异常:" + ticketInfo?.OrderNo, ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单传XSJL异常！");
                return false;
            }

            // true is reached only after the remote side answered with a success code.
            return true;
        }
        /// <summary>
        /// 订单传到sktdjd
        /// </summary>
        #region 单据推送到收款台 
        public static bool DoPostOrdertoSKTDJD(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Performs the same reload, validation, mapping, signing and post as
            // DoPostOrdertoXSJL, to the same XSJL interface and path. It differs in always
            // reloading the dianjingdian payment list and in sending no dianjingdian block: no
            // write-off fields and no djdList.
            msgInfo = null;
            try
            {
                String errInfo = "";
                bool bRet = true;

                //订单查询
                ticketInfo = OrderService.Order.OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo,"1",ticketInfo.Flag);


                // As in the XSJL method, the reload must yield an order with goods before anything
                // else runs.
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                //电静店支付单
                string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.VellavanNo, ((int)VELLAVANParam.Project_Code).ToString());
                // Unlike DoPostOrdertoXSJL, the dianjingdian payment list is fetched whenever the
                // project matches, replacing any list the reloaded order already had.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.dianjingdian.ToString()))
                {
                    ticketInfo.DjdPayInfoList = OrderService.Order.OrderDB.GetOrderDJDPayList(
                        int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo, ticketInfo.Flag);
                }

                //校验参数
                InterfaceParamBase interfaceParamBase = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(
                  ticketInfo.StoreCode, ((int)POSInterfaceList.XSJL_POSPOST_INTERFACE).ToString(), out errInfo);
                // The settings must exist and provide a non-empty Val1 version and Val2 CRM flag;
                // each gap returns its own message.
                if (interfaceParamBase == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的地址!");
                    return false;
                }
                if (string.IsNullOrEmpty(interfaceParamBase.Val1))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的版本号!");
                    return false;
                }
                if (string.IsNullOrEmpty(interfaceParamBase.Val2))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未定义订单回传到XSJL的CRM回传标记!");
                    return false;
                }
              
                //组装数据
                R_PosOrderInfo r_posOrderInfo = new R_PosOrderInfo();

                // Header mapping matches the XSJL method, including the net total of TotalMoney
                // minus TotalDiscount.
                r_posOrderInfo.orderFunction = ticketInfo.OrderFunction;

                r_posOrderInfo.version = interfaceParamBase.Val1;
                r_posOrderInfo.storeId = ticketInfo.StoreCode;
                r_posOrderInfo.jzrq = Convert.ToDateTime(ticketInfo.Oldjzrq);
                r_posOrderInfo.cashierNo = ticketInfo.VellavanNo;
                r_posOrderInfo.cashierNoOld = ticketInfo.OldVellavanNo;
                r_posOrderInfo.flowNo = Convert.ToInt32(ticketInfo.Jlbh);
                r_posOrderInfo.flowNoOld = Convert.ToInt32(ticketInfo.OldJlbh);
                r_posOrderInfo.saleTime = ticketInfo.TJSJ;
                r_posOrderInfo.totalMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount;
                r_posOrderInfo.personID = ticketInfo.Skyid.ToString();
                // checkCrm again comes from int.Parse of Val2, so a non-integer flag ends in the
                // catch block.
                r_posOrderInfo.checkCrm = int.Parse(interfaceParamBase.Val2);
                r_posOrderInfo.checkFlow = 1;
                r_posOrderInfo.goodsList = new List<R_PosGoodsItemInfo>();
                r_posOrderInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                r_posOrderInfo.payList = new List<R_PosOrderPayItemInfo>();


                r_posOrderInfo.xfjlId = ticketInfo.CrmServiceBillId;
                //赋值会员信息
                if (ticketInfo.Vip != null)
                {
                    r_posOrderInfo.vipid = ticketInfo.Vip.cardId;
                    r_posOrderInfo.vipType = ticketInfo.Vip.cardTypeId.ToString();
                    r_posOrderInfo.vipNo = ticketInfo.Vip.cardCode;
                }

                //整理商品信息
                for (int i = 0; i < ticketInfo.GoodsList.Count; i++)
                {
                    // Goods lines map the same way; amount is SaleMoney minus Discount, so 50
                    // minus 5 gives 45.
                    R_PosGoodsItemInfo r_posGoodsInfo = new R_PosGoodsItemInfo();
                    r_posGoodsInfo.discList = new List<R_PosGoodsDisc>();

                    r_posGoodsInfo.inx = ticketInfo.GoodsList[i].SubGoodsInx;
                    r_posGoodsInfo.tickInx = ticketInfo.GoodsList[i].SubTicktInx;
                    r_posGoodsInfo.id = ticketInfo.GoodsList[i].Id;
                    r_posGoodsInfo.barcode = ticketInfo.GoodsList[i].Code;
                    r_posGoodsInfo.name = ticketInfo.GoodsList[i].Name;
                    r_posGoodsInfo.count = ticketInfo.GoodsList[i].SaleCount;
                    r_posGoodsInfo.price = ticketInfo.GoodsList[i].Price;
                    r_posGoodsInfo.amount = ticketInfo.GoodsList[i].SaleMoney - ticketInfo.GoodsList[i].Discount;
                    r_posGoodsInfo.discount = ticketInfo.GoodsList[i].Discount;
                    r_posGoodsInfo.preferentialAmount = ticketInfo.GoodsList[i].PreferentialMoney;
                    r_posGoodsInfo.bulkType = ticketInfo.GoodsList[i].BulkSpType.ToString();
                    r_posGoodsInfo.code = ticketInfo.GoodsList[i].Code;
                    r_posGoodsInfo.deptId = ticketInfo.GoodsList[i].DeptId;
                    r_posGoodsInfo.deptCode = ticketInfo.GoodsList[i].DeptCode;
                    r_posGoodsInfo.remark = ticketInfo.GoodsList[i].Remark;
                    //商品折扣信息
                    //首先判断是否存在折扣信息对象，
                    List<GoodsDiscountBill> discountBillList = new List<GoodsDiscountBill>();
                    // Stored bills win. Only when there are none are bills derived from the five
                    // discount amounts, each with rate 1 - amount / SaleMoney after MoneyToFloat.
                    if (ticketInfo.GoodsList[i].DiscountBillList.Count == 0)
                    {
                        //如果不存在，按照不同的折扣类型以及金额生成折扣信息
                        if (ticketInfo.GoodsList[i].FrontDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.Zheku, DiscountMoney = ticketInfo.GoodsList[i].FrontDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].FrontDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].MemberDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.VIP, DiscountMoney = ticketInfo.GoodsList[i].MemberDiscount, Cxhdbh = ticketInfo.GoodsList[i].IRefNo_HY.ToString(), DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].MemberDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].BackDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.BulkSpZhe, DiscountMoney = ticketInfo.GoodsList[i].BackDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].BackDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney), Cxhdbh = ticketInfo.GoodsList[i].IRefNo_ZK.ToString() };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].ChangeDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.ChangeAmount, DiscountMoney = ticketInfo.GoodsList[i].ChangeDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].ChangeDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney) };
                            discountBillList.Add(_discount);
                        }
                        if (ticketInfo.GoodsList[i].DecreaseDiscount != 0)
                        {
                            GoodsDiscountBill _discount = new GoodsDiscountBill() { DiscountType = (int)DiscountTypeSysId.Satisfy, DiscountMoney = ticketInfo.GoodsList[i].DecreaseDiscount, DiscountRate = 1 - CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].DecreaseDiscount) / CommonUtils.MoneyToFloat(ticketInfo.GoodsList[i].SaleMoney), Cxhdbh = ticketInfo.GoodsList[i].IRefNo_MJ.ToString() };
                            discountBillList.Add(_discount);
                        }
                    }
                    else
                    {
                        // This is a shared reference here too: defaulting Cxhdbh to "0" below
                        // changes the stored bill itself.
                        discountBillList = ticketInfo.GoodsList[i].DiscountBillList;
                    }

                    //如果存在就直接填入
                    for (int j = 0; j < discountBillList.Count; j++)
                    {
                        R_PosGoodsDisc discount = new R_PosGoodsDisc();
                        //折扣类型不同版本需要转换
                        discount.discType = DicountTypeAssign(r_posOrderInfo.version, discountBillList[j].DiscountType);
                        discount.discDesc = "";
                        discount.discMoney = discountBillList[j].DiscountMoney;
                        
                        // Blank references become "0" before int.Parse; other non-numeric values
                        // throw.
                        if (string.IsNullOrEmpty(discountBillList[j].Cxhdbh))
                        {
                            discountBillList[j].Cxhdbh = "0";
                        }
                        discount.discNo = int.Parse(discountBillList[j].Cxhdbh);
                        discount.discountRate = discountBillList[j].DiscountRate;
                       

                        r_posGoodsInfo.discList.Add(discount);
                    }

                    r_posOrderInfo.goodsList.Add(r_posGoodsInfo);
                }

                //整理支付信息
                for (int i = 0; i < ticketInfo.PayList.Count; i++)
                {
                    // Payment mapping matches the XSJL method, one item per PayList entry.
                    R_PosOrderPayItemInfo r_posPayItemInfo = new R_PosOrderPayItemInfo();

                    r_posPayItemInfo.id = ticketInfo.PayList[i].PayCode.ToString();
                    r_posPayItemInfo.name = ticketInfo.PayList[i].PayName;
                    r_posPayItemInfo.type = ticketInfo.PayList[i].PayType.ToString();
                    r_posPayItemInfo.money = ticketInfo.PayList[i].PayAmount;
                    r_posPayItemInfo.extraMoney = ticketInfo.PayList[i].OverflowAmount;
                    r_posOrderInfo.payList.Add(r_posPayItemInfo);
                }

                //整理营业员信息
                for (int i = 0; i < ticketInfo.SalerInfoList.Count; i++)
                {
                    R_PosOrderSalerItemInfo r_posOrderSalerItemInfo = new R_PosOrderSalerItemInfo();

                    r_posOrderSalerItemInfo.tickInx = ticketInfo.SalerInfoList[i].TicktInx;
                    r_posOrderSalerItemInfo.personId = ticketInfo.SalerInfoList[i].PersonId;
                    Person _person;
                    bRet = BaseService.Common.PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, "", ticketInfo.SalerInfoList[i].PersonId, ((int)PersonType.ShopCash).ToString(), out _person, out msgInfo);
                    // A single failed salesperson lookup aborts the whole push before anything is
                    // sent.
                    if (!bRet || _person == null)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("营业员信息查找失败！" + msgInfo.msg);
                        return false;
                    }
                    r_posOrderSalerItemInfo.personDeptId = _person.PersonDeptId.ToString();
                    r_posOrderInfo.salerInfoList.Add(r_posOrderSalerItemInfo);
                }


                //传输
                String retMsg = "";
                // Envelope fields, signing order and target path match the XSJL method, and
                // signing must stay the last assignment before serialising.
                BaseParamInfo paramInfo = new BaseParamInfo();
                paramInfo.sys_key = interfaceParamBase.Appkey;
                paramInfo.secretkey = interfaceParamBase.Appsecret;
                paramInfo.timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                paramInfo.format = "json";
                paramInfo.version = "1.0";

                paramInfo.Params_json = r_posOrderInfo;
                paramInfo.companyCode = "";
                paramInfo.sign = CommonService.Utils.Crypto.EncryptUtils.GetSignStr(paramInfo);
                NetUtils.PostTrans_Json(interfaceParamBase.Url + @"/cyapi/pos/order/saveorder", JsonHelper.ToJson(paramInfo), ref retMsg);

                //返回结果解析
                CommonService.PubData.ResultInfo<object> resultInfo = JsonHelper.FromJson<CommonService.PubData.ResultInfo<object>>(retMsg, true);
                // The same success rule applies: Code "0" or "00", anything else returns false.
                if (resultInfo.Code == "0" || resultInfo.Code == "00")
                {
                }
                else
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("推订单失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged against the reloaded order number, and the method
                // returns false with an error message.
                LogHelper.Error("订单传XSJL异常:" + ticketInfo?.OrderNo, ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单传XSJL异常！");
                return false;
            }

            // Reached only after the remote side answered with a success code.
            return true;
        }
        #endregion
    }
}
