/*
 * Rings up a one-item cash-register sale or return in a single call, and adds a helper that sums
 * ordered quantities for a goods item. OrderFastTransaction builds a TicketInfo from the request
 * and loads the register, cashier, salesperson and goods for it. It then assigns order and record
 * numbers and turns each requested payment into a TicketPayItem, charging union-pay and
 * stored-value card payments as it goes. After that it registers the bill with CRM, saves the
 * order, confirms it with CRM and hands back the order reloaded from the database. Stored-value
 * card charges saved on the way are kept in paymentConsumeList, and the finally block reverses
 * them if the method leaves before the order is saved. GetGoodsOpenCount runs two quantity sums
 * over order items for one goods code and warehouse and writes them onto the item passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CommonService.PubData;
using OrderService.Data;
using OrderService.Proc;
using BaseService.Common;
using GoodsService.Bussiness;
using CrmService.Data;
using System.Data;
using CommonService;
using CommonService.CrmData;
using PaymentService;
using ThirdPartyInterface;

namespace OrderService.Order
{
    public partial class OrderProc
    {

        /// <summary>
        /// 收银机快速交易
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static bool OrderFastTransaction(OrderCommReqAndRes.P_FastTransaction paramInfo, out TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Each out value starts as null, so any early return leaves ticketInfo null or partly
            // built and msgInfo holding the last error set.
            msgInfo = null;
            ticketInfo = null;
            // When isRTCRM is true, the request carried no payments; it skips CRM preparation and
            // confirmation and saves with flag_save false.
            bool isRTCRM = false;
            // isPayed marks that stored-value charges may need reversing; the finally block acts
            // on it, and it is cleared once the order is saved.
            bool isPayed = false;
            List<RSaleBillArticleCoupon> couponList = null;
            // Holds every stored-value consumption that SavePayment accepted; these are the
            // entries the finally block cancels.
            List<P_Payment_Consume> paymentConsumeList = new List<P_Payment_Consume>();
            // A staging list for the card consumption of the current pay entry; it is saved and
            // then cleared inside the same loop pass.
            List<P_Payment_Consume> czkConsumeList = new List<P_Payment_Consume>();
            int jfConsumeNum = 0;
            try
            {
                //1.创建订单对象
                ticketInfo = new TicketInfo
                {
                    StoreCode = paramInfo.storeCode,
                    VellavanNo = paramInfo.sktno,
                    KSSJ = System.DateTime.Now,
                    TJSJ = System.DateTime.Now,
                    Ddly = int.Parse(paramInfo.ddly), //订单来源
                    Jylx = int.Parse(paramInfo.ddlx),//订单类型
                    OrderFunction = paramInfo.orderFunction,
                    Status = 1,//订单状态
                    OldOrderNo = "",//原单号固定为空
                    Oldjzrq = "",//原单日期固定为空
                    SMG_hyid = 0,
                    Phone = "",
                    ChangeMoney = 0
                };
               
                //2.款台信息 
                VELLAVAN vellavanInfo = null;
                // Only vellavanInfo is checked below; the register record is used later for gold
                // pricing, the department check and the CRM checkout save.
                var skbResult = BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    // This replaces whatever msgInfo GetVELLAVANInfo produced with a fixed
                    // message.
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
                //3.收款员
                var spResult = PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, paramInfo.operatorCode, paramInfo.operatorId, "1", out Person skyInfo, out msgInfo);
                    // The cashier is looked up with role "1"; both a true result and a non-null
                    // person are required.
                    if (spResult && skyInfo != null)
                    {
                    ticketInfo.SKYInfo = skyInfo;
                     // Skyid later becomes PersonId in the union-pay request, and
                     // SKYInfo.PersonCode is used as the cashier on card consumptions.
                     ticketInfo.Skyid = skyInfo.PersonId;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("人员信息查找失败！");
                    LogHelper.Info("", "OrderFastTransaction", msgInfo.msg ?? "");
                    return false;
                }
                
                //4.营业员信息
                int ydbm = -1;
                // ydbm and owner stay -1 only when the salesperson lookup fails, and in that case
                // the method has already returned.
                int owner = -1;
                ticketInfo.SalerInfoList = new List<ShopEmployeeInfo>();
                // The salesperson is looked up with role "2", using the same store and register as
                // the cashier.
                var syyResult = PersonProc.GetPerson(ticketInfo.StoreCode, ticketInfo.VellavanNo, paramInfo.personCode, paramInfo.personId, "2", out Person salesPerson, out msgInfo);
                if (syyResult && salesPerson != null)
                {
                    ydbm = salesPerson.PersonDeptId;
                    owner = salesPerson.ShopID;
                    var shopEmployeeInfo = new ShopEmployeeInfo();
                    shopEmployeeInfo.TicktInx = 0;
                    shopEmployeeInfo.PersonDeptId = salesPerson.PersonDeptId;
                    shopEmployeeInfo.PersonCode = salesPerson.PersonCode;
                    shopEmployeeInfo.PersonId = salesPerson.PersonId;
                    shopEmployeeInfo.PersonName = salesPerson.PersonName;
                    shopEmployeeInfo.PersonDeptCode = salesPerson.PersonDeptCode;
                    // PersonDeptId is set a second time with the same value, so the duplicate has
                    // no effect.
                    shopEmployeeInfo.PersonDeptId = salesPerson.PersonDeptId;
                    shopEmployeeInfo.PersonDeptName = salesPerson.PersonDeptName;
                    shopEmployeeInfo.ShopID = salesPerson.ShopID;
                    // Exactly one salesperson is recorded, at ticket index 0, matching SubTicktInx
                    // 0 on the goods line.
                    ticketInfo.SalerInfoList.Add(shopEmployeeInfo);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                    LogHelper.Info("", "AddGoods", msgInfo.msg ?? "");
                    return false;
                }
                
                //5.商品信息
                OrderJYLX ticktType = OrderJYLX.FastTransaction;
                // Order type "1" looks the goods up as a return; every other value uses the
                // fast-sale lookup.
                if (paramInfo.ddlx == "1") { ticktType = OrderJYLX.BackTransaction; }
                // ticketInfo.OrderNo is still unset at this point, since order numbers are only
                // assigned in step 7.
                var good = GoodsService.Bussiness.GoodsProc.GetGoodsInfo(int.Parse(ticketInfo.StoreCode), ticktType, paramInfo.inputBarcode, ticketInfo.OrderNo, ticketInfo.VellavanNo, out msgInfo,0, spid: paramInfo.goodsId);
                if (good == null)
                {
                    msgInfo = ErrorMsg.E2001("商品信息查找失败！");
                    return false;
                }
                good.SubTicktInx = 0;
                good.SubGoodsInx = 0;
                // The goods line is credited to the salesperson found in step 4, and salesPerson
                // is non-null here because that step returned otherwise.
                good.PersonId = salesPerson.PersonId;
                good.PersonCode = salesPerson.PersonCode;
                // Format "N" gives 32 hex digits without hyphens.
                good.GoodsGuid = Guid.NewGuid().ToString("N");
                //为金价等特别商品做特别处理
                if (good.GoodsType != 0 && CommonUtils.StringToMoney(paramInfo.goodsPrice) > 0)
                {
                    if (good.GoodsType == 4)//金价为克重价
                    {
                        // For type 4 the requested price is a per-gram foreign-currency price: the
                        // processing fee is added, ProcSL is applied with the register's slfs_Gold
                        // setting, and the result is multiplied by CurrencyRate and rounded.
                        good.Price_WB = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                        good.Price = ProcSL(vellavanInfo.slfs_Gold, good.Price_WB + good.ProcessingFee_WB);
                        good.Price = CommonUtils.RoundMoney(good.Price * good.CurrencyRate);
                        // The converted local price is written back into the request string.
                        paramInfo.goodsPrice = CommonUtils.MoneyToString(good.Price);
                    }
                    else
                    {
                        good.Price = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                    }
                }
                if (good.GoodsType == 0)
                {
                    // For GoodsType 0 the requested price must equal the catalogue price exactly;
                    // for example, a request of 10.00 for an item priced 9.90 is rejected.
                    if (CommonUtils.StringToMoney(paramInfo.goodsPrice) != good.Price)
                    {
                        msgInfo = ErrorMsg.E2001("此商品不支持修改价格销售！");
                        return false;
                    }
                }
                // For goods whose BulkSpType is 0, the quantity comes from the request and the
                // amount is price times quantity, rounded; for example, 12.50 × 2 gives 25.00. For
                // other bulk types, SaleCount and SaleMoney stay as GetGoodsInfo returned them.
                if (good.BulkSpType == 0)
                {
                    good.SaleCount = double.Parse(paramInfo.count);
                    good.SaleMoney = CommonUtils.RoundMoney(good.Price * good.SaleCount);
                }
                // The ticket total adds this line's amount after its discount; as the ticket holds
                // a single line, it equals that net amount.
                ticketInfo.SaleMoney += (good.SaleMoney - good.Discount);

                ticketInfo.GoodsList = new List<Goods>();
                ticketInfo.GoodsList.Add(good);
                // Checks the goods against the salesperson's department (ydbm) and shop (owner)
                // and the register; a failure returns the message set by the check.
                if (!GoodsService.Bussiness.GoodsProc.CheckGoodsBMOrCSMCDM(int.Parse(paramInfo.storeCode), good, ydbm, owner, vellavanInfo, out msgInfo))
                { return false; }

                //6.会员信息 
                if (paramInfo.memberInfo != null && paramInfo.memberInfo.cardId > 0)
                {
                    ticketInfo.Vip = new VipCard();
                    // The request's member card object is taken as the ticket's member, and only
                    // when cardId is positive.
                    ticketInfo.Vip = paramInfo.memberInfo;
                }

                //7.订单基础信息
                var orderNo = GetOrderNo(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                // An order number is fetched only when none is set yet, and an empty result fails
                // the call.
                if (string.IsNullOrEmpty(ticketInfo.OrderNo))
                {
                    ticketInfo.OrderNo = GetOrderNo(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                    if (string.IsNullOrEmpty(ticketInfo.OrderNo))
                    {
                        msgInfo = ErrorMsg.E2001("订单号获取失败！");
                        return false;
                    }
                }

                // The record number must be positive; GetJLBH draws it from the register and
                // store.
                if (ticketInfo.Jlbh <= 0)
                {
                    ticketInfo.Jlbh = GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                    if (ticketInfo.Jlbh <= 0)
                    {
                        msgInfo = ErrorMsg.E2001("记录编号获取失败！");
                        return false;
                    }
                }

                //8.请求收款信息
                if (paramInfo.payList == null || paramInfo.payList.Count <= 0)
                {
                    // With no payment lines the order is saved with status 2, and the CRM steps
                    // guarded by isRTCRM are skipped.
                    ticketInfo.Status = 2;
                    isRTCRM = true;
                }
                else
                {
                    ticketInfo.PayList = new List<TicketPayItem>();
                    foreach (var pay in paramInfo.payList)
                    {
                        //1  POS收款接口支付
                        if (pay.pay_mode == 1)
                        {
                            TicketPayItem ticketPay = new TicketPayItem
                            {
                                PayCode = int.Parse(pay.pay_code),
                                PayAmount = CommonUtils.StringToMoney(pay.pay_amount),
                                PayGuid = pay.pay_guid,
                                PayName = pay.pay_name
                            };

                            // The raw pay entry is attached only if at least one card or reference
                            // field is filled. An entry with only a code and amount, such as cash,
                            // gets no detail record.
                            if (!(string.IsNullOrEmpty(pay.pay_cardNo) && pay.pay_cardId <= 0 && string.IsNullOrEmpty(pay.pay_lsh) && string.IsNullOrEmpty(pay.pay_ckh) && string.IsNullOrEmpty(pay.pay_pzh) && string.IsNullOrEmpty(pay.outTradeNo) && string.IsNullOrEmpty(pay.transactionId)))
                            {
                                ticketPay.PayInfoList.Add(pay);
                            }
                            ticketInfo.PayList.Add(ticketPay);
                        }
                        else
                        {
                            //12   银联金额支付
                            if (pay.pay_type == "12")
                            {
                                P_PosO2OPay param = new P_PosO2OPay();
                                param.AppCode = "PRIVOLIX";
                                param.AppType = "SALE";
                                param.OutTradeNo = pay.outTradeNo;
                                param.PayCode = pay.pay_code;
                                // The amount is parsed to money and then formatted with the
                                // default ToString, for example "25.00" becomes a decimal string.
                                param.TotalFee = CommonUtils.StringToMoney(pay.pay_amount).ToString();
                                param.BuyerCode = pay.pay_cardNo;//付款码
                                param.Orderno = ticketInfo.OrderNo;
                                param.ReceiptNo = ticketInfo.Jlbh.ToString();
                                param.PosId = ticketInfo.VellavanNo;
                                param.PersonId = ticketInfo.Skyid.ToString(); ;
                                param.Guid = Guid.NewGuid().ToString("N");
                                // The single goods line is described as a JSON array built by
                                // string joining, with blank placeholders for category, unit and
                                // reserve fields.
                                param.Attach = "[{\"spbarcode\":\"" + good.BarCode + "\",\"spname\":\"" + good.Name + "\",\"splmmc\":\"\",\"spcode\":\"" + good.Code + "\",\"quantity\":\"" + good.SaleCount + "\",\"unit\":\"\",\"spsb\":\"0\",\"splm\":\"\",\"lsdj\":\"" + good.Price + "\",\"obligate\":\"\"}]";

                                R_PosO2OPay back = null;
                                int result = Pos_o2o.PosPay_o2o(param, ref back);
                                // Only -1 counts as a failed charge. The gateway's returnMsg is
                                // appended when a response object came back.
                                if (result == -1)
                                {
                                    if (back != null)
                                    {
                                        msgInfo = ErrorMsg.E2001("扣款失败！" + back.returnMsg);
                                    }
                                    else
                                    {
                                        msgInfo = ErrorMsg.E2001("扣款失败！");
                                    }
                                    // No reversal is attempted for this charge, and stored-value
                                    // charges saved for earlier entries are reversed by the
                                    // finally block because isPayed is set.
                                    return false;
                                }

                                TicketPayItem ticketPay = new TicketPayItem
                                {
                                    PayCode = int.Parse(pay.pay_code),
                                    PayAmount = CommonUtils.StringToMoney(pay.pay_amount),
                                    PayGuid = pay.pay_guid,
                                    PayName = pay.pay_name
                                };
                                if (!(string.IsNullOrEmpty(pay.pay_cardNo) && pay.pay_cardId <= 0 && string.IsNullOrEmpty(pay.pay_lsh) && string.IsNullOrEmpty(pay.pay_ckh) && string.IsNullOrEmpty(pay.pay_pzh) && string.IsNullOrEmpty(pay.outTradeNo) && string.IsNullOrEmpty(pay.transactionId)))
                                {
                                    ticketPay.PayInfoList.Add(pay);
                                }
                                ticketInfo.PayList.Add(ticketPay);
                            }
                            //2   礼品卡/充值卡支付
                            else if (pay.pay_type == "2")
                            {
                                P_Payment_Consume czkConsumeParam = new P_Payment_Consume
                                {
                                    orderno = ticketInfo.OrderNo,
                                    storeCode = ticketInfo.StoreCode,
                                    type = 2,
                                    code = pay.pay_code,
                                    saleType = ticketInfo.Jylx,
                                    guid = Guid.NewGuid().ToString("N"),
                                    cashier = ticketInfo.SKYInfo.PersonCode,
                                    accountDate = ticketInfo.Oldjzrq
                                };

                                CashCard_Save czkParam = new CashCard_Save
                                {
                                    amount = pay.pay_amount,
                                    cardId = pay.pay_cardId,
                                    cardNo = pay.pay_cardNo,
                                    balance = pay.pay_balance,
                                    payCode = pay.pay_code,
                                    payType = 2
                                };
                                if (!string.IsNullOrEmpty(pay.pay_type))
                                {
                                    // In this branch pay_type is always "2", so TryParse keeps
                                    // payType at 2.
                                    int.TryParse(pay.pay_type, out czkParam.payType);
                                }

                                czkConsumeParam.czkCard.Add(czkParam);
                                czkConsumeList.Add(czkConsumeParam);

                                TicketPayItem ticketPay = new TicketPayItem
                                {
                                    PayCode = int.Parse(pay.pay_code),
                                    PayAmount = CommonUtils.StringToMoney(pay.pay_amount),
                                    PayGuid = pay.pay_guid,
                                    PayName = pay.pay_name
                                };
                                if (!(string.IsNullOrEmpty(pay.pay_cardNo) && pay.pay_cardId <= 0 && string.IsNullOrEmpty(pay.pay_lsh) && string.IsNullOrEmpty(pay.pay_ckh) && string.IsNullOrEmpty(pay.pay_pzh) && string.IsNullOrEmpty(pay.outTradeNo) && string.IsNullOrEmpty(pay.transactionId)))
                                {
                                    ticketPay.PayInfoList.Add(pay);
                                }
                                ticketInfo.PayList.Add(ticketPay);
                            }

                            // Placed inside the loop, so each card payment is saved as soon as its
                            // entry is built and not after all entries are read.
                            if (czkConsumeList.Count > 0)
                            {
                                R_Payment_Consume jfResult = null;
                                foreach (var payCon in czkConsumeList)
                                {
                                    var isSuccess = BasePayment.SavePayment(payCon, out jfResult, out msgInfo);
                                    if (!isSuccess)
                                    {
                                        // isPayed is set before returning so the finally block
                                        // reverses the consumptions that SavePayment already
                                        // accepted for earlier entries.
                                        isPayed = true;

                                        return false;
                                    }
                                    else
                                    {
                                        // Both type 2 and type 4 add to jfConsumeNum; only type 2
                                        // consumptions are built in this method.
                                        if (payCon.type == 2)
                                        {
                                            jfConsumeNum++;
                                        }
                                        else if (payCon.type == 4)
                                        {
                                            jfConsumeNum++;
                                        }

                                        paymentConsumeList.Add(payCon);
                                        isPayed = true;
                                    }
                                }
                                // Clearing the list stops the next pass from saving the same
                                // consumption again.
                                czkConsumeList.Clear();
                            }
                        }
                    }
                    // A request whose entries all have a non-1 mode with a pay_type other than
                    // "12" or "2" adds nothing to PayList and is rejected here.
                    if (ticketInfo.PayList == null || ticketInfo.PayList.Count <= 0)
                    {
                        msgInfo = ErrorMsg.E2001("未找到收款方式！");
                        return false;
                    }
                }

                //9.CRM单据操作
                //原单号不为空且不为0或者应收金额小于0时为退货
                if (!string.IsNullOrEmpty(ticketInfo.OldOrderNo) && ticketInfo.OldOrderNo != "0" || ticketInfo.TotalMoney < 0)
                {
                    BackUploadGoodsToCrmOutputParam backBillInfo = new BackUploadGoodsToCrmOutputParam();
                    var resultCRM = OrderCRM.UpGoodsToCRMForBack(ticketInfo, out backBillInfo, out msgInfo);
                    if (!resultCRM)
                    {
                        return false;
                    }
                    else
                    {
                        // The CRM bill id, the coupon paybacks and the point amounts from the
                        // return upload are copied onto the ticket before the point check.
                        ticketInfo.CrmServiceBillId = backBillInfo.serverBillId;
                        ticketInfo.CouponPaybackList = backBillInfo.couponPaybackList;
                        ticketInfo.OfferBackCouponList = backBillInfo.offerBackCouponList;
                        ticketInfo.IsNeedBuyCent = backBillInfo.isNeedBuyCent;
                        ticketInfo.NeedBuyCent = backBillInfo.needBuyCent;
                        ticketInfo.NeedReturnCent = backBillInfo.needReturnCent;
                        // If the member lacks points to cover the return, the call fails, and any
                        // stored-value charges are reversed by the finally block.
                        if (ticketInfo.IsNeedBuyCent)
                        {
                            msgInfo = ErrorMsg.E2001("积分不足，请联系会员服务中心");
                            return false;
                        }
                    }

                }
                else
                {
                    ConsumUploadGoodsToCrmOutputParam saleBillInfo = new ConsumUploadGoodsToCrmOutputParam();
                    var resultCRM = OrderCRM.UpGoodsToCRM(ticketInfo, "", out saleBillInfo, out msgInfo);
                    if (!resultCRM)
                    {
                        // The CRM message is kept and the generic prefix is added in front of it.
                        msgInfo = ErrorMsg.E2001("CRM操作失败！" + msgInfo.msg);
                        return false;
                    }
                    ticketInfo.CrmServiceBillId = saleBillInfo.serverBillId;
                }
                if (!isRTCRM)
                {
                    JsCrmReturnParamfromJmPrepareCheckOut preCheckOut = new JsCrmReturnParamfromJmPrepareCheckOut();
                    // This runs only when payments exist. The two -1 arguments are passed as is,
                    // and the coupons CRM returns are saved with the order.
                    var rc = OrderCRM.PrepareTransaction(ticketInfo, -1, -1, ticketInfo.PayList, out preCheckOut, out string mes_crm);
                    if (!rc || preCheckOut == null)
                    {
                        msgInfo = ErrorMsg.E2001("CRM操作失败！" + mes_crm);
                        return false;
                    }
                    // Like the return branch, too few member points end the call before anything
                    // is saved.
                    if (preCheckOut.NeedBuyCent)
                    {
                        msgInfo = ErrorMsg.E2001("积分不足，请联系会员服务中心");
                        return false;
                    }
                    couponList = preCheckOut.RSaleBillArticleCoupon;
                }

                //10.保存交易到数据库
                bool flag_save = true;
                if (isRTCRM) { flag_save = false; }
                // flag_save is false only for orders with no payments; couponList is still null
                // for them.
                var savePosOrderResult = OrderCommProc.SavePosOrder_DB(ticketInfo, couponList, out msgInfo, flag_save);
                if (!savePosOrderResult) { return false; }
                // Once the order is stored, the finally block no longer reverses card charges,
                // even if a later step throws.
                isPayed = false;//订单已保存，储值卡付款不再取消

                //11.确认单据
                if (!isRTCRM)
                {
                    // Confirmation needs a CRM bill id from step 9. A failed confirmation is only
                    // logged and does not fail the method.
                    if (ticketInfo.CrmServiceBillId > 0)
                    {
                        var ui_VipID = "";
                        // Without a member card code, vipId stays -1 and the card code stays
                        // empty.
                        int vipId = -1;

                        if (ticketInfo.Vip != null && !string.IsNullOrEmpty(ticketInfo.Vip.cardCode))
                        {
                            ui_VipID = ticketInfo.Vip.cardCode;
                            vipId = (int)ticketInfo.Vip.cardId;
                        }
                        JsCrmReturnParamFromCheckOut cimodel = new JsCrmReturnParamFromCheckOut();
                        var tresult = OrderCRM.ConfirmCommitTransaction(ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.CrmServiceBillId, vipId, ui_VipID, out cimodel, out string message);
                        if (!tresult)
                        {
                            LogHelper.Info("OrderFastTransaction", "CRM正式提交失败！" + ticketInfo.OrderNo, message);
                        }
                        else
                        {
                            LogHelper.Info("OrderFastTransaction", "CRM正式提交成功！" + ticketInfo.OrderNo);
                        }
                        if (cimodel != null)
                        {
                            // The checkout data is saved whenever CRM returned an object, whatever
                            // the confirmation result. This call overwrites msgInfo.
                            SaveCRM_CHECKOUT(vellavanInfo, cimodel, ticketInfo, out msgInfo, null);
                        }
                    }
                }
                // The caller receives the order reloaded from the database, replacing the ticket
                // built above; msgInfo ends as this lookup's message.
                ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo);
            }
            catch (Exception ex)
            {
                // ticketInfo can still be null here, for example when ddly is not numeric and
                // int.Parse throws while the ticket is being built.
                LogHelper.Error("快速收银异常！" + ticketInfo?.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("快速收银", "", ex, "");
                return false;
            }
            finally
            {
                // The reversal runs on every exit, normal, early or by exception, while isPayed is
                // true. It cancels only the consumptions listed in paymentConsumeList and ignores
                // their results.
                if (isPayed)
                {
                    if (paymentConsumeList != null && paymentConsumeList.Count > 0)
                    {
                        foreach (var payment in paymentConsumeList)
                        {
                            R_Payment_Consume paymentResult = null;
                            MsgInfo paymentMsgInfo = null;
                            BasePayment.CancelPayment(payment, out paymentResult, out paymentMsgInfo);
                        }
                    }
                }
            }
            // Reached only after the reload, since every failure path returns false earlier.
            return true;
        }

        /// <summary>
        /// 取商品开单数量
        /// </summary>
        public static bool GetGoodsOpenCount(OrderCommReqAndRes.P_GetJDGoodStock paramInfo, string ckbm, OrderCommReqAndRes.R_GetJDGoodStock_item good, out MsgInfo msgInfo)
        {
            // Results are written onto the good argument; failure shows only as a non-null
            // msgInfo, because the method returns true either way.
            msgInfo = null;

            //未出销售订单(未提订单，已发货，未签收单)
            DateTime dtJrks = DateTime.Today;

            try
            {
                StringBuilder sql = new StringBuilder();
                object param = new object();
                sql.Length = 0;
                //待发货订单：B.STATUS=3 是已付款未发的订单
                sql.Append("SELECT SUM(A.XSSL) AS XSSL FROM ORDER_ITEM A,POS_ORDER B,POS_ORDER_DELIVERY C WHERE A.ORDERNO=B.ORDERNO AND A.ORDERNO=C.ORDERNO AND B.STATUS=3 AND "
                    + " A.CODE=:CODE and A.SPJX=:SPJX AND C.CKBM=:CKBM");
                if (!string.IsNullOrEmpty(paramInfo.storeCode))
                {
                    // The store filter is added only when a store code is given; FDBH is still
                    // bound below in both cases.
                    sql.Append(" AND B.FDBH=:FDBH");
                }
                // Only the exact value "Y" turns on the filter limiting results to orders started
                // today.
                if (!string.IsNullOrEmpty(paramInfo.isQueryToday) && paramInfo.isQueryToday == "Y")
                {
                    //增加时间过滤
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.ORACLE)
                    {
                        // On Oracle the filter keeps start times at or after midnight of today's
                        // yyyyMMdd date, and on other databases strictly after it.
                        sql.Append(" and B.KSSJ >= " + DbUtils.GetToDate("to_date('" + dtJrks.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        sql.Append(" and B.KSSJ > " + DbUtils.GetToDate("to_date('" + dtJrks.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                param = new { CODE = good.spcode, SPJX = good.spjx, CKBM = ckbm, FDBH = paramInfo.storeCode };
                DataTable dt = DbHelper.SelectAll(sql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The first sum goes to payedCount as a string.
                    good.payedCount = DbUtils.GetFloat(dt.Rows[0]["XSSL"]).ToString();
                }

                //增加已发货订单
                sql.Length = 0;
                // The second sum widens the status filter to 2 and 3, with the same code,
                // warehouse, store and date filters.
                sql.Append("SELECT SUM(A.XSSL) AS XSSL FROM ORDER_ITEM A,POS_ORDER B,POS_ORDER_DELIVERY C WHERE A.ORDERNO=B.ORDERNO AND A.ORDERNO=C.ORDERNO AND B.STATUS IN (2,3) AND "
                    + " A.CODE=:CODE and A.SPJX=:SPJX AND C.CKBM=:CKBM");
                if (!string.IsNullOrEmpty(paramInfo.storeCode))
                {
                    sql.Append(" AND B.FDBH=:FDBH");
                }
                if (!string.IsNullOrEmpty(paramInfo.isQueryToday) && paramInfo.isQueryToday == "Y")
                {
                    //增加时间过滤
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.ORACLE)
                    {
                        sql.Append(" and B.KSSJ >= " + DbUtils.GetToDate("to_date('" + dtJrks.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        sql.Append(" and B.KSSJ > " + DbUtils.GetToDate("to_date('" + dtJrks.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                param = new { CODE = good.spcode, SPJX = good.spjx, CKBM = ckbm, FDBH = paramInfo.storeCode };
                dt = DbHelper.SelectAll(sql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The second sum goes to openCount. Both counts are only set when a row comes
                    // back.
                    good.openCount = DbUtils.GetFloat(dt.Rows[0]["XSSL"]).ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetGoodsOpenCount", "取商品开单数量异常", ex);
                // The exception is logged, and the message returned is a fixed text without the
                // exception detail.
                msgInfo = ErrorMsg.E2001("GetGoodsOpenCount", "取商品开单数量异常");
            }

            return true;
        }
    }
}
