/*
 * These methods save POS orders into the local order database and, in offline mode, push them to
 * the online service. UploadPosOrder_Offline takes one pending offline order, marks its upload
 * flag, reloads the full order, signs it and posts it to the configured online endpoint, then
 * records success or failure on the flag. SavePosOrder_10_0 (from an R_Order request) and
 * SavePosOrder_Offline (from a TicketInfo) follow the same path: validate, return early if the
 * order is already processed, assign a record number, optionally upload goods to CRM and prepare
 * the CRM transaction, and call SavePosOrder_DB. SavePosOrder_DB writes all order tables inside
 * one transaction on the POS provider and commits or rolls back. The CRM transaction is confirmed
 * only after the database save has succeeded, and a failed confirm is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// POS脱机重上传订单（离线订单,按订单重上,直接保存数据库，调用前需恢复离线数据库！）
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UploadPosOrder_Offline(Data.OrderCommReqAndRes.BaseOrderInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // msgInfo stays null on the successful path. Callers go by the returned bool, and a
            // null msgInfo is also how the empty-queue case is told apart below.
            msgInfo = null;

            CommonService.PubData.InterfaceParamBase interfaceEntity;
            string interfacePrcErrMsg;

            // Reads the store's interface settings for the online interface type 线上接口_CY. These
            // give the base URL and the key pair used to sign the request.
            interfaceEntity = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(paramInfo.storeCode, ((int)CommonService.Enums.InterfaceType.线上接口.线上接口_CY).ToString(), out interfacePrcErrMsg);

            // Url, Appkey and Appsecret are all required: the URL builds the endpoint and the key
            // and secret go into the signed envelope. This check runs before the offline check, so
            // bad online settings are reported even when the service is not offline.
            if (interfaceEntity == null || string.IsNullOrEmpty(interfaceEntity.Url) || string.IsNullOrEmpty(interfaceEntity.Appkey) || string.IsNullOrEmpty(interfaceEntity.Appsecret))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"线上服务配置错误！");
                return false;
            }


            #region 脱机检查

            // The isOffline app setting must equal "Y" after ToUpper, so "y" also passes. A
            // missing key gives null and is rejected.
            string isOffline = System.Configuration.ConfigurationManager.AppSettings["isOffline"];
            if (string.IsNullOrEmpty(isOffline) || isOffline.ToUpper() != "Y")
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"非脱机服务！");
                return false;
            }
            #endregion

            #region 数据检查
            bool res = false;
            string lastErrorMsg = "";
            // Fetches the next offline order waiting for upload. A null order with a message means
            // the query failed. A null order with no message means nothing is pending, and the
            // method returns true so a caller that loops over the queue sees an empty queue as
            // success.
            var ticketInfo = Order.OrderDB.GetPostOrderInfoOffline(out msgInfo);
            if (ticketInfo==null)
            {
                if (msgInfo!=null)
                {
                    return false;
                }
                else
                {
                    //无订单数据
                    return true;
                }
            }

            #endregion 
            // The store code and order number are captured before the order is re-read. The
            // finally block still needs them when the reload at the next step returns null and
            // ticketInfo is overwritten.
            int offlineStoreCode = int.Parse(ticketInfo.StoreCode);
            string offlineOrderNo = ticketInfo.OrderNo;
            try
            {
                // Sets the order's upload flag to 2 before sending. The finally block later
                // overwrites it with 1 or 0. The msgInfo from this call is replaced by the reload
                // on the next step.
                Order.OrderDB.UpdatePos_TJSC(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 2, "",out msgInfo);


                //重新读取订单数据
                ticketInfo = Order.OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo);

                // When the reload by store, order number and Ddly finds nothing, a message is
                // supplied if the lookup gave none. The finally block still runs and writes flag 0
                // using the captured store code and order number.
                if (ticketInfo==null)
                {
                    if (msgInfo==null)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"脱机订单查询失败！");
                    }
                    return false;
                }

                // Builds the request envelope. The signature is computed from this populated
                // object, so every field, including the order payload in Params_json, is set
                // before GetSignStr is called.
                CommonService.PubData.BaseParamInfo baseParamInfo = new CommonService.PubData.BaseParamInfo();

                baseParamInfo.sys_key = interfaceEntity.Appkey;
                baseParamInfo.secretkey = interfaceEntity.Appsecret;
                // Local time to the second in 24-hour form. It is one of the signed fields.
                baseParamInfo.timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                baseParamInfo.format = "json";
                baseParamInfo.version = "1.0";//意义不大，版本在地址上
                baseParamInfo.Params_json = ticketInfo;
                baseParamInfo.companyCode = "";

                //产生签名
                baseParamInfo.sign = CommonService.Utils.Crypto.EncryptUtils.GetSignStr(baseParamInfo);

                // Posts the serialized envelope to the saveofflineorder path under the configured
                // URL. The response body comes back through the ref lastErrorMsg string, which is
                // parsed on the next step and kept as the failure text if needed.
                CommonService.Utils.Common.NetUtils.PostTrans_Json(interfaceEntity.Url + "/cyapi/pos/order/saveofflineorder", CommonService.Utils.Common.JsonHelper.ToJson(baseParamInfo), ref lastErrorMsg);

                var result = CommonService.Utils.Common.JsonHelper.FromJson<CommonService.PubData.ResultInfo<object>>(lastErrorMsg, true);

                // A result code of "0" or "00" counts as success. Setting res here is what makes
                // the finally block write flag 1.
                if (result.Code == "0" || result.Code == "00")
                {
                    //处理结果
                    res = true;
                }
                else
                {
                    // The server's Msg is preferred as the error text. If it is empty, the raw
                    // response text stored in lastErrorMsg is used instead.
                    if (result != null && !String.IsNullOrEmpty(result.Msg))
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(result.Msg);
                    }
                    else
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(lastErrorMsg);
                    }
                    return false;
                }
                return res;
            }
            catch (Exception ex)
            {

                // The exception text is appended to whatever the response already held, for
                // example a raw response followed by a parse error message. The combined text
                // becomes both the returned message and the failure reason stored by the finally
                // block.
                lastErrorMsg = lastErrorMsg + ex.Message;
                CommonService.LogHelper.Error(@"UploadPosOrder_Offline异常！", ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001(lastErrorMsg);
                return false;
            }
            finally
            {
                CommonService.PubData.MsgInfo tjscMsgInfo;
                // The finally block runs on every exit from the try, including the early return on
                // a failed reload and the catch. Flag 1 with an empty reason is written only when
                // res is true. Otherwise flag 0 is written with lastErrorMsg. A separate
                // tjscMsgInfo keeps this update from overwriting the msgInfo returned to the
                // caller.
                if (res)
                {
                    Order.OrderDB.UpdatePos_TJSC(offlineStoreCode, offlineOrderNo, 1, "",out tjscMsgInfo);
                }
                else
                {
                    Order.OrderDB.UpdatePos_TJSC(offlineStoreCode, offlineOrderNo, 0, lastErrorMsg, out tjscMsgInfo);
                }
            }
        }


        /// <summary>
        /// POS订单提交保存
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePosOrder_10_0(Data.OrderCommReqAndRes.R_Order orderInfo, out Data.OrderCommReqAndRes.R_SaveOrder res, out CommonService.PubData.MsgInfo msgInfo)
        {
            // res is created before any check, so the caller gets a non-null result object even on
            // failure. needBuyCent and cent are filled in later only on their own paths.
            res = new Data.OrderCommReqAndRes.R_SaveOrder();
            msgInfo = null;
            string lastErrMsg = "";

            #region 数据检查
            // The checks stop at the first failure, in this order: store code, order number,
            // sub-tickets, payments, sign of the total, then the goods lines.
            if (string.IsNullOrEmpty(orderInfo.storeCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"分店编号[storeCode]不能为空");
                return false;
            }

            if (string.IsNullOrEmpty(orderInfo.orderNo))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"订单编号[orderNo]不能为空");
                return false;
            }


            if (orderInfo.subTickets == null || (orderInfo.subTickets.Count <= 0))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"小票信息[subTickets]不能为空");
                return false;
            }

            if (orderInfo.payList == null || (orderInfo.payList.Count <= 0))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"付款信息[payList]不能为空");
                return false;
            }

            #region 允许退货
            // ddlx is compared as a string with the numeric value of StockOut. A return must have
            // totalAmount at or below zero and a sale at or above zero, so zero passes both. For
            // example, a StockOut order with "-12.50" passes, but one with "12.50" is rejected.
            if (orderInfo.ddlx == ((int)CommonService.Enums.EnumSaleAccount.StockOut).ToString())
            {
                //退货
                if (CommonService.Utils.Common.CommonUtils.StringToMoney(orderInfo.totalAmount) > 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，金额需要为负数！");
                    return false;
                }
            }
            else
            {
                //销售
                if (CommonService.Utils.Common.CommonUtils.StringToMoney(orderInfo.totalAmount) < 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"销售订单，金额需要为正数！");
                    return false;
                }
            }
            #endregion

            // Every sub-ticket needs at least one goods line. Each line's saleCount and saleMoney
            // must follow the same sign rule as the order total.
            foreach (var subTicket in orderInfo.subTickets)
            {
                if (subTicket.goodsList == null || (subTicket.goodsList.Count <= 0))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"商品信息[goodsList]不能为空");
                    return false;
                }

                foreach (var goods in subTicket.goodsList)
                {

                    #region 允许退货
                    if (orderInfo.ddlx == ((int)CommonService.Enums.EnumSaleAccount.StockOut).ToString())
                    {
                        //退货
                        if (CommonService.Utils.Common.CommonUtils.StringToMoney(goods.saleCount) > 0)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，数量要为负数！");
                            return false;
                        }
                        if (CommonService.Utils.Common.CommonUtils.StringToMoney(goods.saleMoney) > 0)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，金额要为负数！");
                            return false;
                        }
                    }
                    else
                    {
                        //销售
                        if (CommonService.Utils.Common.CommonUtils.StringToMoney(goods.saleCount) < 0)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"销售订单，数量要为正数！");
                            return false;
                        }
                        if (CommonService.Utils.Common.CommonUtils.StringToMoney(goods.saleMoney) < 0)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，数量要为正数！");
                            return false;
                        }
                    }
                    #endregion
                } //end foreach for goods
            } //end foreach for subTicket 
            #endregion

            #region 获取订单数据并检查

            // If the order already exists with Status 1 (processed), the method returns true
            // without saving again, so a resubmitted order is not stored twice. Status 0 or -1, or
            // no row at all, continues to a full save.
            var queryorderInfo = OrderService.Order.OrderDB.GetOrderInfo(int.Parse(orderInfo.storeCode), orderInfo.orderNo, out msgInfo);

            if (queryorderInfo != null)
            {
                //订单状态（0=未处理，1=处理成功，-1=处理异常）
                if (queryorderInfo.Status == 1)
                {
                    return true;
                }
            }

            #endregion
            List<CrmService.Data.RSaleBillArticleCoupon> articleCouponList = null;

            // OrderAssign converts the request into the TicketInfo used by the rest of the flow. A
            // null result stops the save.
            OrderService.Data.TicketInfo ticketInfo = OrderAssign(orderInfo);

            if (ticketInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("数据转化失败！");
                return false;
            }

            // A Jlbh of zero or less means the request carried no record number. GetMaxJLBH
            // supplies one for the register (VellavanNo), and a failure is logged with the
            // register and order number.
            if (ticketInfo.Jlbh <= 0)
            {
                //捞取订单记录编号
                int maxJlbh = 0;

                #region 获取最大记录编号

                if (!OrderService.Order.OrderSave.GetMaxJLBH(ticketInfo.VellavanNo, out maxJlbh))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"获取最大记录编号失败");
                    CommonService.LogHelper.Info("", "获取最大记录编号失败，款台:" + ticketInfo.VellavanNo + " 订单号：" + ticketInfo.OrderNo, "SavePosOrder");
                    return false;
                }

                #endregion

                ticketInfo.Jlbh = maxJlbh;
            }

            // 会员算积分
            if (orderInfo.checkCrm)
            {

                #region 积分操作
                // CRM work is done only when checkCrm is set and the ticket carries a member with
                // a positive cardId. Otherwise articleCouponList stays null and the order is saved
                // without CRM.
                if (ticketInfo.Vip != null && ticketInfo.Vip.cardId > 0)
                {


                    //转商品数据
                    if (
                        (!String.IsNullOrEmpty(ticketInfo.OldOrderNo) && ticketInfo.OldOrderNo != @"0")
                        || ticketInfo.TotalMoney < 0
                        )
                    {
                        // This is the return branch, chosen when OldOrderNo is non-empty and not
                        // "0", or when TotalMoney is negative. For example, OldOrderNo "0" with
                        // TotalMoney 50 takes the sale branch in the else.
                        CrmService.Data.BackUploadGoodsToCrmOutputParam outParam = new CrmService.Data.BackUploadGoodsToCrmOutputParam();

                        if (!OrderService.Order.OrderCRM.UpGoodsToCRMForBack(ticketInfo, out outParam, out msgInfo))
                        {
                            return false;
                        }

                        // The return upload's server bill id, coupon payback lists and points
                        // shortfall are copied onto the ticket so later CRM calls and the database
                        // save can use them. A required point purchase aborts before anything is
                        // written to the database.
                        ticketInfo.CrmServiceBillId = outParam.serverBillId;
                        ticketInfo.CouponPaybackList = outParam.couponPaybackList;
                        ticketInfo.OfferBackCouponList = outParam.offerBackCouponList;
                        ticketInfo.IsNeedBuyCent = outParam.isNeedBuyCent; //需购买积分
                        ticketInfo.NeedBuyCent = outParam.needBuyCent; //积分或抵用卷差多少钱
                        ticketInfo.NeedReturnCent = outParam.needReturnCent; //积分或抵用卷差多少钱

                        if (ticketInfo.IsNeedBuyCent)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"积分不足，请联系会员服务中心");
                            return false;
                        }
                    }
                    else
                    {
                        CrmService.Data.ConsumUploadGoodsToCrmOutputParam outParam = new CrmService.Data.ConsumUploadGoodsToCrmOutputParam();

                        // For a sale only the CRM server bill id is kept. ConfirmCommitTransaction
                        // later depends on it being positive.
                        if (!OrderService.Order.OrderCRM.UpGoodsToCRM(ticketInfo, "", out outParam, out msgInfo))
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("CRM操作失败！" + lastErrMsg);
                            return false;
                        }
                        ticketInfo.CrmServiceBillId = outParam.serverBillId;
                    } //end if sale 

                    CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut providInfo = new CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut();
                    // Prepares the CRM transaction against the payment list, using -1 for both
                    // numeric arguments. A false result or a null output aborts. From here on, a
                    // failed database save returns without calling ConfirmCommitTransaction.
                    if (!OrderService.Order.OrderCRM.PrepareTransaction(ticketInfo, -1, -1, ticketInfo.PayList, out providInfo, out lastErrMsg) || providInfo is null)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("CRM操作失败！" + lastErrMsg);
                        return false;
                    }

                    // The shortfall flag is copied into res so the caller can see why the order
                    // was refused.
                    if (providInfo.NeedBuyCent)
                    {
                        res.needBuyCent = providInfo.NeedBuyCent;
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"积分不足，请联系会员服务中心");
                        return false;
                    }
                    // The article coupons returned by prepare are passed to SavePosOrder_DB, where
                    // they feed the split of payments over goods lines.
                    articleCouponList = providInfo.RSaleBillArticleCoupon;
                }

                #endregion
            }

            // proc takes its default of true, so the stored procedure step in SavePosOrder_DB can
            // run for qualifying order functions.
            bool saveRes = SavePosOrder_DB(ticketInfo, articleCouponList, out msgInfo);

            #region 数据提交
            if (saveRes)
            {
                if (orderInfo.checkCrm)
                {
                    #region CRM数据confirm提交
                    CrmService.Data.JsCrmReturnParamFromCheckOut jsCrmReturnParamFromCheckOut = null;
                    // The confirm runs only when a CRM bill exists. cardId -100 and an empty card
                    // code are sent unless the member has a card code, in which case both the code
                    // and the id are sent.
                    if (ticketInfo.CrmServiceBillId > 0)
                    {
                        string cardCode = "";
                        int cardId = -100;
                        if (ticketInfo.Vip != null && !string.IsNullOrEmpty(ticketInfo.Vip.cardCode))
                        {
                            cardCode = ticketInfo.Vip.cardCode;
                            cardId = ticketInfo.Vip.cardId;
                        }
                        bool bl_confirm = OrderService.Order.OrderCRM.ConfirmCommitTransaction(ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.CrmServiceBillId, cardId, cardCode, out jsCrmReturnParamFromCheckOut, out lastErrMsg);

                        // The order is already committed to the database, so a failed confirm is
                        // only logged and the method still returns true.
                        if (!bl_confirm)
                        {
                            CommonService.LogHelper.Info("SavePosOrder_10_0", "CRM正式提交失败！" + ticketInfo.OrderNo, lastErrMsg);
                        }
                        else
                        {
                            CommonService.LogHelper.Info("SavePosOrder_10_0", "CRM正式提交成功！" + ticketInfo.OrderNo);
                            // Points credited by CRM for this bill are returned to the caller in
                            // res.cent.
                            res.cent = jsCrmReturnParamFromCheckOut.BillCent;
                        }
                    }
                    #endregion
                }

            }
            else
            {
                return false;
            }
            #endregion

            return true;
        }


        /// <summary>
        /// 离线单据提交保存
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePosOrder_Offline(OrderService.Data.TicketInfo ticketInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            string lastErrMsg = "";

            #region 数据检查
            // The offline input is already a TicketInfo with a flat GoodsList, so there is no
            // sub-ticket check. It does add two amount consistency checks below.
            if (ticketInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"数据错误！");

                return false;
            }
            if (string.IsNullOrEmpty(ticketInfo.StoreCode))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"分店编号[StoreCode]不能为空");
                return false;
            }

            if (string.IsNullOrEmpty(ticketInfo.OrderNo))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"订单编号[orderNo]不能为空");
                return false;
            }

            if (ticketInfo.PayList == null || (ticketInfo.PayList.Count <= 0))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"付款信息[payList]不能为空");
                return false;
            }

            #region 允许退货
            // Jylx is compared as an integer with StockOut, and SaleMoney is checked with the same
            // sign rule as in SavePosOrder_10_0, where zero is accepted either way.
            if (ticketInfo.Jylx == (int)CommonService.Enums.EnumSaleAccount.StockOut)
            {
                //退货
                if (ticketInfo.SaleMoney > 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，金额需要为负数！");
                    return false;
                }
            }
            else
            {
                //销售
                if (ticketInfo.SaleMoney < 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"销售订单，金额需要为正数！");
                    return false;
                }
            } 
            #endregion

            // This is exact equality with no tolerance. For example, TotalMoney 100 and
            // TotalDiscount 15 require SaleMoney to be 85, and then TotalSKJE (amount collected)
            // must also be 85.
            if (ticketInfo.TotalMoney - ticketInfo.TotalDiscount != ticketInfo.SaleMoney)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"商品销售金额与商品列表销售金额不等！");
                return false;

            }

            if (ticketInfo.TotalSKJE != ticketInfo.SaleMoney)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"商品销售金额与收款售金额不等！");
                return false;
            }

            // When CheckCrm is off, each goods line gets CrmInx set to its position (0, 1, 2 and
            // so on). When it is on, the existing CrmInx values are left as they are. The counter
            // advances either way.
            int crmInx = 0;
            foreach (var goods in ticketInfo.GoodsList)
            {
                if (!ticketInfo.CheckCrm)
                {
                    goods.CrmInx = crmInx;
                }
                crmInx++;

                #region 允许退货
                if (ticketInfo.Jylx == (int)CommonService.Enums.EnumSaleAccount.StockOut)
                {
                    //退货
                    if (goods.SaleCount > 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，数量要为负数！");
                        return false;
                    }
                    if (goods.SaleMoney > 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，金额要为负数！");
                        return false;
                    }
                }
                else
                {
                    //销售
                    if (goods.SaleCount < 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"销售订单，数量要为正数！");
                        return false;
                    }
                    if (goods.SaleMoney < 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"退货订单，数量要为正数！");
                        return false;
                    }
                }
                #endregion

            } //end foreach   


            #endregion

            #region 获取订单数据并检查

            // As in SavePosOrder_10_0, an order already stored with Status 1 is treated as done
            // and returns true.
            var queryorderInfo = OrderService.Order.OrderDB.GetOrderInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);

            if (queryorderInfo != null)
            {
                //订单状态（0=未处理，1=处理成功，-1=处理异常）
                if (queryorderInfo.Status == 1)
                {
                    return true;
                }
            }

            #endregion

            List<CrmService.Data.RSaleBillArticleCoupon> articleCouponList = null;

            if (ticketInfo == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("数据转化失败！");
                return false;
            }

            // A missing record number is obtained from OrderProc.GetJLBH for the register and
            // store. A result of zero or less aborts the save.
            if (ticketInfo.Jlbh <= 0)
            {
                //获取记录编号
                long jlbh = OrderService.Order.OrderProc.GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                if (jlbh <= 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"记录编号获取失败！");
                    return false;
                }
                ticketInfo.Jlbh = jlbh;
            }

            // 会员算积分
            if (ticketInfo.CheckCrm)
            {

                #region 积分操作
                // The CRM path runs when the member has any one of a positive cardId, a card code
                // or a mobile number, which is wider than the cardId-only check in
                // SavePosOrder_10_0.
                if (ticketInfo.Vip != null &&
                    (ticketInfo.Vip.cardId > 0 || !String.IsNullOrEmpty(ticketInfo.Vip.cardCode) || !String.IsNullOrEmpty(ticketInfo.Vip.mobile))
                    )
                {

                    // Without a cardId the member is looked up first. condType 2 is used for a
                    // card code and 3 for a mobile number. Mobile is checked second, so it wins
                    // when both are present.
                    if (ticketInfo.Vip.cardId <= 0)
                    {
                        int condType = 0;
                        string condValue = "";

                        if (!String.IsNullOrEmpty(ticketInfo.Vip.cardCode))
                        {
                            condType = 2;
                            condValue = ticketInfo.Vip.cardCode;
                        }

                        if (!String.IsNullOrEmpty(ticketInfo.Vip.mobile))
                        {
                            condType = 3;
                            condValue = ticketInfo.Vip.mobile;
                        }
                        //修改为直接调用webapi
                        var queryReq = new CommonService.CrmData.QueryMemberInfoReq
                        {
                            condType = condType,
                            condValue = condValue,
                            sktno = ticketInfo.VellavanNo,
                            storeCode = ticketInfo.StoreCode
                        };
                        //手机号，POS端默认改为身份证！
                        if (queryReq.condType == (int)CommonService.Enums.EnumMemberCondType.MOBILE)
                        {
                            // When the query type equals the MOBILE enum, the store's 会员卡号输入模式
                            // setting is read. If its first value is "0", the query type switches
                            // to CardCodeOut while condValue is left unchanged.
                            var cfgs = BaseService.Common.ConfigProc.GetConfig(ticketInfo.StoreCode, out msgInfo, (int)CommonService.Enums.GlobalConfig.会员卡号输入模式);
                            if (cfgs != null && cfgs[0].value == "0")
                            {
                                queryReq.condType = (int)CommonService.Enums.EnumMemberCondType.CardCodeOut;
                            }
                        }
                        CommonService.CrmData.VipCard vipCard = null;
                        // msgInfo is reset to a fresh object because GetVipCard fills it through
                        // ref.
                        msgInfo = new CommonService.PubData.MsgInfo();
                        // If the lookup fails and a mobile number was given, a member card is
                        // opened for that number with ptlx 0, recording the cashier from SKYInfo.
                        // A failed open, or an open that returns no card, aborts with the CRM
                        // message appended.
                        if (!CrmService.Query.CrmQuery.GetVipCard(queryReq, ref vipCard, ref msgInfo))
                        {
                            if (!string.IsNullOrEmpty(ticketInfo.Vip.mobile)) //如果为手机号，没会员则自动注册
                            {
                                var openVipCardReq = new CommonService.CrmData.OpenMemberCardReq()
                                {
                                    ptlx = 0,
                                    mobile = ticketInfo.Vip.mobile,
                                    storeCode = ticketInfo.StoreCode,
                                    sktno = ticketInfo.VellavanNo,
                                    personId = ticketInfo.SKYInfo.PersonId + "",
                                    personName = ticketInfo.SKYInfo.PersonName,
                                };
                                if (!CrmService.Query.CrmQuery.OpenVipCard(openVipCardReq, ref vipCard,
                                        ref msgInfo))
                                {
                                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"会员注册失败!" + msgInfo.msg);
                                    return false;
                                }
                                if (vipCard == null)
                                {
                                    msgInfo = CommonService.PubData.ErrorMsg.E2001(@"注册会员失败!" + msgInfo.msg);
                                    return false;
                                }
                            }

                        }
                        // The ticket's member is replaced by the card from the lookup or from the
                        // registration, so the CRM calls below use the resolved cardId.
                        ticketInfo.Vip = vipCard;
                    }

                    //转商品数据
                    if (
                        (!String.IsNullOrEmpty(ticketInfo.OldOrderNo) && ticketInfo.OldOrderNo != @"0")
                        || ticketInfo.TotalMoney < 0
                        )
                    {
                        // The return-or-sale choice and the copied CRM outputs are the same as in
                        // SavePosOrder_10_0.
                        CrmService.Data.BackUploadGoodsToCrmOutputParam outParam = new CrmService.Data.BackUploadGoodsToCrmOutputParam();

                        if (!OrderService.Order.OrderCRM.UpGoodsToCRMForBack(ticketInfo, out outParam, out msgInfo))
                        {
                            return false;
                        }

                        ticketInfo.CrmServiceBillId = outParam.serverBillId;
                        ticketInfo.CouponPaybackList = outParam.couponPaybackList;
                        ticketInfo.OfferBackCouponList = outParam.offerBackCouponList;
                        ticketInfo.IsNeedBuyCent = outParam.isNeedBuyCent; //需购买积分
                        ticketInfo.NeedBuyCent = outParam.needBuyCent; //积分或抵用卷差多少钱
                        ticketInfo.NeedReturnCent = outParam.needReturnCent; //积分或抵用卷差多少钱

                        if (ticketInfo.IsNeedBuyCent)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001(@"积分不足，请联系会员服务中心");
                            return false;
                        }
                    }
                    else
                    {
                        CrmService.Data.ConsumUploadGoodsToCrmOutputParam outParam = new CrmService.Data.ConsumUploadGoodsToCrmOutputParam();

                        if (!OrderService.Order.OrderCRM.UpGoodsToCRM(ticketInfo, "", out outParam, out msgInfo))
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("CRM操作失败！" + lastErrMsg);
                            return false;
                        }
                        ticketInfo.CrmServiceBillId = outParam.serverBillId;
                    } //end if sale 

                    CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut providInfo = new CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut();
                    if (!OrderService.Order.OrderCRM.PrepareTransaction(ticketInfo, -1, -1, ticketInfo.PayList, out providInfo, out lastErrMsg) || providInfo is null)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("CRM操作失败！" + lastErrMsg);
                        return false;
                    }

                    // This method has no result object, so the points shortfall is reported only
                    // through msgInfo.
                    if (providInfo.NeedBuyCent)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001(@"积分不足，请联系会员服务中心");
                        return false;
                    }
                    articleCouponList = providInfo.RSaleBillArticleCoupon;
                }

                #endregion
            }

            // The article coupon list from prepare is null when the CRM path was skipped.
            bool saveRes = SavePosOrder_DB(ticketInfo, articleCouponList, out msgInfo);

            #region 数据提交
            if (saveRes)
            {
                if (ticketInfo.CheckCrm)
                {
                    #region CRM数据confirm提交
                    CrmService.Data.JsCrmReturnParamFromCheckOut jsCrmReturnParamFromCheckOut = null;
                    if (ticketInfo.CrmServiceBillId > 0)
                    {
                        string cardCode = "";
                        int cardId = -100;
                        if (ticketInfo.Vip != null && !string.IsNullOrEmpty(ticketInfo.Vip.cardCode))
                        {
                            cardCode = ticketInfo.Vip.cardCode;
                            cardId = ticketInfo.Vip.cardId;
                        }
                        // The confirm rules match SavePosOrder_10_0, but the points returned in
                        // BillCent are not used here.
                        bool bl_confirm = OrderService.Order.OrderCRM.ConfirmCommitTransaction(ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.CrmServiceBillId, cardId, cardCode, out jsCrmReturnParamFromCheckOut, out lastErrMsg);

                        if (!bl_confirm)
                        {
                            CommonService.LogHelper.Info("SavePosOrder_Offline", "CRM正式提交失败！" + ticketInfo.OrderNo, lastErrMsg);
                        }
                        else
                        {
                            CommonService.LogHelper.Info("SavePosOrder_Offline", "CRM正式提交成功！" + ticketInfo.OrderNo);
                        }
                    }
                    #endregion
                }

            }
            else
            {
                // Any detail set by SavePosOrder_DB is replaced here by a generic save failure
                // message.
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"数据保存失败！");
                return false;
            }
            #endregion

            return true;
        }


        /// <summary>
        /// POS提交保存订单数据
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePosOrder_DB(OrderService.Data.TicketInfo ticketInfo, List<CrmService.Data.RSaleBillArticleCoupon> articleCouponList, out CommonService.PubData.MsgInfo msgInfo,bool proc=true)
        {
            // All writes in this method go through the one POS provider dp. Each success path ends
            // in CommitTransaction and each failure path in RollBackTransaction on the same
            // provider.
            msgInfo = null;
            //打开Pos数据库
            DataProvider.IDataProvider dp = CommonService.Utils.Db.DbHelper.PosProvider();

            try
            {
                bool saveRes = false;
                //开启事务
                CommonService.Utils.Db.DbHelper.BeginTransaction(dp);

                #region 保存
                // The order header is written first. If it fails, the transaction is rolled back
                // at once, before any child rows are touched.
                saveRes = OrderService.Order.OrderDB.SavePOS_ORDER(dp, ticketInfo, out msgInfo);

                if (!saveRes)
                {
                    //回滚
                    CommonService.Utils.Db.DbHelper.RollBackTransaction(dp);
                    return false;
                }


                if (saveRes)
                {
                    // Item rows and item discount rows are deleted and then reinserted, so
                    // resaving an order replaces its lines instead of adding to them. The outcome
                    // of the deletes does not affect saveRes.
                    OrderService.Order.OrderDB.Delete_ORDER_ITEM(dp, ticketInfo.OrderNo, "",
                        int.Parse(ticketInfo.StoreCode), "", out msgInfo);

                    CommonService.PubData.MsgInfo discMsgInfo;
                    OrderService.Order.OrderDB.Delete_ORDER_ITEM_DISC(dp, ticketInfo.OrderNo,
                        int.Parse(ticketInfo.StoreCode), -1, -1, out discMsgInfo
                        );

                    // Items are saved with the record number and transaction type. Discounts are
                    // saved only if the items succeeded, and their result becomes the new saveRes.
                    saveRes = OrderService.Order.OrderDB.SaveORDER_ITEM(dp, ticketInfo.StoreCode, ticketInfo.VellavanNo,
                        ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.GoodsList, ticketInfo.Jylx, out msgInfo);

                    if (saveRes)
                    {
                        saveRes = OrderService.Order.OrderDB.SaveORDER_ITEM_DISC(dp, ticketInfo.VellavanNo,
                            ticketInfo.OrderNo, ticketInfo.GoodsList, out msgInfo);
                    }
                }

                if (saveRes)
                {
                    // Salesperson rows are replaced only when the ticket lists salespeople. With
                    // an empty or null list the existing rows stay and saveRes is unchanged.
                    if (ticketInfo.SalerInfoList != null && ticketInfo.SalerInfoList.Count > 0)
                    {
                        OrderService.Order.OrderDB.Delete_Order_Person(dp, int.Parse(ticketInfo.StoreCode),
                            ticketInfo.OrderNo, out msgInfo);

                        saveRes = OrderService.Order.OrderDB.SaveOrder_PersonList(dp, int.Parse(ticketInfo.StoreCode),
                            ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.SalerInfoList, out msgInfo);
                    }
                }


                if (saveRes)
                {
                    // A null PayList skips all payment writes and leaves saveRes true.
                    if (ticketInfo.PayList != null)
                    {
                        List<CommonService.PubData.OrderPayitem> orderPayitems = new List<CommonService.PubData.OrderPayitem>();

                        
                        // The delete of existing payment rows for this order receives a newly
                        // created PayItem.
                        OrderService.Data.OrderCommReqAndRes.PayItem item = new OrderService.Data.OrderCommReqAndRes.PayItem();


                        OrderService.Order.OrderDB.DeleteORDER_PAY(dp, ticketInfo.OrderNo, item, out msgInfo);

                        foreach (var pay in ticketInfo.PayList)
                        {
                            // Money values are turned into strings with MoneyToString before being
                            // saved through the request-level PayItem type.
                            item = new OrderService.Data.OrderCommReqAndRes.PayItem()
                            {
                                payCode = pay.PayCode.ToString(),
                                payAmount = CommonService.Utils.Common.CommonUtils.MoneyToString(pay.PayAmount),
                                overflowAmount = CommonService.Utils.Common.CommonUtils.MoneyToString(pay.OverflowAmount),
                                payAmount_tax_share = CommonService.Utils.Common.CommonUtils.MoneyToString(pay.PayAmount_tax_share),
                                rate = pay.Rate,

                                payguid = pay.PayGuid
                            };

                            saveRes = OrderService.Order.OrderDB.SaveORDER_PAY(dp, ticketInfo.OrderNo, ticketInfo.VellavanNo,
                                item, ticketInfo.Jlbh, out msgInfo);
                            if (!saveRes)
                            {
                                // The first payment row that fails to save stops the loop with
                                // saveRes false, which leads to the rollback below.
                                break;
                            }

                            // Detailed payment entries from every payment are gathered into one
                            // list, which Save_PAYMENT_DETAIL writes once after the loop. That
                            // call's result does not change saveRes.
                            if (pay.PayInfoList != null && pay.PayInfoList.Count > 0)
                            {
                                try
                                {
                                    orderPayitems.AddRange(pay.PayInfoList);
                                }
                                catch (Exception ex)
                                {
                                    CommonService.LogHelper.Error("保存销售失败", "SavePosOrder_DB" + ticketInfo.OrderNo, ex);
                                }
                            }

                        }

                        if (saveRes)
                        {
                            CommonService.PubData.MsgInfo paymentDetailMsgInfo;
                            OrderService.Order.OrderDB.Save_PAYMENT_DETAIL(dp, ticketInfo.OrderNo, orderPayitems,
                                out paymentDetailMsgInfo);
                        }
                    }
                }

                if (saveRes)
                {
                    CommonService.PubData.MsgInfo memberMsgInfo;
                    // The member row is written with its own message object, and its result does
                    // not change saveRes.
                    OrderService.Order.OrderDB.SaveMember(dp, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo,
                        ticketInfo.Vip, out memberMsgInfo);
                }

                // The next steps refresh the payment detail amounts and the returned quantities,
                // then rebuild the item-pay rows. ProportionPaymentToGoods spreads the payments
                // over the goods lines using the CRM article coupons, and the old rows are deleted
                // before the new ones are saved. None of these results change saveRes.
                if (saveRes)
                {
                    //更新付款方式明细表小票支付方式明细根据小票支付方式金额来确定
                    OrderService.Order.OrderDB.UpDateOrderPAYMENT_Detail(dp, ticketInfo);

                    #region 更新退货销售数量

                    OrderService.Order.OrderDB.UpDateOrderTHSL(dp, ticketInfo);

                    #endregion

                    #region Item_Pay表

                    var proportionPaymentToGoods = OrderService.Order.OrderProc.ProportionPaymentToGoods(ticketInfo, articleCouponList);

                    OrderService.Order.OrderDB.DeleteOrder_Item_Pay(dp, int.Parse(ticketInfo.StoreCode),
                        ticketInfo.OrderNo, ticketInfo.VellavanNo);

                    OrderService.Order.OrderDB.SaveOrder_Item_Pay(dp, int.Parse(ticketInfo.StoreCode),
                        ticketInfo.OrderNo, ticketInfo.VellavanNo, ticketInfo.Jlbh,
                        proportionPaymentToGoods);
                    #endregion
                }



                // The ProcPOS_ORDER stored procedure runs only when proc is true and OrderFunction
                // is 0 or 4. For example, OrderFunction 2, or a caller passing proc false, skips
                // it. A failure here rolls back every write made above.
                if (saveRes && proc && (ticketInfo.OrderFunction == 0 || ticketInfo.OrderFunction == 4))
                {
                    string errInfo = "";
                    saveRes = OrderService.Order.OrderDB.ProcPOS_ORDER(dp, ticketInfo.OrderNo, out errInfo);
                    if (!saveRes)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("保存销售失败!" + errInfo);
                        CommonService.LogHelper.Info("", "保存销售失败SavePosOrder_DB" + ticketInfo.OrderNo, errInfo);
                    }

                }


                // This is the single commit point. Every row written above is kept or discarded
                // together.
                if (!saveRes)
                {
                    //回滚
                    CommonService.Utils.Db.DbHelper.RollBackTransaction(dp);
                    CommonService.LogHelper.Info("", "保存销售失败", "SavePosOrder_DB" + ticketInfo.OrderNo);
                    return false;
                }
                else
                {
                    //提交
                    CommonService.Utils.Db.DbHelper.CommitTransaction(dp);
                }

                #endregion
            }
            catch (Exception ex)
            {
                //回滚
                CommonService.Utils.Db.DbHelper.RollBackTransaction(dp);
                // Any exception rolls back the whole transaction and returns a generic message, so
                // detail from the inner calls is not passed to the caller.
                CommonService.LogHelper.Error("保存销售失败", "SavePosOrder_DB" + ticketInfo.OrderNo, ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001(@"数据保存失败");
                return false;
            }
            // The method reaches this return only after the transaction has been committed.
            return true;
        }

    }
}
