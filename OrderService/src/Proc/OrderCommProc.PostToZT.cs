/*
 * Sends stored retail orders to the central platform and records each outcome back in the store
 * database. DOPostOrdertoZT reloads an order, may upload its PDF file first, builds tax sale or
 * refund requests through TaxOrderProc, posts them and writes the trade number with a status of 1
 * or 0 through UpDatePos_DDHL. DOPostCXOrdertoZT follows the same post-then-record pattern for the
 * promotion platform, using MakeP_SaveCXORDERINFO to turn a TicketInfo into a typed request.
 * MakeP_SaveORDERINFO flattens the same ticket into string-valued header, item, discount, payment,
 * saler, receive and delivery lists. Both builders replace ticketinfo.SalerInfoList with a fresh
 * database read, so the ticket they are given is changed as a side effect.
 */
using System;
using System.Collections.Generic;
using OrderService.Data;
using CommonService.PubData;
using PlatformService.Data;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// Posts one ticket to the promotion platform and stores the result against the order. It
        /// returns false when the request cannot be built or when SAVECX_ORDER returns null, and
        /// true once the platform order number has been recorded. int.Parse on StoreCode throws for
        /// a non-numeric store code, and nothing in this method catches it.
        /// </summary>
        public static bool DOPostCXOrdertoZT(OrderService.Data.TicketInfo ticketInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            // The builder returns null when the store has no promotion interface parameter, and
            // the message it sets is passed straight back to the caller.
            PlatformOrderData.P_SaveCX_ORDER param = MakeP_SaveCXORDERINFO(ticketInfo, out msgInfo);
            if (param == null)
            {
                return false;
            }

            string msg;
            // msg receives the platform's text and is used only to explain a failure; a null
            // result is the only failure signal checked here.
            PlatformOrderData.R_SaveCX_ORDER res = PlatformService.Proc.PlatformProc.SAVECX_ORDER(param, out msg);
            if (res == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("促销订单上传失败");
                // Failure is recorded with an empty platform order number, status 0 and the
                // platform message.
                OrderService.Order.TaxOrderDB.UpDatePos_DDHL_CX(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msg, out msgInfo);
                return false;
            }
            else
            {
                // Status 1 together with the number issued by the platform marks the order as
                // posted.
                OrderService.Order.TaxOrderDB.UpDatePos_DDHL_CX(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, res.orderno, 1, "成功！", out msgInfo);
                
                return true;
            }
        }
        /// <summary>
        /// Builds a flat request in which every field is a string: numbers, enums and dates go
        /// through ToString and money through MoneyToString. Child rows repeat the order's ORDERNO,
        /// SKTNO and JLBH, so each list can be read on its own. originalOrderLists may be null, in
        /// which case RECEIVELIST gets no rows. The method always returns a non-null request, and
        /// the msgInfo it hands back is the one set by the saler lookup, the last call to write it.
        /// </summary>
        public static PlatformService.Data.PlatformOrderData.P_SaveORDERINFO MakeP_SaveORDERINFO(List<OrderService.Data.OrderCommReqAndRes.OriginalOrderList> originalOrderLists,  TicketInfo ticketinfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            PlatformOrderData.P_SaveORDERINFO param = null;
            List<CommonService.PubData.DELIVERYITEM> deliveryItems = new List<CommonService.PubData.DELIVERYITEM>();
            // Delivery rows are read first but used only at the end, and only for tickets whose
            // Jylx is not 1.
            deliveryItems = OrderService.Order.OrderDB.GetDELIVERYList(int.Parse(ticketinfo.StoreCode), ticketinfo.OrderNo, out msgInfo, -1);
            // Resetting msgInfo discards the delivery lookup's message; a null delivery list
            // simply produces no DELIVERYLIST rows.
            msgInfo = null;
            param = new PlatformService.Data.PlatformOrderData.P_SaveORDERINFO();
            param.ORDERNO = ticketinfo.OrderNo;
            param.FDBH = ticketinfo.StoreCode;
            param.DDLY = ticketinfo.Ddly.ToString();
            param.JYLX = ticketinfo.Jylx.ToString();
            param.SKTNO = ticketinfo.VellavanNo;
            param.JLBH = ticketinfo.Jlbh.ToString();
            param.KSSJ = ticketinfo.KSSJ.ToString();
            param.JSSJ = ticketinfo.JSSJ.ToString();
            param.TJSJ = ticketinfo.TJSJ.ToString();
            param.JYJF = ticketinfo.Jyjf.ToString();
            param.XFJLID = ticketinfo.CrmServiceBillId.ToString();
            param.SKY = ticketinfo.Skyid.ToString();
            param.XSJE = CommonService.Utils.Common.CommonUtils.MoneyToString(ticketinfo.SaleMoney);
            param.BJ_OFFLINE = Convert.ToInt32(ticketinfo.Offline).ToString();
            // THFHR carries the same Skyid value as SKY.
            param.THFHR = ticketinfo.Skyid.ToString();
            param.OLDORDERNO = ticketinfo.OldOrderNo;
            param.PHONE = ticketinfo.Phone.ToString();
            param.STATUS = ticketinfo.Status.ToString();
            param.ZLJE = CommonService.Utils.Common.CommonUtils.MoneyToString(ticketinfo.ChangeMoney);
            param.JZRQ = ticketinfo.Oldjzrq;
            param.DDGN = ticketinfo.OrderFunction.ToString();
            // THYY is always sent empty by this builder.
            param.THYY = "";
            param.SKTNO_OLD = ticketinfo.OldVellavanNo;
            param.JLBH_OLD = ticketinfo.OldJlbh.ToString();
            param.BJ_FREETAX = ticketinfo.FreeTax_BJ.ToString();
            param.TJSJ = ticketinfo.TJSJ.ToString();
            // DZRQ is today's date from the local clock, formatted by DateTime.ToString in the
            // current culture, so its text depends on the server's culture settings.
            param.DZRQ = DateTime.Now.Date.ToString();

            // Each goods line gives one ORDERITEM row; TCKT_INX and INX together identify the line
            // and are the same keys carried by its DISCLIST rows.
            foreach (CommonService.PubData.Goods goodsItem in ticketinfo.GoodsList)
            {
                PlatformOrderData.ORDERITEMItem gItem = new PlatformService.Data.PlatformOrderData.ORDERITEMItem();

                gItem.ORDERNO = ticketinfo.OrderNo;
               
                gItem.SKTNO = ticketinfo.VellavanNo;
                gItem.JLBH = ticketinfo.Jlbh.ToString();

                gItem.TCKT_INX = goodsItem.SubTicktInx.ToString();
                gItem.INX = goodsItem.SubGoodsInx.ToString();
                gItem.YYY = goodsItem.PersonId.ToString();
                gItem.DEPTID = goodsItem.DeptId.ToString();
                gItem.DEPTCODE = goodsItem.DeptCode.ToString();
                gItem.SP_ID = goodsItem.Id.ToString();
                gItem.BARCODE = goodsItem.BarCode.ToString();
                gItem.CODE = goodsItem.Code.ToString();
                gItem.LSDJ = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsItem.Price);
                gItem.XSSL = goodsItem.SaleCount.ToString();
                gItem.XSJE = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsItem.SaleMoney);
                gItem.ZKJE = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsItem.Discount);
                gItem.YHJE = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsItem.PreferentialMoney);
                gItem.MBYH = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsItem.DecreasePreferential); 

                gItem.CRMINX = goodsItem.CrmInx.ToString();
                gItem.XSSL = goodsItem.SaleCount.ToString();
                gItem.JF = goodsItem.Cent.ToString();
                gItem.GUID = goodsItem.GoodsGuid.ToString();
                gItem.INPUTCODE = goodsItem.InputCode.ToString();
                gItem.STAMP = goodsItem.Stamp.ToString();
                gItem.TCKT_INX_OLD = goodsItem.SubTicktInx_old.ToString();
                gItem.INX_OLD = goodsItem.SubGoodsInx_old.ToString();

                gItem.CXSPBJ = goodsItem.PromotionGoodsbj.ToString();
                gItem.SPJX = goodsItem.Spjx.ToString();
                gItem.YDBJ = goodsItem.Yd_bj.ToString();
                gItem.TJRCODE = goodsItem.TjrCode;
                gItem.ORDERNO_ORIGINAL = goodsItem.OriginalOrderNo;
                // A null DiscountBillList is allowed and adds nothing. Discount rows are not
                // nested under the item but appended to the order-level DISCLIST, tied back to
                // their goods line only by TCKT_INX and INX.
                if (goodsItem.DiscountBillList == null)
                {
                }
                else
                {
                    foreach (CommonService.PubData.GoodsDiscountBill discountBill in goodsItem.DiscountBillList)
                    {
                        PlatformOrderData.DISCLISTItem zkItem = new PlatformService.Data.PlatformOrderData.DISCLISTItem();

                        zkItem.ORDERNO = ticketinfo.OrderNo;
                        zkItem.TCKT_INX = goodsItem.SubTicktInx.ToString();
                        zkItem.INX = goodsItem.SubGoodsInx.ToString();
                        zkItem.ZKJE = CommonService.Utils.Common.CommonUtils.MoneyToString(discountBill.DiscountMoney);
                        zkItem.ZKLX = discountBill.DiscountType.ToString();
                        zkItem.ZKL = discountBill.DiscountRate.ToString();
                        zkItem.ZKL = discountBill.DiscountRate.ToString();
                        zkItem.ZKSL = discountBill.DiscountCount.ToString();
                        param.DISCLIST.Add(zkItem);
                    }
                }
                // The item is added after its discounts, so DISCLIST rows follow the order of the
                // goods lines.
                param.ORDERITEM.Add(gItem);
            }

            // Each payment gives one PAYLIST row. SKJE is PayAmount multiplied by Rate and passed
            // through RoundMoney, SKJE_BB keeps the unconverted PayAmount and HL the rate. For
            // example, PayAmount 1000 at Rate 1 gives the same value in both fields, while at Rate
            // 0.5 SKJE is formatted from RoundMoney(500).
            foreach (CommonService.PubData.TicketPayItem payInfo in ticketinfo.PayList)
            {
                PlatformOrderData.PAYLISTItem pItem = new PlatformOrderData.PAYLISTItem();

                pItem.ORDERNO = ticketinfo.OrderNo;
                pItem.SKTNO = ticketinfo.VellavanNo;
                pItem.JLBH = ticketinfo.Jlbh.ToString();
                pItem.SKFS = payInfo.PayCode.ToString();

                pItem.SKJE = CommonService.Utils.Common.CommonUtils.MoneyToString(CommonService.Utils.Common.CommonUtils.RoundMoney(payInfo.PayAmount * payInfo.Rate));
                pItem.YYJE = CommonService.Utils.Common.CommonUtils.MoneyToString(payInfo.OverflowAmount);
                pItem.PAYGUID = payInfo.PayGuid;
                pItem.SKJE_BB = CommonService.Utils.Common.CommonUtils.MoneyToString(payInfo.PayAmount);
                pItem.HL = payInfo.Rate.ToString();
                // DJD sub-payments are flattened into the order-level DJDLIST. A row records its
                // own code, amount, overflow, guid and DJDH, but not which parent payment it came
                // from.
                if (payInfo.DJDPayInfoList == null)
                {
                }
                else
                {
                    foreach (CommonService.PubData.TicketPayItem djdPayInfo in payInfo.DJDPayInfoList)
                    {
                        PlatformOrderData.DJDLISTItem djdItem = new PlatformOrderData.DJDLISTItem();
                        djdItem.ORDERNO = ticketinfo.OrderNo;
                        djdItem.SKTNO = ticketinfo.VellavanNo;
                        djdItem.JLBH = ticketinfo.Jlbh.ToString();
                        djdItem.SKFS = djdPayInfo.PayCode.ToString();
                        djdItem.SKJE = CommonService.Utils.Common.CommonUtils.MoneyToString(djdPayInfo.PayAmount);
                        djdItem.YYJE = CommonService.Utils.Common.CommonUtils.MoneyToString(djdPayInfo.OverflowAmount);
                        djdItem.PAYGUID = djdPayInfo.PayGuid;
                        djdItem.DJDH = djdPayInfo.DJDH.ToString();
                        param.DJDLIST.Add(djdItem);
                    }
                    
                }

                param.PAYLIST.Add(pItem);
            }

            // ITEMPAY copies the per-line payment split as stored: SKFS comes from the row's Id,
            // and Skje is formatted without any rate conversion.
            foreach (OrderService.Data.GoodsPamentData goodsPamentData in ticketinfo.GoodsPamentDataList)
            {
                PlatformOrderData.ITEMPAYItem gItem = new PlatformOrderData.ITEMPAYItem();
                gItem.ORDERNO = ticketinfo.OrderNo;
                gItem.SKTNO = ticketinfo.VellavanNo;
                gItem.JLBH = ticketinfo.Jlbh.ToString();
                gItem.SKFS = goodsPamentData.Id.ToString();
                gItem.TCKT_INX = goodsPamentData.TckInx.ToString();
                gItem.INX = goodsPamentData.Inx.ToString();
                gItem.SKJE = CommonService.Utils.Common.CommonUtils.MoneyToString(goodsPamentData.Skje);
                gItem.SP_ID = goodsPamentData.GoodsId.ToString();
                gItem.GUID = goodsPamentData.GoodsGuid.ToString();
                gItem.DEPTID = goodsPamentData.DeptId.ToString();
                param.ITEMPAY.Add(gItem);
            }
            // The saler list is read fresh from the database and written back onto the ticket,
            // replacing whatever the caller had loaded, and its msgInfo becomes this method's out
            // value.
            ticketinfo.SalerInfoList = OrderService.Order.OrderDB.GetOrderSalerList(int.Parse(ticketinfo.StoreCode), ticketinfo.OrderNo, out msgInfo, 0, 0);
            foreach (OrderService.Data.ShopEmployeeInfo saler in ticketinfo.SalerInfoList)
            {
                PlatformOrderData.PERSONLISTItem gItem = new PlatformOrderData.PERSONLISTItem();
                gItem.ORDERNO = ticketinfo.OrderNo;
                gItem.SKTNO = ticketinfo.VellavanNo;
                gItem.JLBH = ticketinfo.Jlbh.ToString();
                gItem.TCKT_INX = saler.TicktInx.ToString();
                gItem.YYY = saler.PersonId.ToString();
                gItem.DEPTID = saler.PersonDeptId.ToString();
                param.PERSONLIST.Add(gItem);
            }

            // RECEIVELIST links this order and store to each listed original order and that
            // order's store code, copied as given.
            if (originalOrderLists != null)
            {
                foreach (OrderService.Data.OrderCommReqAndRes.OriginalOrderList o in originalOrderLists)
                {
                    PlatformOrderData.RECEIVELISTItem gItem = new PlatformOrderData.RECEIVELISTItem();
                    gItem.ORDERNO = ticketinfo.OrderNo;
                    gItem.FDBH = ticketinfo.StoreCode;
                    gItem.ORDERNO_ORIGINAL = o.originalOrderNo;
                    gItem.FDBH_ORIGINAL = o.storeCode;
                    param.RECEIVELIST.Add(gItem);
                }
            }

            // Delivery rows are sent only when Jylx is not 1, the same value DOPostOrdertoZT
            // routes to the refund path.
            if (ticketinfo.Jylx != 1)
            {
                if (deliveryItems != null)
                {
                    foreach (CommonService.PubData.DELIVERYITEM DELIVERYITEM in deliveryItems)
                    {
                        PlatformOrderData.DELIVERYLISTItem gItem = new PlatformOrderData.DELIVERYLISTItem();
                        gItem.ORDERNO = ticketinfo.OrderNo;
                        gItem.FDBH = ticketinfo.StoreCode;
                        gItem.ORDERNO_ORIGINAL = DELIVERYITEM.originalOrderNo;
                        gItem.FDBH_ORIGINAL = DELIVERYITEM.originalStoreId.ToString();
                        
                        // Each delivery item must be a JDDeliveryInfo at run time, or these casts
                        // throw InvalidCastException. The SH* and CKBM fields are read through
                        // that subtype, and the remaining fields through the base DELIVERYITEM.
                        gItem.SHRQ = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shrq;
                        gItem.CKBM = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).ckbm;
                        gItem.SHFS = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shfs;
                        gItem.SHLX = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shlx;
                        gItem.SHQY1 = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shqy1;
                        gItem.SHQY2 = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shqy2;
                        gItem.SHQY3 = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shqy3;
                        gItem.SHFY = ((CommonService.PubData.JDDeliveryInfo)DELIVERYITEM).shfy;

                        gItem.PHONE = DELIVERYITEM.phone;
                        gItem.NAME = DELIVERYITEM.name;
                        gItem.ADDRESS = DELIVERYITEM.address;
                        gItem.AZQYID = DELIVERYITEM.azqyId;
                        gItem.SHQYID = DELIVERYITEM.shqyId;
                        gItem.BZ = DELIVERYITEM.bz;
                        gItem.AZFS = DELIVERYITEM.azfs;
                        gItem.SHSD = DELIVERYITEM.shsd;

                        gItem.FLOOR = DELIVERYITEM.floor;
                        gItem.HASELEVATOR = DELIVERYITEM.hasElevator;
                        param.DELIVERYLIST.Add(gItem);
                    }
                }
            }
            

            return param;

        }

        /// <summary>
        /// Builds the typed promotion request. Unlike MakeP_SaveORDERINFO it keeps numbers as
        /// numbers, converts money to doubles, and nests discounts and per-line payment splits
        /// under each goods item. It returns null with an E2001 message when the store has no
        /// interface parameter for ManagementPlatformCx; when the parameter exists, its Val1
        /// becomes ERPID.
        /// </summary>
        public static PlatformService.Data.PlatformOrderData.P_SaveCX_ORDER MakeP_SaveCXORDERINFO(OrderService.Data.TicketInfo ticketinfo,  out CommonService.PubData.MsgInfo msgInfo)
        {
            PlatformOrderData.P_SaveCX_ORDER param = null;
            string errorMsg = "";
            msgInfo = null;
            // The lookup key is the integer value of ManagementPlatformCx as a string, looked up
            // per store code; errorMsg is not read afterwards.
            CommonService.PubData.InterfaceParamBase paramInter = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(ticketinfo.StoreCode, ((int)CommonService.PubData.InterfaceValue.ManagementPlatformCx).ToString(), out errorMsg);
            if (paramInter == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("促销参数没有定义");
                return param;
            }

            if (ticketinfo == null)
            {
                return param;
            }
            CommonService.PubData.MsgInfo glkMsgInfo;
            // The GLK record is optional: its message is ignored, and GLKKH is set only when a
            // record is found.
            CommonService.PubData.GLKData gData =  OrderService.Order.OrderDB.GetOrderGLK(int.Parse(ticketinfo.StoreCode), ticketinfo.VellavanNo, ticketinfo.OrderNo, out glkMsgInfo);
            param = new PlatformService.Data.PlatformOrderData.P_SaveCX_ORDER();

            // XSJE and ZLJE divide the stored amounts by 100.0, so the ticket keeps money in
            // hundredths: SaleMoney 12345 becomes 123.45. FDBH parses the store code and throws on
            // non-numeric text. JLBH and JLBH_OLD are cast to Int32. DZRQ is formatted by
            // DateTime.ToString in the current culture, as in the other builder.
            param.Cx_OrderModel = new PlatformOrderData.CX_OrderModel()
            {
                ORDERNO = ticketinfo.OrderNo,
                FDBH = int.Parse(ticketinfo.StoreCode),
                SKTNO = ticketinfo.VellavanNo,
                JLBH = (Int32)ticketinfo.Jlbh,
                SKY = ticketinfo.Skyid,
                THFHR = ticketinfo.Skyid,
                SKTNO_OLD = ticketinfo.OldVellavanNo,
                JLBH_OLD = (Int32)ticketinfo.OldJlbh,
                DDLY = ticketinfo.Ddly,               
                DDGN = ticketinfo.OrderFunction,
                STATUS = ticketinfo.Status,
                JYLX = ticketinfo.Jylx,
                JYJF = ticketinfo.Jyjf,
                JYSJ = ticketinfo.TJSJ.ToString(),
                XSJE = (double)(ticketinfo.SaleMoney / 100.0),
                ZLJE = (double)(ticketinfo.ChangeMoney / 100.0),
                ERPID = paramInter.Val1,
                BJ_FREETAX = ticketinfo.FreeTax_BJ,
                XFJLID = ticketinfo.CrmServiceBillId,
                JZRQ = ticketinfo.Oldjzrq,
                DZRQ = DateTime.Today.ToString()
            };
            if (gData != null)
            {
                param.Cx_OrderModel.GLKKH = gData.KH;
            }
            // VIP type, card id and phone are filled only when a member is attached. Otherwise
            // PHONE stays unset here, whereas MakeP_SaveORDERINFO always sends ticketinfo.Phone.
            if (ticketinfo.Vip != null)
            {
                param.Cx_OrderModel.VIPTYPE = ticketinfo.Vip.cardTypeId.ToString();
                param.Cx_OrderModel.VIPID = ticketinfo.Vip.cardId;
                param.Cx_OrderModel.PHONE = ticketinfo.Vip.mobile; 
            }
            // Each goods line becomes one Cx_OrderItemListItem that carries its own discount
            // entries in ZkItem and its payment splits in SkfsItem.
            foreach (CommonService.PubData.Goods goodsItem in ticketinfo.GoodsList)
            {
                PlatformOrderData.Cx_OrderItemListItem gItem = new PlatformService.Data.PlatformOrderData.Cx_OrderItemListItem()
                {
                    ORDERNO = ticketinfo.OrderNo,
                    DEPTID = goodsItem.DeptId.ToString(),
                    SP_ID = goodsItem.Id,
                    BARCODE = goodsItem.BarCode.ToString(),
                    TCKT_INX = goodsItem.SubTicktInx,
                    INX = goodsItem.SubGoodsInx,
                    LSDJ = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsItem.Price),
                    XSJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsItem.SaleMoney),
                    XSSL = goodsItem.SaleCount,
                    YHJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsItem.PreferentialMoney),
                    ZKJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsItem.Discount),
                    TCKT_INX_OLD = goodsItem.SubTicktInx_old,
                    INX_OLD = goodsItem.SubGoodsInx_old,
                    CRMINX = goodsItem.CrmInx,
                    XJBARCODE = goodsItem.Xj_Barcode,
                    JF = goodsItem.Cent,
                    MBYH = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsItem.DecreasePreferential)
                };

                if (goodsItem.DiscountBillList != null)
                {
                    foreach (CommonService.PubData.GoodsDiscountBill discountBill in goodsItem.DiscountBillList)
                    {
                        PlatformOrderData.ZkItemItem zkItem = new PlatformOrderData.ZkItemItem();
                        zkItem.TCKT_INX = goodsItem.SubTicktInx;
                        zkItem.INX = goodsItem.SubGoodsInx;
                        zkItem.ZKJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(discountBill.DiscountMoney);
                        zkItem.ZKLX = discountBill.DiscountType;
                        zkItem.ZKL = (double) discountBill.DiscountRate;
                        zkItem.ZKSL = discountBill.DiscountCount;
                        zkItem.REFNO = discountBill.Refno;
                        // Promotion identifiers arrive as strings and are parsed with int.Parse,
                        // which throws on null, empty or non-numeric text. A single discount bill
                        // with a bad Cxdbh, CxdInx, Cxhdbh or Cxfaid therefore stops the whole
                        // build.
                        zkItem.CXDBH = int.Parse(discountBill.Cxdbh);
                        zkItem.CXDINX = int.Parse(discountBill.CxdInx);
                        zkItem.CXHDDBH = int.Parse(discountBill.Cxhdbh);
                        zkItem.ZKFTBL = discountBill.Ftbl;
                        zkItem.SSFTFS = discountBill.Ssftfs;
                        zkItem.JKD = discountBill.Jkd;
                        zkItem.CXJJ_HS = discountBill.Cxjj_hs;
                        // CXDINDEXID is filled from the same CxdInx value as CXDINX.
                        zkItem.CXDINDEXID = int.Parse(discountBill.CxdInx);
                        zkItem.CXFAID = int.Parse(discountBill.Cxfaid);


                        gItem.ZkItem.Add(zkItem);
                    }
                }
                // Payment splits are matched to the goods line when TckInx equals SubTicktInx and
                // Inx equals SubGoodsInx, and every split row is scanned for every line. For
                // example, a split with TckInx 1 and Inx 2 attaches only to the line whose
                // SubTicktInx is 1 and SubGoodsInx is 2; a split that matches no line is not sent.
                foreach (OrderService.Data.GoodsPamentData goodsPaymentData in ticketinfo.GoodsPamentDataList)
                {
                    if (goodsPaymentData.TckInx == goodsItem.SubTicktInx && goodsPaymentData.Inx == goodsItem.SubGoodsInx)
                    {
                        PlatformOrderData.SkfsItemItem pItem = new PlatformOrderData.SkfsItemItem()
                        {
                            SKJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsPaymentData.Skje),
                            SKFS = goodsPaymentData.Id,
                            YYJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goodsPaymentData.Yyje)
                        };                    
                        gItem.SkfsItem.Add(pItem);
                    }
                }
                param.Cx_OrderModel.Cx_OrderItemList.Add(gItem);
            }

            // Order-level payments go to XsjlmItem with the same rate conversion as PAYLIST: SKJE
            // is RoundMoney(PayAmount * Rate) turned into a double. Neither the unconverted amount
            // nor DJD sub-payments are part of this request.
            foreach (CommonService.PubData.TicketPayItem payInfo in ticketinfo.PayList)
            {
                PlatformOrderData.XsjlmItemItem pItem = new PlatformOrderData.XsjlmItemItem()
                {
                    SKFS = payInfo.PayCode,                   
                    SKJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(CommonService.Utils.Common.CommonUtils.RoundMoney(payInfo.PayAmount * payInfo.Rate)),
                    YYJE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(payInfo.OverflowAmount)
                };
                param.Cx_OrderModel.XsjlmItem.Add(pItem);
            }
            // As in MakeP_SaveORDERINFO, the saler list is re-read and stored on the ticket, and
            // the msgInfo from this lookup is what the caller receives when a request is returned.
            ticketinfo.SalerInfoList = OrderService.Order.OrderDB.GetOrderSalerList(int.Parse(ticketinfo.StoreCode), ticketinfo.OrderNo, out msgInfo, 0, 0);
            foreach (OrderService.Data.ShopEmployeeInfo saler in ticketinfo.SalerInfoList)
            {
                PlatformOrderData.XsjltItemItem gItem = new PlatformOrderData.XsjltItemItem();
                gItem.TCKT_INX = saler.TicktInx;
                gItem.YYY = saler.PersonId;
                gItem.DEPTID = saler.PersonDeptId;                
                param.Cx_OrderModel.XsjltItem.Add(gItem);
            }
            return param;

        }



        /// <summary>
        /// Posts a stored order to the tax order service. From the ticket passed in, only
        /// StoreCode, OrderNo, Ddly and Flag are used to reload the full order; the local variable
        /// is then pointed at the reloaded copy, so the caller's object is not updated. It returns
        /// false when the order or its goods list is missing, when a required PDF upload fails, or
        /// on any exception. Otherwise it returns true even if the platform rejected the order, and
        /// the outcome is then found only in the status written by UpDatePos_DDHL.
        /// </summary>
        public static bool DOPostOrdertoZT(OrderService.Data.TicketInfo ticketInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            string msg = "";
            PlatformOrderData.TaxOrderRefundParam taxOrderRefundParam = null;
            PlatformOrderData.TaxOrderRefundParam taxOrderRefundParamZp = null;
            PlatformOrderData.TaxOrderParam taxOrderParam = null;
            PlatformOrderData.TaxOrderParam taxOrderParamZp = null;
            PlatformOrderData.TradeResultInfotradeNo res = null;
            PlatformOrderData.TradeResultInfotradeNo resZp = null;
            try
            {
                ticketInfo = OrderService.Order.OrderDB.GetOrderInfoAll(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.Ddly.ToString(), out msgInfo, "1", ticketInfo.Flag, false, false, -1);
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                // Jylx 1 takes the refund path; any other value is posted as a sale, with an
                // optional PDF and a gift order.
                if (ticketInfo.Jylx == 1)
                {
                    // A null refund request is only logged. res then stays null, and the else
                    // branch below records status 0 with msg, which is still empty because no
                    // platform call was made.
                    taxOrderRefundParam = OrderService.Order.TaxOrderProc.GetTaxOrderRefund(ticketInfo, out msgInfo, 0);
                    if (taxOrderRefundParam == null)
                    {
                        CommonService.LogHelper.Info("获取免税退货订单失败！" + ticketInfo.OrderNo, "");
                    }
                    else
                    {
                        
                        res = PlatformService.Proc.PlatformProc.TaxOrderRefundCreate(ticketInfo.StoreCode, taxOrderRefundParam, out msg);
                    }
                    // Success requires a non-empty tradeNo, not just a non-null response.
                    if (res != null && !string.IsNullOrEmpty(res.tradeNo))
                    {

                        string  vmsg = "";

                       
                        if (resZp != null && !string.IsNullOrEmpty(resZp.tradeNo))
                        {
                            vmsg = resZp.tradeNo;
                        }
                        OrderService.Order.TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, res.tradeNo, 1, "成功！" + vmsg, out msgInfo);
                    }
                    else
                    {
                        OrderService.Order.TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msg, out msgInfo);
                    }

                }
                else
                {
                    //处理订单文件
                    string pdfid = "";
                    OrderService.Data.Tax_Data.PDFFileDef pdfFileDef = null;
                    // The PDF record is looked up only for DeliveryType 2 on a FreeTax_BJ 1 order
                    // when CheckVersionBig("1.12") holds; otherwise pdfFileDef stays null and no
                    // file is attached.
                    if(ticketInfo.DeliveryType == 2 && ticketInfo.FreeTax_BJ == 1 && CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.12"))
                    {
                        pdfFileDef = OrderService.Order.TaxOrderDB.GetPOS_PDFFILE(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, ticketInfo.VellavanNo, out msgInfo, -1);
                    }
                   
                    // An empty LSH together with a stored request means the file still has to be
                    // uploaded; reqstr holds the JSON body that is deserialized into UploadPDFReq.
                    if (pdfFileDef != null && string.IsNullOrEmpty(pdfFileDef.LSH) && !string.IsNullOrEmpty(pdfFileDef.reqstr))
                    {

                        PlatformOtherData.UploadPDFReq param = CommonService.Utils.Common.JsonHelper.FromJson <PlatformOtherData.UploadPDFReq>(pdfFileDef.reqstr);
                        if (param == null || string.IsNullOrEmpty(param.pdfBase64))
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("订单需要上传的文件数据有问题！");
                            // Bad file data stops the post before any tax order is created.
                            return false;
                        }
                        //调中台接口上传文件
                        PlatformOtherData.UploadPDFRes  res1= PlatformService.Proc.PlatformProc.UploadPDF(param, out msg);
                        if (res1 != null && !string.IsNullOrEmpty(res1.pdfid))
                        {
                            pdfid = res1.pdfid;
                            // On success the pdfid is kept for the order request and recorded on
                            // the file record with status 1.
                            OrderService.Order.TaxOrderDB.UpDatePOS_PDFFILE(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, res1.pdfid, 1, "成功！" , out msgInfo);

                        }
                        else
                        {
                            // On upload failure the file record gets status 0 and the platform
                            // message, and the method returns false without creating the tax
                            // order.
                            OrderService.Order.TaxOrderDB.UpDatePOS_PDFFILE(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msg, out msgInfo);

                            msgInfo = CommonService.PubData.ErrorMsg.E2001("上传的文件到中台出错！" + msg);
                            return false;
                        }
                    }else if(pdfFileDef != null && !string.IsNullOrEmpty(pdfFileDef.LSH))
                    {
                        pdfid = pdfFileDef.LSH;
                    }

                    // The pdfid, when there is one, is sent as passengerInfo.mailSign of the main
                    // order only.
                    taxOrderParam = OrderService.Order.TaxOrderProc.GetTaxOrder(ticketInfo, out msgInfo, 0);
                    if (taxOrderParam != null && !string.IsNullOrEmpty(pdfid))
                    {
                        taxOrderParam.passengerInfo.mailSign = pdfid;
                    }
                    if (taxOrderParam == null)
                    {
                        CommonService.LogHelper.Info("获取免税销售订单失败！" + ticketInfo.OrderNo, "");
                    }
                    else
                    {
                        
                        res = PlatformService.Proc.PlatformProc.TaxOrderCreate(taxOrderParam, out msg);
                    }
                    // The last argument selects the request: 0 builds the main order and 1 the
                    // gift order. A null gift request is only logged.
                    taxOrderParamZp = OrderService.Order.TaxOrderProc.GetTaxOrder(ticketInfo, out msgInfo, 1);
                    if (taxOrderParamZp == null)
                    {
                        CommonService.LogHelper.Info("未获取赠品销售订单！" + ticketInfo.OrderNo, "");
                    }
                    else
                    {
                       
                        resZp = PlatformService.Proc.PlatformProc.TaxOrderCreate(taxOrderParamZp, out msg);
                    }
                    // The status follows the main order alone: a gift trade number, when present,
                    // is appended to the success text, and a failed gift order does not change the
                    // status. For example, main tradeNo A and gift tradeNo B are stored as A with
                    // status 1 and the success text followed by B.
                    if (res != null && !string.IsNullOrEmpty(res.tradeNo))
                    {

                        string vmsg = "";


                        if (resZp != null && !string.IsNullOrEmpty(resZp.tradeNo))
                        {
                            vmsg = resZp.tradeNo;
                        }
                        OrderService.Order.TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, res.tradeNo, 1, "成功！" + vmsg, out msgInfo);
                    }
                    else
                    {
                        OrderService.Order.TaxOrderDB.UpDatePos_DDHL(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, msg, out msgInfo);
                    }
                }
             
                return true;
            }

            catch (Exception ex)
            {
                // Any exception, including a FormatException from int.Parse on a non-numeric store
                // code, is logged with the order number and turned into false; msgInfo then holds
                // whatever the last call set.
                CommonService.LogHelper.Error("订单传中台异常！"+ ticketInfo.OrderNo, ex);

                return false;
            }
          
        }
    }
}
