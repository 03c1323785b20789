/*
 * Checks an order pushed in for a point-of-sale register, gives it a ticket number, rejects
 * duplicates, fills in derived fields, then writes it inside one database transaction.
 * SavePosOrder runs the checks in a fixed order and calls SavePosOrderToDatabase last. Before the
 * write it changes the incoming object's TicketId, BillDate and Transactiontype. Each failure
 * returns false with msgInfo set.
 */
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Db;
using System;
using System.Data.SqlClient;
using DataProvider;
using ExternalApiLib;
using OrderService.Order;
using static OrderService.Data.OrderCommReqAndRes;
using CommonService;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {

        /// <summary>
        /// 保存ISV 传过来的订单信息
        /// </summary>
        /// <param name="posOrderInfo"></param>
        /// <returns></returns>
        public static bool SavePosOrder(ReqPosOrderInfo posOrderInfo, out R_SaveOrder res, out MsgInfo msgInfo)
        {
            res = new R_SaveOrder();
            msgInfo = null;
            string errorMsg = "";

            // A null or empty payment list is rejected before any database lookup.
            if (posOrderInfo.PayList == null || !(posOrderInfo.PayList.Count > 0))
            {
                msgInfo = ErrorMsg.E2001("付款信息[PaymentList]不能为空");
                return false;
            }
            // Only exactly zero is rejected; a negative amount passes and is later typed as RS1.
            if (posOrderInfo.SaleMoney == 0)
            {
                msgInfo = ErrorMsg.E2001("金额不能为0！");
                return false;
            }
            int maxJLBH = 0;
            //获取最大记录编号
            if (!OrderSave.GetMaxJLBH(posOrderInfo.CashierNo, out maxJLBH, "-1"))
            {
                msgInfo = ErrorMsg.E2001("获取最大记录编号失败");
                LogHelper.Info("", "获取最大记录编号失败，款台:" + posOrderInfo.CashierNo + " 订单号：" + posOrderInfo.OrderNo, "SavePosOrder", "");
                return false;
            }
            // The fetched maximum is used as the ticket id as it stands, so the next check rejects
            // the order if this register already has a sale record under that number.
            posOrderInfo.TicketId = maxJLBH;
            if (OrderSave.CheckOrderXSJL(posOrderInfo.CashierNo, posOrderInfo.TicketId, "-1"))
            {
                LogHelper.Info("", "订单保存过了，款台:" + posOrderInfo.CashierNo + " 小票号：" + posOrderInfo.TicketId, "SavePosOrder", "");
                msgInfo = ErrorMsg.E2001("该小票号已经存在，不能再次保存");
                return false;
            }
            // A second duplicate check by the online order number, so the same order sent again
            // under a new ticket id is still refused.
            if (OrderSave.CheckXSJLOrderNo(posOrderInfo.CashierNo, posOrderInfo.OrderNo, "-1"))
            {
                LogHelper.Info("", "订单保存过了，款台:" + posOrderInfo.CashierNo + " 小票号：" + posOrderInfo.TicketId + " 订单号：" + posOrderInfo.OrderNo, "SavePosOrder", "");
                msgInfo = ErrorMsg.E2001(posOrderInfo.OrderNo + ":该小票号已经存在，不能再次保存");
                return false;
            }
            LogHelper.Info("", "SavePosOrder", "小票号:" + posOrderInfo.TicketId + " 线上订单号：" + posOrderInfo.OrderNo, "");
            //赋值给日结的时间
            posOrderInfo.BillDate = OrderSave.getJZRQByRCL();

            if (!OrderSave.FinishOrderInfo(posOrderInfo, out errorMsg))
            {
                msgInfo = ErrorMsg.E2001(errorMsg);
                return false;
            }
            // The sign of SaleMoney picks the type: 25.5 gives S1 and -25.5 gives RS1; zero was
            // already rejected above.
            if (posOrderInfo.SaleMoney > 0)
                posOrderInfo.Transactiontype = "S1";
            else
                posOrderInfo.Transactiontype = "RS1";
            bool isSuccess = false;

            isSuccess = SavePosOrderToDatabase(posOrderInfo, out msgInfo);
          
            // Any message set by the save is replaced with a generic one.
            if (!isSuccess)
            {
                msgInfo = ErrorMsg.E2001("保存销售记录失败！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存订单信息isv推送的
        /// </summary>
        /// <param name="posOrderInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePosOrderToDatabase(ReqPosOrderInfo posOrderInfo,out MsgInfo msgInfo)
        {
            msgInfo = null;
            IDataProvider dp = DbHelper.PosProvider();
           
            try
            {
                //开启事务
                bool success = false;
                // The transaction on dp wraps SaveOrderInfo so that a failed save leaves no
                // partial rows.
                DbHelper.BeginTransaction(dp);
                // 保存订单
               
                success = OrderSave.SaveOrderInfo(dp, posOrderInfo);
                // On a false result the transaction is rolled back and msgInfo stays null, so
                // SavePosOrder supplies the message.
                if (!success)
                {
                    DbHelper.RollBackTransaction(dp);
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_801", "");
                    return false;
                }
                    DbHelper.CommitTransaction(dp);
            }
            catch (Exception ex)
            {
                // Exceptions from begin, save or commit all end here: the transaction is rolled
                // back and a message is set.
                DbHelper.RollBackTransaction(dp);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SaveOrderInfo", ex, "");
                msgInfo = ErrorMsg.E2001("数据保存失败");
                return false;
            }
            return true;
        }
    }
}
