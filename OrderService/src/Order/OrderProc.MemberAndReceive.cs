/*
 * Binds members to orders, cancels the two CRM purchase types, receives earlier orders into a new
 * ticket, and applies cash rounding. Each public operation returns a bool and passes errors back
 * in msgInfo. Most of them read the counter configuration through VELLAVANProc, call CRM where
 * needed, and then save through OrderDB. ProcReceiveOrder merges the goods, salespeople and
 * delivery rows of each original order into the caller's TicketInfo, then hands the combined
 * originals list to OrderCommProc. The two ProcSL overloads share the same rounding modes: one
 * spreads the rounding difference over goods lines as ChangeDiscount units, and the other returns
 * the rounded total.
 */
using System;
using System.Collections.Generic;
using BaseService.Common;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CrmService.Data;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Proc;

namespace OrderService.Order {
    public partial class OrderProc {
        /// <summary>
        /// Binds a member to an order, or removes the binding when paramInfo.isNew is false.
        /// DeliveryType defaults to -2, which lies outside the 0 to 2 range that triggers the buyer
        /// check, so callers that omit it skip that check. memberInfo stays null on the removal
        /// path.
        /// </summary>
        public static bool AddOrderMember(P_GetMemberInfo paramInfo, out VipCard memberInfo, out MsgInfo msgInfo, int DeliveryType = -2) {
            bool rv = false;
            memberInfo = null;
            VELLAVAN vellavan;
            // The counter configuration decides whether members are allowed at all and whether
            // buyer details must be checked. When no configuration is found, the message set by
            // GetVELLAVANInfo goes back to the caller.
            VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo);
            if (vellavan == null) { return false; }
            if (vellavan.crmChannel == -1) {
                msgInfo = ErrorMsg.E2001("订单会员操作", "本款台不支持会员！", "");
                return false;
            }
            #region 取消订单绑定会员
            // Removal returns here, so none of the lookups or checks below run for it. Success
            // needs both a true result and a null msgInfo.
            if (!paramInfo.isNew) {
                rv = OrderDB.DeleteMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (msgInfo == null && rv) {
                    return true;
                } else {
                    return false;
                }
            }
            #endregion
            #region 订单绑定会员
            // Offline binding builds a placeholder VipCard without contacting CRM. A condType of
            // "3" treats cardNo as a mobile number, and any other value treats it as a card code.
            // Its idNo stays unset, so the buyer check below compares against an empty string.
            if (paramInfo.isOffline == "1") {
                memberInfo = new VipCard();
                memberInfo.vipName = "虚拟会员";
                if (paramInfo.condType == "3") {
                    memberInfo.mobile = paramInfo.cardNo;
                } else {
                    memberInfo.cardCode = paramInfo.cardNo;
                }
            } else {
                // condType must be numeric on this path, since int.Parse throws on any other text.
                QueryMemberInfoReq condInfo = new QueryMemberInfoReq() {
                    condType = int.Parse(paramInfo.condType),
                    condValue = paramInfo.cardNo,
                    sktno = paramInfo.sktno,
                    storeCode = paramInfo.storeCode
                };
                msgInfo = new MsgInfo();
                // On failure the CRM message in msgInfo is passed back and nothing is saved.
                if (!CrmService.Query.CrmQuery.GetVipCard(condInfo, ref memberInfo, ref msgInfo)) {
                    return false;
                }
                // zkType and the lookup type are copied onto the CRM record so they travel with
                // memberInfo into SaveMember.
                memberInfo.zkType = paramInfo.zkType;
                memberInfo.inputType = paramInfo.condType;
            }
            //顾客信息核对
            if (vellavan.checkVipBuyerInfo == 1) {
                // Only delivery types 0, 1 and 2 are checked against the order's identity record,
                // and a missing record rejects the binding.
                if (DeliveryType == 2 || DeliveryType == 0 || DeliveryType == 1) {
                    OrderIdentityInfo orderIdentityInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (orderIdentityInfo == null) {
                        msgInfo = ErrorMsg.E2001("未找到此订单的配送信息！");
                        return false;
                    }
                    //对比订单和会员信息
                    if (orderIdentityInfo.passengerName.Replace(" ", "") != memberInfo.vipName.Replace(" ", "")
                       && orderIdentityInfo.idNo.Replace(" ", "") != (memberInfo.idNo ?? "").Replace(" ", "")
                       || orderIdentityInfo.phone.Replace(" ", "") != (memberInfo.mobile ?? "").Replace(" ", "")) {
                        // The check reaches this point because && binds tighter than ||. The
                        // member is rejected when the phone differs, or when both the name and the
                        // ID number differ, all compared with spaces removed. Example: same phone
                        // and name with a different ID passes, while same name and ID with a
                        // different phone fails.
                        msgInfo = ErrorMsg.E2001("订单顾客信息的与会员信息不符！");
                        return false;
                    }
                }
            }
            #endregion
            // The offline placeholder and the CRM record both end here. Success again needs a true
            // result and a null msgInfo.
            rv = OrderDB.SaveMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, memberInfo, out msgInfo);
            if (msgInfo == null && rv) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Cancels a money-to-points purchase in CRM and then records it locally. The original
        /// amount string is converted with StringToMoney before sending, and the CRM cashMoney is
        /// formatted back with MoneyToString for the reply. res is filled only after both steps
        /// succeed.
        /// </summary>
        public static bool ProcCancelMoneyToCent(TicketInfo ticketInfo, P_CancelBuyCent paramInfo, out R_CancelBuyCent res, out MsgInfo msgInfo) {
            msgInfo = null;
            res = null;
            ProcCancelMoneyToCentRequest request = new ProcCancelMoneyToCentRequest();
            request.originJLBH = paramInfo.originJLBH;
            request.originMoney = CommonUtils.StringToMoney(paramInfo.originMoney);
            request.sktno = paramInfo.originSktno;
            ProcCancelMoneyToCentResponse crmRes = null;
            // The CRM call runs before the local save. When SaveCancelBuyCent fails, the method
            // returns false with res null even though CRM has already answered successfully.
            bool isSuccess = CrmService.Deal.CrmDeal.ProcCancelMoneyToCent(request, ref crmRes, ref msgInfo);
            if (isSuccess) {
                isSuccess = OrderDB.SaveCancelBuyCent(ticketInfo, request, crmRes, out msgInfo);
                if (!isSuccess) {
                    return false;
                }
                res = new R_CancelBuyCent();
                res.cashMoney = CommonUtils.MoneyToString(crmRes.cashMoney);
                res.member_code = crmRes.member_code;
                // The reply carries the ticket's record number, not the originJLBH sent to CRM.
                res.jlbh = ticketInfo.Jlbh;
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs a two-step CRM voucher exchange. A prepare call returns a server transaction id,
        /// and a commit call with type 0 confirms it against the total amount. The ticket needs a
        /// positive record number first. A missing one is fetched and written back into ticketInfo,
        /// so the caller sees it afterwards.
        /// </summary>
        public static bool ProcCancelMoneyToVoucher(TicketInfo ticketInfo, P_CancelBuyVoucher paramInfo, out R_CancelBuyVoucher resData, out MsgInfo msgInfo) {
            msgInfo = null;
            resData = null;
            //如果记录编号等于0现获取
            if (ticketInfo.Jlbh <= 0) {
                ticketInfo.Jlbh = GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                if (ticketInfo.Jlbh <= 0) {
                    msgInfo = ErrorMsg.E2001("准备付款,记录编号获取失败！");
                    return false;
                }
            }
            PrepareMoneyToVoucherRequest request = new PrepareMoneyToVoucherRequest();
            request.sktno = ticketInfo.VellavanNo;
            request.promotion_id = paramInfo.promotion_id;
            // Jlbh is narrowed to int for the CRM request. saleTime uses the current culture's
            // default format, while accountDate is fixed to yyyy-MM-dd.
            request.jlbh = (int)ticketInfo.Jlbh;
            request.saleTime = DateTime.Now.ToString();
            request.accountDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
            request.cashier = ticketInfo.Skyid.ToString();
            request.card_list = paramInfo.card_list;
            PrepareMoneyToVoucherResponse crmRes = null;
            bool isSuccess = CrmService.Deal.CrmDeal.PrepareMoneyToBuyVoucher(request, ref crmRes, ref msgInfo);
            // The commit objects are created before the prepare result is checked, so the failure
            // branch below can reuse request2.
            P_CommitMoneyToVoucher request2 = new P_CommitMoneyToVoucher();
            R_CommitMoneyToVoucher crmRes2 = new R_CommitMoneyToVoucher();
            if (isSuccess) {
                request2.sktno = ticketInfo.VellavanNo;
                // The transaction id from the prepare response ties this commit to that prepare.
                request2.server_transaction_id = crmRes.server_transaction_id;
                request2.total_amount = CommonUtils.StringToMoney(paramInfo.total_amount);
                request2.type = 0;
                isSuccess = CrmService.Deal.CrmDeal.CommitMoneyToBuyVoucher(request2, ref crmRes2, ref msgInfo);
            } else {
                return false;
            }
            if (isSuccess) {
                // Only a successful commit is recorded locally. If the save fails, false is
                // returned without a further CRM call.
                isSuccess = OrderDB.SaveCancelBuyVoucher(ticketInfo, request2, crmRes2, out msgInfo);
                if (!isSuccess) {
                    return false;
                }
                resData = new R_CancelBuyVoucher();
                resData.jlbh = ticketInfo.Jlbh;
            } else {
                // When the type 0 commit fails, the same request is sent again with type set to 1.
                // Its result is not used, and this branch always returns false.
                request2.type = 1;
                isSuccess = CrmService.Deal.CrmDeal.CommitMoneyToBuyVoucher(request2, ref crmRes2, ref msgInfo);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Receives one or more original orders into ticketInfo. Each original is rejected if it
        /// was already received here, cannot be found, has passed the counter's time limit, has
        /// status 6, or is itself a receive order. Otherwise its goods, salespeople and delivery
        /// rows are appended with shifted line indexes. Afterwards the ticket is saved as a receive
        /// order if it was not one already, then prepared together with every original it now
        /// holds.
        /// </summary>
        public static bool ProcReceiveOrder(TicketInfo ticketInfo, P_ReceiveOrder paramInfo, out R_OrderPrepare resData, out MsgInfo msgInfo) {
            msgInfo = null;
            resData = null;
            #region TicketInfo空置
            // Nulls are replaced with empty lists so the AddRange calls in the loop can append to
            // them.
            if (ticketInfo.GoodsList == null) {
                ticketInfo.GoodsList = new List<Goods>();
            }
            if (ticketInfo.DeliveryList == null) {
                ticketInfo.DeliveryList = new List<DELIVERYITEM>();
            }
            if (ticketInfo.SalerInfoList == null) {
                ticketInfo.SalerInfoList = new List<ShopEmployeeInfo>();
            }
            #endregion
            bool successFlag;
            List<OriginalOrderList> originalList = new List<OriginalOrderList>();
            // When isNewOrder has any value, the list starts empty, so no stored originals are
            // checked for duplicates or passed on below.
            if (string.IsNullOrEmpty(paramInfo.isNewOrder)) {
                originalList = OrderDB.GetReceiveOrderList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            }
            int maxTickInx = 0;
            foreach (OriginalOrderList item in paramInfo.originalOrderLists) {
                if (originalList != null) {
                    foreach (OriginalOrderList item2 in originalList) {
                        // An original counts as already received only when both its order number
                        // and its store code match a stored entry.
                        if (item.originalOrderNo == item2.originalOrderNo && item.storeCode == item2.storeCode) {
                            msgInfo = ErrorMsg.E2001("订单已经录过");
                            return false;
                        }
                    }
                }
                int orderFlag;
                successFlag = OrderDB.GetOrderFlag(item.storeCode, item.originalOrderNo, "", "", "", out orderFlag);
                if (!successFlag) {
                    msgInfo = ErrorMsg.E2001("订单没有找到");
                    return false;
                }
                // The flag from GetOrderFlag is passed into this read and into the delivery-list
                // read below.
                TicketInfo baseTicketInfo = OrderDB.GetOrderInfoBase(int.Parse(item.storeCode), item.originalOrderNo, "", out msgInfo, "2", orderFlag);
                if (baseTicketInfo == null) {
                    return false;
                }
                VELLAVAN vellavan;
                // The configuration is read for the receiving ticket's counter, not for the
                // original order's counter.
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);
                if (vellavan == null) {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
                // TotalDays is fractional. With a limit of "3", an order opened 3.5 days ago is
                // rejected and one opened 2.9 days ago passes. The limit string must parse as an
                // integer.
                TimeSpan ts = DateTime.Now - baseTicketInfo.KSSJ;
                if (ts.TotalDays > int.Parse(vellavan.receiveOrderLimitTime)) {
                    msgInfo = ErrorMsg.E2001("订单(" + item.originalOrderNo + ")已经超过开单有效期" + vellavan.receiveOrderLimitTime + "天，不允许收单！");
                    return false;
                }
                if (baseTicketInfo.Status == 6) {
                    msgInfo = ErrorMsg.E2001("订单(" + item.originalOrderNo + ")已经收单，不允许再次收单！");
                    return false;
                }
                // The delivery list is reloaded from the database only when the version check
                // passes. Otherwise the list returned with the base ticket is used.
                if (CommonUtils.CheckVersionBig("1.21")) {
                    baseTicketInfo.DeliveryList = OrderDB.GetDELIVERYList(int.Parse(item.storeCode), item.originalOrderNo, out msgInfo, orderFlag);
                }
                if (baseTicketInfo.DeliveryList != null) {
                    foreach (var item2 in baseTicketInfo.DeliveryList) {
                        // A delivery row that points at a different order number marks the base
                        // ticket as a receive order itself, and such an order cannot be received
                        // again.
                        if (item2.originalOrderNo != baseTicketInfo.OrderNo) {
                            msgInfo = ErrorMsg.E2001("订单(" + item.originalOrderNo + ")是收单，不允许再次收单！");
                            return false;
                        }
                    }
                    ticketInfo.DeliveryList.AddRange(baseTicketInfo.DeliveryList);
                }
                // The maximum index is read again on each pass, and incoming rows are shifted past
                // it. Example: with maxTickInx 4, goods whose SubTicktInx are 0 and 1 become 5 and
                // 6, and salespeople get the same +5 offset.
                OrderDB.GetMaxOrderTckInx(ticketInfo, out maxTickInx, out msgInfo);
                for (int i = 0; i < baseTicketInfo.GoodsList.Count; i++) {
                    baseTicketInfo.GoodsList[i].OriginalOrderNo = item.originalOrderNo;
                    baseTicketInfo.GoodsList[i].OriginalStoreId = int.Parse(item.storeCode);
                    baseTicketInfo.GoodsList[i].SubTicktInx = baseTicketInfo.GoodsList[i].SubTicktInx + maxTickInx + 1;
                }
                ticketInfo.GoodsList.AddRange(baseTicketInfo.GoodsList);
                for (int i = 0; i < baseTicketInfo.SalerInfoList.Count; i++) {
                    baseTicketInfo.SalerInfoList[i].TicktInx = baseTicketInfo.SalerInfoList[i].TicktInx + maxTickInx + 1;
                }
                ticketInfo.SalerInfoList.AddRange(baseTicketInfo.SalerInfoList);
                // item.inx records the first shifted index of this original, so the base order
                // must contain at least one goods line.
                item.inx = baseTicketInfo.GoodsList[0].SubTicktInx;
            }
            // A null result from the stored-list read is replaced here before merging.
            if (originalList == null) {
                originalList = new List<OriginalOrderList>();
            }
            // The list passed to preparation holds both the previously received originals and the
            // new ones.
            originalList.AddRange(paramInfo.originalOrderLists);
            // Conversion runs only once. A ticket already marked Receive keeps its counter, record
            // number and source.
            if (ticketInfo.OrderFunction != (int)OrderFunction.Receive) {
                if (ticketInfo.VellavanNo != paramInfo.sktno && !string.IsNullOrEmpty(paramInfo.sktno)) {
                    // Moving to another counter resets Jlbh to 0, so the old counter's record
                    // number is not reused.
                    ticketInfo.VellavanNo = paramInfo.sktno;
                    ticketInfo.Jlbh = 0;
                }
                ticketInfo.OrderFunction = 8;
                if (ticketInfo.Ddly.ToString() != paramInfo.ddly && !string.IsNullOrEmpty(paramInfo.ddly)) {
                    ticketInfo.Ddly = int.Parse(paramInfo.ddly);
                }
                //先保存此订单信息
                successFlag = OrderDB.ChangeOrderForReceive(ticketInfo, out msgInfo);
                if (!successFlag) {
                    return false;
                }
            }
            // Preparation sees the merged goods and the full originals list, and its result and
            // message are passed straight back.
            successFlag = OrderCommProc.OrderPrepare_Receive(ticketInfo, originalList, out resData, out msgInfo);
            if (!successFlag) { return false; }
            return true;
        }

        /// <summary>
        /// Spreads the cash-rounding difference of a ticket over its goods lines as ChangeDiscount
        /// units. Tickets that have an old order number and a negative total are left untouched.
        /// The difference is taken from TotalMoney minus TotalDiscount according to the counter's
        /// slfs mode. It is then handed out one unit per eligible line in round-robin order until
        /// it reaches zero.
        /// </summary>
        public static void ProcSL(TicketInfo ticket) {
            if (!string.IsNullOrEmpty(ticket.OldOrderNo) && ticket.TotalMoney < 0) {
                return;
            }
            int priceOfProduct;
            int priceOfItem;
            int j = 0;
            // Every ChangeDiscount is cleared first, so repeated calls do not pile up. If the
            // configuration is missing, the method returns right after this with all of them at
            // zero.
            for (; j < ticket.GoodsList.Count; j++) {
                ticket.GoodsList[j].ChangeDiscount = 0;
            }
            VELLAVAN vellavan;
            MsgInfo msgInfo;
            VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, ticket.StoreCode, out vellavan, out msgInfo);
            if (vellavan == null) {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return;
            }
            int intSlfs;
            // A non-numeric slfs parses to 0, which matches no mode. diff then stays 0 and the
            // final loop exits at once.
            int.TryParse(vellavan.slfs, out intSlfs);
            int diff = 0;
            // Modes 1 and 3 drop the part below 10 or 100, and modes 2 and 4 round half away from
            // zero. C# integer division truncates toward zero, so the remainder keeps the sign of
            // the total. Example with a net of 1237: mode 1 gives diff 7, mode 2 gives -3, mode 3
            // gives 37 and mode 4 gives 37. With a net of 1257, mode 4 gives -43.
            if (intSlfs == 1) {
                priceOfProduct = ticket.TotalMoney - ticket.TotalDiscount;
                priceOfItem = priceOfProduct - priceOfProduct / 10 * 10;
                diff = priceOfItem;
            } else if (intSlfs == 2) {
                priceOfProduct = ticket.TotalMoney - ticket.TotalDiscount;
                priceOfItem = priceOfProduct - priceOfProduct / 10 * 10;
                // A negative net follows the same rule mirrored: -1237 leaves -7, which becomes
                // diff +3.
                if (priceOfItem >= 5 || priceOfItem <= -5) {
                    if (priceOfItem > 0) {
                        diff = priceOfItem - 10;
                    } else {
                        diff = priceOfItem + 10;
                    }
                } else {
                    diff = priceOfItem;
                }
            } else if (intSlfs == 3) {
                priceOfProduct = ticket.TotalMoney - ticket.TotalDiscount;
                priceOfItem = priceOfProduct - priceOfProduct / 100 * 100;
                diff = priceOfItem;
            } else if (intSlfs == 4) {
                priceOfProduct = ticket.TotalMoney - ticket.TotalDiscount;
                priceOfItem = priceOfProduct - priceOfProduct / 100 * 100;
                if (priceOfItem >= 50 || priceOfItem <= -50) {
                    if (priceOfItem > 0) {
                        diff = priceOfItem - 100;
                    } else {
                        diff = priceOfItem + 100;
                    }
                } else {
                    diff = priceOfItem;
                }
            }
            // In mode 1, only lines whose net amount is not already a multiple of 10 take a unit,
            // and mode 3 uses multiples of 100 instead. Every other mode, including 2 and 4,
            // adjusts any line with a nonzero SaleMoney.
            if (intSlfs == 1) {
                j = 0;
                while (true) {
                    if (diff == 0) {
                        break;
                    }
                    // Lines with zero SaleMoney never take a unit. The index wraps to the first
                    // line after the last.
                    if (ticket.GoodsList[j].SaleMoney == 0) {
                        j++;
                        if (j == ticket.GoodsList.Count) {
                            j = 0;
                            continue;
                        }
                        continue;
                    }

                    #region        减操作大数
                    // A negative diff lowers ChangeDiscount and a positive one raises it, and each
                    // step moves diff one unit toward zero. Packaged lines change by two while
                    // diff still moves by one. Example: a diff of 7 over three eligible lines
                    // gives them 3, 2 and 2 units.
                    if (diff < 0) {
                        if (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount - (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount) / 10 * 10 == 0) {
                            //nothing to do
                        } else {
                            ticket.GoodsList[j].ChangeDiscount--;
                            if (ticket.GoodsList[j].Packaged) {
                                ticket.GoodsList[j].ChangeDiscount--;
                            }
                            diff++;
                        }
                    }
                    #endregion
                    else {
                        #region                    加操作大数
                        if (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount - (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount) / 10 * 10 == 0) {
                            //nothing to do
                        } else {
                            ticket.GoodsList[j].ChangeDiscount++;
                            if (ticket.GoodsList[j].Packaged) {
                                ticket.GoodsList[j].ChangeDiscount++;
                            }
                            diff--;
                        }
                        #endregion
                    }
                    // The index advances after every line, whether or not it took a unit, which
                    // gives at most one unit per line per pass.
                    j++;
                    if (j == ticket.GoodsList.Count) {
                        j = 0;
                    }
                }
            } else if (intSlfs == 3) {
                j = 0;
                while (true) {
                    if (diff == 0) {
                        break;
                    }
                    if (ticket.GoodsList[j].SaleMoney == 0) {
                        j++;
                        if (j == ticket.GoodsList.Count) {
                            j = 0;
                            continue;
                        }
                        continue;
                    }

                    #region        减操作大数
                    if (diff < 0) {
                        // Same distribution as mode 1, except that a line is skipped when its net
                        // amount is a multiple of 100.
                        if (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount - (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount) / 100 * 100 == 0) {
                            //nothing to do
                        } else {
                            ticket.GoodsList[j].ChangeDiscount--;
                            if (ticket.GoodsList[j].Packaged) {
                                ticket.GoodsList[j].ChangeDiscount--;
                            }
                            diff++;
                        }
                    }
                    #endregion
                    else {
                        #region                    加操作大数
                        if (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount - (ticket.GoodsList[j].SaleMoney - ticket.GoodsList[j].Discount) / 100 * 100 == 0) {
                            //nothing to do
                        } else {
                            ticket.GoodsList[j].ChangeDiscount++;
                            if (ticket.GoodsList[j].Packaged) {
                                ticket.GoodsList[j].ChangeDiscount++;
                            }
                            diff--;
                        }
                        #endregion
                    }
                    j++;
                    if (j == ticket.GoodsList.Count) {
                        j = 0;
                    }
                }
            } else {
                // There is no test on the net amount here: every line with a nonzero SaleMoney
                // takes units in turn.
                j = 0;
                while (true) {
                    if (diff == 0) {
                        break;
                    }
                    if (ticket.GoodsList[j].SaleMoney == 0) {
                        j++;
                        if (j == ticket.GoodsList.Count) {
                            j = 0;
                            continue;
                        }
                        continue;
                    }
                    if (diff < 0) {
                        ticket.GoodsList[j].ChangeDiscount--;
                        if (ticket.GoodsList[j].Packaged) {
                            ticket.GoodsList[j].ChangeDiscount--;
                        }
                        diff++;
                    } else {
                        ticket.GoodsList[j].ChangeDiscount++;
                        if (ticket.GoodsList[j].Packaged) {
                            ticket.GoodsList[j].ChangeDiscount++;
                        }
                        diff--;
                    }
                    j++;
                    if (j == ticket.GoodsList.Count) {
                        j = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rounded total for mode LiSLCL, using the same modes as the ticket overload.
        /// Any other value returns totalMoney unchanged. For the same amount, the result equals the
        /// amount minus the diff computed in that overload. Examples for 1237: mode 1 gives 1230,
        /// mode 2 gives 1240, mode 3 gives 1200 and mode 4 gives 1200. In mode 2, -1237 gives
        /// -1240.
        /// </summary>
        public static int ProcSL(int LiSLCL, int totalMoney) {
            int SLMoney, priceOfItem;
            SLMoney = totalMoney;
            if (LiSLCL == 1) {
                SLMoney = totalMoney / 10 * 10;
            } else if (LiSLCL == 2) {
                SLMoney = totalMoney / 10 * 10;
                priceOfItem = totalMoney - totalMoney / 10 * 10;
                // Mode 2 moves a further 10 away from zero when the dropped part is 5 or more in
                // size, so 1234 becomes 1230 and 1235 becomes 1240.
                if (priceOfItem >= 5 || priceOfItem <= -5) {
                    if (priceOfItem > 0) {
                        SLMoney = SLMoney + 10;
                    } else {
                        SLMoney = SLMoney - 10;
                    }
                }
            } else if (LiSLCL == 3) {
                SLMoney = totalMoney / 100 * 100;
            } else if (LiSLCL == 4) {
                SLMoney = totalMoney / 100 * 100;
                priceOfItem = totalMoney - totalMoney / 100 * 100;
                // Mode 4 does the same at the hundreds, so 1249 becomes 1200 and 1250 becomes
                // 1300.
                if (priceOfItem >= 50 || priceOfItem <= -50) {
                    if (priceOfItem > 0) {
                        SLMoney = SLMoney + 100;
                    } else {
                        SLMoney = SLMoney - 100;
                    }
                }
            }
            return SLMoney;
        }
    }
}
