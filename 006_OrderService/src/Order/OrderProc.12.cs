using System;
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Db;
using CrmService.Data;
using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        /// <summary>
        /// 订单撤销：已完成的订单不允许撤销，已付过款的订单须先退款
        /// </summary>
        public static bool OrderCancel(BaseOrderInfo paramInfo, out MsgInfo msgInfo)
        {
            TicketInfo ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (ticketInfo == null)
            {
                return false;
            }
            if (ticketInfo.Status == (int)OrderStatus.FINISH)
            {
                msgInfo = ErrorMsg.E2001("此订单已完成，不允许撤销！");
                return false;
            }
            //撤销过
            if (ticketInfo.Status == (int)OrderStatus.CANCEL)
            {
                return true;
            }
            List<TicketPayItem> payedList = OrderDB.GetOrderPayList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, ticketInfo.VellavanNo, out msgInfo);
            if (payedList != null && payedList.Count > 0)
            {
                msgInfo = ErrorMsg.E2001("此订单已付过款，不允许撤销！");
                return false;
            }
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                if (!OrderDB.ChangeOrderStatus(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, OrderStatus.CANCEL, out msgInfo))
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("订单撤销", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存CRM结账返回信息：返券、待返券，以及预结算返回的退券
        /// </summary>
        public static bool SaveCRM_CHECKOUT(VELLAVAN vellavan, JsCrmReturnParamFromCheckOut checkOut, TicketInfo ticketInfo, out MsgInfo msgInfo,
            JsCrmReturnParamfromJmPrepareCheckOut prepareCheckOut)
        {
            msgInfo = null;
            int storeId = int.Parse(ticketInfo.StoreCode);
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                bool result = true;
                if (checkOut.OfferCouponListCheckout != null && checkOut.OfferCouponListCheckout.Count > 0)
                {
                    result = OrderDB.SaveORDER_OfferCoupon(vellavan, provider, storeId, ticketInfo.OrderNo, checkOut.OfferCouponListCheckout, out msgInfo);
                }
                if (result && checkOut.CrmSaleMoneyLeftWhenPromCalc != null && checkOut.CrmSaleMoneyLeftWhenPromCalc.Count > 0)
                {
                    result = OrderDB.SaveORDER_WaitOfferCoupon(provider, storeId, ticketInfo.OrderNo, checkOut.CrmSaleMoneyLeftWhenPromCalc, out msgInfo);
                }
                if (result && prepareCheckOut != null && prepareCheckOut.OfferBackCouponList != null && prepareCheckOut.OfferBackCouponList.Count > 0)
                {
                    result = OrderDB.SaveORDER_OfferBackCoupon(provider, storeId, ticketInfo.OrderNo, prepareCheckOut.OfferBackCouponList, out msgInfo);
                }
                if (!result)
                {
                    DbHelper.RollBackTransaction(provider);
                    return false;
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("保存CRM结账信息", "", ex);
                return false;
            }
            return true;
        }
    }
}
