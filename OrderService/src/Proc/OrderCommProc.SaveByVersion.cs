/*
 * Saves POS sales tickets, deposit slips and related rows into a store's POS database. Most save
 * methods work the same way: pick a provider from the ticket's store id (or its virtual store id
 * for some project codes), begin a transaction, and run a chain of OrderSave writers where each
 * step runs only if the one before returned true. They commit only when the whole chain succeeds;
 * a false result or an exception rolls back and fills msgInfo. The project code from
 * VELLAVANProc.GetProjectCode turns project-specific steps on or off. Smaller helpers record a POS
 * save result, change booking dates, and fill department ids and statuses on goods lists before a
 * sale.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService.PubData;
using OrderService.Data;
using CommonService;
using DataProvider;
using CommonService.Utils.Db;
using System.Collections;
using OrderService.Order;
using CommonService.CrmData;
using static OrderService.Data.OrderCommReqAndRes;
using CrmService.Query;
using OrderService.Order.GARDELIX;
using BaseService.Common;

namespace OrderService.Proc
{
    /// <summary>
    /// ★单据数据处理公共程序
    /// </summary>
    public partial class OrderCommProc
    {   
        /// <summary>
        /// ★保存数据到pos的保存表
        /// </summary>
        /// <param name="ticketInfo">单据表头数据</param>
        /// <returns></returns>
        public static bool SaveOrderJL(R_PosOrderInfo ticketInfo, R_SaveOrder res, MsgInfo msgInfo)
        {
            // message stays empty when msgInfo is null, so RESMSG is then stored as an empty
            // string.
            string message = "";
            Boolean flag = true;
            try
            {
                if (msgInfo != null)
                {
                    message = msgInfo.msg;
                }
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                // The order number and cashier number pair acts as the record key, so a repeated
                // save of the same order updates its row instead of inserting a second one.
                sb.Append("select ORDERNO,SKTNO,JLBH,JYSJ,TBSJ,RESMSG from SAVEORDERJL ");
                sb.Append("where ORDERNO=:ORDERNO AND SKTNO=:SKTNO");
                param = new { ORDERNO = ticketInfo.orderNo, SKTNO = ticketInfo.cashierNo };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sb.Length = 0;
                    // On a repeat only RESMSG and TBSJ are refreshed; JLBH and JYSJ keep the
                    // values written by the first insert.
                    sb.Append(" update SAVEORDERJL set RESMSG=:RESMSG,TBSJ=:TBSJ ");
                    sb.Append(" where ORDERNO=:ORDERNO AND SKTNO=:SKTNO");
                    param = new { ORDERNO = ticketInfo.orderNo, SKTNO = ticketInfo.cashierNo, TBSJ = DateTime.Now, RESMSG = message };
                    int rtn = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), param);
                    // Zero affected rows returns false at once instead of going through flag and
                    // the common return.
                    if (rtn == 0)
                    {
                        LogHelper.Info("SaveOrderJL更新失败！", "");
                        return false;
                    }
                    return true;
                }
                sb.Length = 0;
                sb.Append("INSERT INTO SAVEORDERJL(ORDERNO,SKTNO,JLBH,JYSJ,TBSJ,RESMSG)");
                sb.Append("VALUES (:ORDERNO,:SKTNO,:JLBH,:JYSJ,:TBSJ,:RESMSG)");
                // flowNo is stored as text in JLBH, and TBSJ takes the current local server time.
                param = new { ORDERNO = ticketInfo.orderNo, SKTNO = ticketInfo.cashierNo, JLBH = ticketInfo.flowNo.ToString(), 
                    JYSJ = ticketInfo.saleTime, TBSJ = DateTime.Now, RESMSG = message };
                // Success needs exactly one inserted row; any other count logs and yields false.
                if (DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), param) != 1)
                {
                    flag = false;
                    LogHelper.Info("SaveOrderJL失败！", "");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result; they are not rethrown to
                // the caller.
                LogHelper.Error("SaveOrderJL异常！", ex);
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 订单记账日期变更
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <param name="ticketInfo"></param>
        public static bool ModifyOrderJzrq(R_ModifyOrderJzrqInfo ticketInfo, out MsgInfo msgInfo)
        {
            // msgInfo stays null on every successful path that does not call UpdateJzrq.
            msgInfo = null;
            string message = "";
            bool flag = false;
            // The project code is read with two empty arguments, so it is not tied to a cashier.
            string projectCode = VELLAVANProc.GetProjectCode("", "");
            // Checks run in this order: version, storeCode, orderList. The first one that fails
            // sets an E2001 message and returns false, so a request missing both version and
            // storeCode reports only the version.
            if (string.IsNullOrEmpty(ticketInfo.version))
            {
                msgInfo = ErrorMsg.E2001("版本号[version]无效!");
                return false;
            }
            if (string.IsNullOrEmpty(ticketInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("门店编码[storeCode]无效!");
                return false;
            }
            if (ticketInfo.orderList == null || ticketInfo.orderList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("订单信息[orderList]不能为空");
                return false;
            }
            // Booking dates are actually changed only for version "801" under the GALLEVIA project.
            // Every other valid request returns true without touching data.
            if (ticketInfo.version.Equals("801") && !string.IsNullOrEmpty(projectCode) && 
                projectCode.Equals(ProjectCode.GALLEVIA.ToString()))
            {
                // Here both the result and msgInfo come from UpdateJzrq.
                flag = OrderSave.UpdateJzrq(ticketInfo, out msgInfo);
            }
            else
                flag = true;

            return flag;
        }
        /// <summary>
        /// ★将pos_ticket数据保存到数据库中_v705
        /// </summary>
        /// <param name="ticketInfo">单据对象</param>
        /// <returns></returns>
        public static bool SavePosOrder_705(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo, int xfjlid=0)
        {
            msgInfo = null;
            // All steps below get this same provider, so their writes share one transaction and
            // commit or roll back together.
            IDataProvider sqlpro = DbHelper.PosProvider(ticketInfo.storeId);
            try
            {
                bool flag = false;
                // The project code is read for this cashier with "105" before the transaction
                // starts.
                string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
                DbHelper.BeginTransaction(sqlpro);
                // SaveXSJL is the only step in this chain that can set msgInfo; later steps only
                // return true or false.
                flag = OrderSave.SaveXSJL(sqlpro, ticketInfo, out msgInfo, xfjlid);
                if (flag)
                {
                    flag = OrderSave.SaveXSJLC_705(sqlpro, ticketInfo);
                    if (flag)
                    {
                        flag = OrderSave.SaveXSJLM(sqlpro, ticketInfo);

                        // Only BHZX updates deposit slips here. It needs the payment rows saved, a
                        // non-empty djdList and totalMoney above zero, so a ticket whose total is
                        // negative skips the update.
                        if(!string.IsNullOrEmpty(projectCode) && 
                            projectCode.Equals(ProjectCode.BHZX.ToString()))
                        {
                            if (flag && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0 && ticketInfo.totalMoney > 0)
                            {
                                flag = false;
                                flag = OrderSave.UpdateSKTDJD_705(sqlpro, ticketInfo);
                            }
                        }
                        if (flag)
                        {
                            LogHelper.Info("", "ProcXSJL", "SavePosOrder_705", "");
                            string errInfo;
                            // The stored procedure is keyed by cashier number and flow number. On
                            // failure it rolls back and returns at once, and errInfo is not copied
                            // into msgInfo, so msgInfo keeps whatever SaveXSJL left.
                            flag = OrderSave.ProcXSJL_705(sqlpro, ticketInfo.cashierNo, ticketInfo.flowNo, out errInfo);
                            if (!flag) //存储过程返回错误
                            {
                                DbHelper.RollBackTransaction(sqlpro);
                                LogHelper.Info("", "ProcXSJL失败:", "SavePosOrder_705", "");
                                return false;
                            }
                        }
                    }
                }
                // This is the shared exit for any earlier false step. The generic message is used
                // only when no step supplied one.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("数据保存失败");
                    }
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_705", "");
                    return false;
                }
                // The commit is reached only when every step in the chain returned true.
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // The exception path always overwrites msgInfo with the generic message, even if a
                // step had already set a more specific one.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SavePosOrder_705", ex, "");
                msgInfo = ErrorMsg.E2001("数据保存失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a ticket for the 801 flow in one transaction: header, detail lines, payment rows,
        /// project-specific records, payment split per goods, the stored procedure and the
        /// online-order row.
        /// </summary>
        public static bool SavePosOrder_801(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo, int xfjlid=0)
        {
            msgInfo = null;
            IDataProvider sqlpro = null;
            // The project code is read before the provider is chosen, because YZNZ routes the save
            // to storeId_virtual instead of storeId.
            string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.YZNZ.ToString()))
            {
                sqlpro = DbHelper.PosProvider(ticketInfo.storeId_virtual);
            }
            else
                sqlpro = DbHelper.PosProvider(ticketInfo.storeId);

            try
            {
                
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // msgInfo set by SaveXSJL survives to the common failure exit, unless a later step
                // replaces it.
                flag = OrderSave.SaveXSJL(sqlpro, ticketInfo, out msgInfo, xfjlid);
                if (flag)
                {
                    flag = false;
                    // This flow uses SaveXSJLC for detail lines, where the 705 flow uses
                    // SaveXSJLC_705.
                    flag = OrderSave.SaveXSJLC(sqlpro, ticketInfo);
                    if (flag)
                    {
                        flag = false;
                        // GARDELIX writes payment rows through its own SaveXSJLM and then stores card
                        // records. All other projects use the common SaveXSJLM.
                        if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.GARDELIX.ToString()))
                        {
                            flag = OrderProc_GARDELIX.SaveXSJLM(sqlpro, ticketInfo);
                            if (flag)
                            {
                                flag = OrderProc_GARDELIX.SaveXSJL_CZKJL(sqlpro, ticketInfo);
                            }
                        }
                        else
                            flag = OrderSave.SaveXSJLM(sqlpro, ticketInfo);

                        // Only GARDELIX writes invoice records, and only after its payment and card
                        // rows succeed.
                        if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.GARDELIX.ToString()))
                        {
                            if (flag)
                            {
                                flag = OrderProc_GARDELIX.SaveXSJL_FPJL(sqlpro, ticketInfo);
                            }
                        }
                        if (flag)
                        {
                            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.GALLEVIA.ToString()))
                            {
                                // GALLEVIA saves discount-payment records only for orderFunction 0
                                // tickets that carry a non-empty yhkList.
                                if (ticketInfo.yhkList != null && ticketInfo.yhkList.Count > 0 && ticketInfo.orderFunction == 0)
                                {
                                    flag = false;
                                    flag = OrderSave.SaveYHXSJL(sqlpro, ticketInfo);
                                }
                                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.GALLEVIA.ToString()))
                                {
                                    // GALLEVIA also updates the deposit slips before the procedure,
                                    // under the same rule as elsewhere: slips present and
                                    // totalMoney positive.
                                    if (flag && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0 && ticketInfo.totalMoney > 0)
                                    {
                                        flag = false;
                                        flag = OrderSave.UPDATESKTDJD(sqlpro, ticketInfo);
                                    }
                                }
                            }
                            // The per-goods payment split runs only when the project code is empty
                            // or is neither GALLEVIA nor GARDELIX. For those two, flag passes
                            // through unchanged.
                            if (flag)
                            {
                                //将支付款式比例分摊回每一个商品
                                if (string.IsNullOrEmpty(projectCode) || 
                                    (!string.IsNullOrEmpty(projectCode) && !projectCode.Equals(ProjectCode.GALLEVIA.ToString()) 
                                    && !projectCode.Equals(ProjectCode.GARDELIX.ToString())))
                                {
                                    flag = false;
                                    // The payment-per-goods list is built from ticketInfo alone
                                    // and then written by SaveXSJLC_SKFS. A false result from the
                                    // write skips the procedure.
                                    List<GoodsPamentData> paymentGoodsList = OrderSave.ProportionPaymentToGoods_801(ticketInfo);
                                    flag = OrderSave.SaveXSJLC_SKFS(sqlpro, ticketInfo, paymentGoodsList);
                                }
                                if (flag)
                                {
                                    LogHelper.Info("", "ProcXSJL", "SavePosOrder_801", "");
                                    flag = false;
                                    string errInfo;
                                    // The procedure is keyed by cashier number and flow number,
                                    // and errInfo carries its error text for the message below.
                                    flag = OrderSave.ProcXSJL_801(sqlpro, ticketInfo.cashierNo, ticketInfo.flowNo, out errInfo);
                                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.GALLEVIA.ToString()))
                                    {
                                        // For GALLEVIA, orderFunction 5 tickets without a deposit
                                        // list update the deposit slips after the procedure has
                                        // run. The flag then takes the result of this update.
                                        if (flag && ticketInfo.orderFunction == 5 && ticketInfo.djdList == null)
                                        {
                                            flag = false;
                                            flag = OrderSave.UPDATESKTDJD(sqlpro, ticketInfo);
                                        }
                                    }
                                    // The message appends the procedure's errInfo even when the
                                    // failure came from the later GALLEVIA UPDATESKTDJD call.
                                    if (!flag) //存储过程返回错误
                                    {
                                        DbHelper.RollBackTransaction(sqlpro);
                                        msgInfo = ErrorMsg.E2001("数据保存失败:" + errInfo);
                                        LogHelper.Info("", "ProcXSJL失败:" + errInfo, "SavePosOrder_801", "");
                                        return false;
                                    }

                                }
                                if (flag)
                                {
                                    // The online-order row is written only when orderNo is
                                    // non-empty. Without one, flag stays true and the step is
                                    // skipped.
                                    if (!string.IsNullOrEmpty(ticketInfo.orderNo))
                                    {
                                        flag = false;
                                        flag = OrderSave.SaveOrderOnline(sqlpro, ticketInfo);
                                    }
                                    // This rolls back and returns here with a generic message, so
                                    // the common exit below is not reached.
                                    if (!flag)
                                    {
                                        DbHelper.RollBackTransaction(sqlpro);
                                        msgInfo = ErrorMsg.E2001("数据保存失败");
                                        LogHelper.Info("", "SaveOrderOnlineL失败:", "SavePosOrder_801", "");
                                        return false;
                                    }
                                }

                            }
                        }
                    }
                }
                // Reached when a step before the procedure returned false; msgInfo keeps any
                // message already set.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("数据保存失败");
                    }
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_801", "");
                    return false;
                }
                // The commit covers all rows written above, including the online-order row.
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // Any exception in the chain undoes all writes on this provider and replaces
                // msgInfo with the generic message.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SavePosOrder_801", ex, "");
                msgInfo = ErrorMsg.E2001("数据保存失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves mobile-opened ticket lines in one step, through OrderSave.SaveXSJLC_MOBILE, inside
        /// its own transaction.
        /// </summary>
        public static bool SaveXSJLC_MOBILE(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            IDataProvider sqlpro = DbHelper.PosProvider(ticketInfo.storeId);
            try
            {
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // msgInfo comes from the save step. The specific message below is used only when
                // that step left it null.
                flag = OrderSave.SaveXSJLC_MOBILE(sqlpro, ticketInfo, out msgInfo);
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("开单数据保存失败");
                    }
                    LogHelper.Info("", "保存开单销售失败", "SaveXSJLC_MOBILE", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // An exception rolls back and always replaces msgInfo with the fixed message.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存开单销售失败:" + ex.ToString(), "SaveXSJLC_MOBILE", ex, "");
                msgInfo = ErrorMsg.E2001("开单数据保存失败");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 保存支付款式,键盘组合,商品，或者定金单
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool SaveSKTDJD_IPOS(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
            IDataProvider sqlpro = DbHelper.PosProvider(ticketInfo.storeId);
            try
            {
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // The deposit-slip header is saved first. Each later SKTDJD step can overwrite
                // msgInfo with its own result.
                flag = OrderSave.SaveSKTDJD_IPOS(sqlpro, ticketInfo, out msgInfo);
                //开单、退定金单保存商品和支付款式
                if (flag && ((ticketInfo.orderFunction == (int)OrderFunction.开单 && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0 &&
                    ticketInfo.djdList[0].djdstatus == 0) || ticketInfo.orderFunction == (int)OrderFunction.退定金单))
                {
                    flag = OrderSave.SaveSKTDJD_SP(sqlpro, ticketInfo, out msgInfo);
                    if (flag)
                    {
                        // Payment rows are written only after the goods rows succeed.
                        flag = OrderSave.SaveSKTDJD_SK(sqlpro, ticketInfo, out msgInfo);
                    }
                }
                if (flag)
                {
                    // Discount records are saved whenever yhkList is non-empty, whatever the
                    // project code.
                    if (ticketInfo.yhkList != null && ticketInfo.yhkList.Count > 0)
                    {
                        flag = false;
                        flag = OrderSave.SaveYHXSJL(sqlpro, ticketInfo);
                    }
                }
                // When the header, goods or payment step fails, msgInfo may already hold that
                // step's message; the fixed text fills it only when it is still null.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("定金单数据保存失败");
                    }
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_801", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SaveSKTDJD", ex, "");
                msgInfo = ErrorMsg.E2001("定金单数据保存失败");
                return false;
            }
            return true;
        }

        public static bool SaveSKTDJD_705(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
            bool flag = false;
            IDataProvider sqlpro = DbHelper.PosProvider(ticketInfo.storeId);
            try
            {
                //获取单据编号
                if (!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.BHZX.ToString())
                {
                    // long.Parse throws on text it cannot read. That exception lands in the catch
                    // block, which returns false.
                    ticketInfo.flowNo = long.Parse(OrderProc_GALLEVIA.UpdateBHZT("SKTDJD", "BFBHDD"));
                }
                else
                {
                    ticketInfo.flowNo = long.Parse(DbUtils.UpdateBHZT("SKTDJD"));
                }

                DbHelper.BeginTransaction(sqlpro);
                // The header is saved with the flow number just allocated.
                flag = OrderSave.SaveSKTDJD_705(sqlpro, ticketInfo, out msgInfo);
                
                //开单保存商品和支付款式
                if (flag && string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                {
                    flag = OrderSave.SaveSKTDJD_SP_705(sqlpro, ticketInfo, out msgInfo);
                    if (flag)
                    {
                        // Payment rows need the goods rows to succeed first; either step can set
                        // msgInfo.
                        flag = OrderSave.SaveSKTDJD_SK_705(sqlpro, ticketInfo, out msgInfo);
                    }
                }

                // A failure from any of the three steps rolls back the header too.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("定金单数据保存失败");
                    }
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_801", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SaveSKTDJD", ex, "");
                msgInfo = ErrorMsg.E2001("定金单数据保存失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a ticket for the 105 flow into the POS_ORDER tables, with member, item, payment,
        /// discount, coupon and deposit records. It then runs ProcPOS_ORDER and writes the
        /// online-order row.
        /// </summary>
        public static bool SavePosOrder_105(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo, int xfjlid=0)
        {
            msgInfo = null;
            string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");

            if(string.IsNullOrEmpty(ticketInfo.orderNo))
            {
                // A missing order number is built from the cashier number padded to 6 digits and
                // the flow number padded to 8. For example, cashier 12 and flow 345 give "000012"
                // + "00000345" = "00001200000345".
                ticketInfo.orderNo = ticketInfo.cashierNo.ToString().PadLeft(6, '0') + ticketInfo.flowNo.ToString().PadLeft(8, '0');
            }

            // A negative total with no original order number (a return) gets one built the same
            // way from cashierNoOld and flowNoOld, except when ddly is 8.
            if (ticketInfo.totalMoney < 0 && string.IsNullOrEmpty(ticketInfo.oldOrderNo) && ticketInfo.ddly != 8)
            {
                ticketInfo.oldOrderNo = ticketInfo.cashierNoOld.ToString().PadLeft(6, '0') + ticketInfo.flowNoOld.ToString().PadLeft(8, '0');
            }

            IDataProvider sqlpro = null;
            // Project TJJYB saves against storeId_virtual; every other project uses storeId.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("TJJYB"))
            {
                sqlpro = DbHelper.PosProvider(ticketInfo.storeId_virtual);
            }
            else
                sqlpro = DbHelper.PosProvider(ticketInfo.storeId);
            try
            {
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // When ddly is 8 and orderFunction is 1, the header is written by
                // SavePOS_ORDER_DJD. Every other ticket uses SavePOS_ORDER.
                if (ticketInfo.ddly == 8 && ticketInfo.orderFunction == 1)
                {
                    flag = OrderSave.SavePOS_ORDER_DJD(sqlpro, ticketInfo, xfjlid);
                }
                else
                {
                    flag = OrderSave.SavePOS_ORDER(sqlpro, ticketInfo, xfjlid);
                }


                #region 会员交易记录
                // A member record is written only when the header succeeded and vipid is positive.
                if (flag && ticketInfo.vipid > 0)
                {
                    int vipTypeId = 0;
                    VipCard vipCardTemp = new VipCard();
                    vipCardTemp.cardId = ticketInfo.vipid;
                    vipCardTemp.cardCode = ticketInfo.vipNo;

                    if (!string.IsNullOrEmpty(ticketInfo.vipType))
                    {
                        // If vipType cannot be parsed, vipTypeId stays 0 and the card type id
                        // becomes 0.
                        int.TryParse(ticketInfo.vipType, out vipTypeId);
                        vipCardTemp.cardTypeId = vipTypeId;
                    }
                    // When ddly is not 8, the card is reloaded from the CRM query with condType 99
                    // and the vip id. If the query fails, the method rolls back and returns with
                    // the query's msgInfo. When ddly is 8, the card keeps only the fields copied
                    // from the ticket.
                    if (ticketInfo.ddly != 8)
                    {
                        QueryMemberInfoReq memReq = new QueryMemberInfoReq() { condType = 99, condValue = ticketInfo.vipid.ToString(), 
                            sktno = ticketInfo.cashierNo, storeCode = ticketInfo.storeCode };
                        if (!CrmQuery.GetVipCard(memReq, ref vipCardTemp, ref msgInfo))
                        {
                            DbHelper.RollBackTransaction(sqlpro);
                            return false;
                        }
                    }
                    if (vipCardTemp != null)
                    {
                        MsgInfo msgInfo1;
                        // SaveMember's result and msgInfo1 are ignored, so they do not affect
                        // flag. storeId must parse as an int; otherwise the exception goes to the
                        // catch block.
                        OrderDB.SaveMember(sqlpro, int.Parse(ticketInfo.storeId), ticketInfo.orderNo, vipCardTemp, out msgInfo1);
                    }
                }
                #endregion

                if (flag)
                {
                    // Items and then payments are saved; each runs only if the step before
                    // succeeded.
                    flag = OrderSave.SaveORDER_ITEM(sqlpro, ticketInfo);
                    if (flag)
                    {
                        flag = OrderSave.SaveORDER_PAY(sqlpro, ticketInfo);
                        if (flag)
                        {
                            // Any non-null yhkList triggers the discount-detail save, even an
                            // empty one.
                            if (ticketInfo.yhkList != null)//保存优惠款式交易记录
                            {
                                flag = OrderSave.SaveOrder_Payment_Detail(sqlpro, ticketInfo);
                            }
                            // Coupon records are saved only for ZHST and only when couponList has
                            // entries.
                            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.ZHST.ToString()))
                            {
                                if (flag && ticketInfo.couponList != null && ticketInfo.couponList.Count > 0)//保存优惠券交易记录
                                {
                                    flag = OrderProc_LANVEZO.SaveORDER_PAY_Coupon(sqlpro, ticketInfo);
                                }
                            }
                            // When ddly is 8 and djdList has entries, the deposit-slip records are
                            // saved. A failure carries err into msgInfo.
                            if (ticketInfo.ddly == 8)
                            {
                                if (flag && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0)
                                {
                                    flag = false;
                                    string err;
                                    flag = OrderSave.SaveORDER_DJD_CLJL(sqlpro, ticketInfo, out err);
                                    if (!flag)
                                    {
                                        msgInfo = ErrorMsg.E2001("保存销售失败!" + err);
                                        LogHelper.Info("", "保存销售失败UpdatePos_orderStatus_105:" + ticketInfo.orderNo, err, "");
                                    }
                                }
                            }
                            if (flag)
                            {
                                LogHelper.Info("", "ProcPOS_ORDER", "SavePosOrder_105", "");
                                string errInfo;
                                // The procedure is keyed by orderNo, which may be the number built
                                // at the top of this method.
                                flag = OrderDB.ProcPOS_ORDER(sqlpro, ticketInfo.orderNo, out errInfo);
                                if (!flag)
                                {
                                    msgInfo = ErrorMsg.E2001("保存销售失败!" + errInfo);
                                    LogHelper.Info("", "保存销售失败ProcPOS_ORDER" + ticketInfo.orderNo, errInfo, "");
                                }
                                if (flag)
                                {
                                    if (!string.IsNullOrEmpty(ticketInfo.orderNo))
                                    {
                                        flag = OrderSave.SaveOrderOnline(sqlpro, ticketInfo);
                                    }
                                    if (!flag)
                                    {
                                        DbHelper.RollBackTransaction(sqlpro);
                                        msgInfo = ErrorMsg.E2001("数据保存失败");
                                        LogHelper.Info("", "SaveOrderOnlineL失败:", "SavePosOrder_801", "");
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                // This exit does not supply a generic message, so msgInfo stays null if the
                // failing step did not set one.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_105", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // An exception rolls back and replaces msgInfo with the generic message.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SavePosOrder_105", ex, "");
                msgInfo = ErrorMsg.E2001("数据保存失败");
                return false;
            }
            return true;
        }

        public static bool UpdatePosOrder_105(R_PosOrderInfo ticketInfo,double jyjf, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // The provider is taken without a store id, unlike the save methods above.
            IDataProvider sqlpro = DbHelper.PosProvider();
            try
            {
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // The order is found by orderNo and updated with jyjf. Any msgInfo from this call
                // is replaced by the generic text on failure.
                flag = OrderSave.UpdataOrder(sqlpro, ticketInfo.orderNo,jyjf, out msgInfo);
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    msgInfo = ErrorMsg.E2001("数据更新失败");
                    LogHelper.Info("", "更新销售失败", "UpdatePosOrder_105", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // An exception rolls back and returns false with the same generic text.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("更新销售失败:" + ex.ToString(), "UpdatePosOrder_105", ex, "");
                msgInfo = ErrorMsg.E2001("数据更新失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// ★将pos_ticket数据保存到数据库中_v805
        /// </summary>
        /// <param name="ticketInfo">单据对象</param>
        /// <returns></returns>
        public static bool SavePosOrder_805(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            IDataProvider sqlpro = DbHelper.PosProvider(ticketInfo.storeId);

            try
            {
                bool flag = false;
                DbHelper.BeginTransaction(sqlpro);
                // xfjlid is fixed to 0 here. This flow has no project-specific branches.
                flag = OrderSave.SaveXSJL(sqlpro, ticketInfo, out msgInfo,0);
                if (flag)
                {
                    // Detail lines use the 805 writer and payment rows use the common SaveXSJLM.
                    flag = OrderSave.SaveXSJLC_805(sqlpro, ticketInfo);
                    if (flag)
                    {
                        flag = OrderSave.SaveXSJLM(sqlpro, ticketInfo);
                        if (flag)
                        {
                            LogHelper.Info("", "ProcXSJL", "SavePosOrder_805", "");
                            string errInfo;
                            // The stored procedure is keyed by cashier number and flow number. Its
                            // errInfo is not passed on to msgInfo.
                            flag = OrderSave.ProcXSJL_805(sqlpro, ticketInfo.cashierNo, ticketInfo.flowNo, out errInfo);
                            if (flag)
                            {
                                // As in the other flows, the online-order row is written only when
                                // orderNo is non-empty.
                                if (!string.IsNullOrEmpty(ticketInfo.orderNo))
                                {
                                    flag = OrderSave.SaveOrderOnline(sqlpro, ticketInfo);
                                }
                                if (!flag)
                                {
                                    DbHelper.RollBackTransaction(sqlpro);
                                    msgInfo = ErrorMsg.E2001("数据保存失败");
                                    LogHelper.Info("", "SaveOrderOnlineL失败:", "SavePosOrder_801", "");
                                    return false;
                                }
                            }
                        }
                    }
                }
                // Reached when a step before the online-order write failed; the generic message is
                // used only if msgInfo is still null.
                if (!flag)//调用save方法返回false
                {
                    DbHelper.RollBackTransaction(sqlpro);
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("数据保存失败");
                    }
                    LogHelper.Info("", "保存销售失败", "SavePosOrder_805", "");
                    return false;
                }
                DbHelper.CommitTransaction(sqlpro);
            }
            catch (Exception ex)
            {
                // An exception rolls back and replaces msgInfo with the generic message.
                DbHelper.RollBackTransaction(sqlpro);
                LogHelper.Error("保存销售失败:" + ex.ToString(), "SavePosOrder_805", ex, "");
                msgInfo = ErrorMsg.E2001("数据保存失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 集合转换成字符串
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string ParseToString(Dictionary<string, string> parameters)
        {
            // Keys are ignored. Non-empty values are joined with commas in the dictionary's
            // enumeration order.
            IEnumerator<KeyValuePair<string, string>> dem = parameters.GetEnumerator();
            StringBuilder query = new StringBuilder("");
            while (dem.MoveNext())
            {
                string value = dem.Current.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    query.Append(value).Append(",");
                }
            }
            // The trailing comma is cut off, so {"a":"10","b":"","c":"20"} gives "10,20,", which
            // becomes "10,20". At least one non-empty value is needed, because the cut length is
            // one less than the built text.
            return query.ToString().Substring(0, query.Length - 1);
        }

        /// <summary>
        /// 取商品所在部门集合
        /// </summary>
        /// <param name="goodsList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetGoodsDeptIdList(string fdbh, List<R_PosGoodsItemInfo> goodsList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                bool flag = false;
                Dictionary<string, int> sessionMap = new Dictionary<string, int>();
                Dictionary<string, string> sessionCountMap = new Dictionary<string, string>();

                // Only items with no positive deptId but with a deptCode need a lookup. Their
                // codes are gathered once each, so three items sharing code "D1" produce a single
                // "D1".
                for (int m = 0; m < goodsList.Count; m++)
                {
                    if (goodsList[m].deptId <= 0 && !string.IsNullOrEmpty(goodsList[m].deptCode))
                    {
                        if (!sessionCountMap.ContainsKey(goodsList[m].deptCode))
                        {
                            sessionCountMap.Add(goodsList[m].deptCode, goodsList[m].deptCode);
                        }
                    }
                }
                // When no item needs a lookup, every item keeps its department and nothing is queried.
                if (sessionCountMap.Count == 0)
                {
                    return true;
                }
                string parame = ParseToString(sessionCountMap);
                // GetDeptIdList maps each found department code to its id for the store given by
                // fdbh.
                OrderSave.GetDeptIdList(fdbh, parame, out sessionMap);

                if (sessionMap.Count > 0)
                {
                    // Every item whose deptCode matches a returned code takes that id, including
                    // items that already had a positive deptId. Items whose code was not returned
                    // keep their old value, and the method still returns true.
                    foreach (KeyValuePair<string, int> pair in sessionMap)
                    {
                        for (int m = 0; m < goodsList.Count; m++)
                        {
                            if (pair.Key.Equals(goodsList[m].deptCode))
                            {
                                goodsList[m].deptId = pair.Value;
                            }
                        }
                    }
                }
                else
                {
                    // Only an empty result counts as failure. The message lists all requested
                    // codes.
                    msgInfo = ErrorMsg.E2001("未找到商品部门:[" + parame + "]");
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception gives a fixed message and false; the goods list may already be
                // partly updated.
                msgInfo = ErrorMsg.E2001("查商品所在部门失败");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 查商品状态
        /// 状态：-1已删除,0正常,1初加工,2已加工,3保活参数待设定
        /// </summary>
        /// <param name="goodsList"></param>
        /// <returns></returns>
        public static bool CheckGoodsStatusList(string fdbh,List<R_PosGoodsItemInfo> goodsList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                bool flag = false;
                Dictionary<int, int> sessionMap = new Dictionary<int, int>();
                Dictionary<string, string> sessionCountMap = new Dictionary<string, string>();

                // Every item's id is collected once as text, with duplicates removed, for a single
                // status query.
                for (int m = 0; m < goodsList.Count; m++)
                {
                    if (!string.IsNullOrEmpty(goodsList[m].id.ToString()))
                    {
                        if (!sessionCountMap.ContainsKey(goodsList[m].id.ToString()))
                        {
                            sessionCountMap.Add(goodsList[m].id.ToString(), goodsList[m].id.ToString());
                        }
                    }
                }
                string parame = ParseToString(sessionCountMap);
                // GetGoodsStatusList returns a map from goods id to status for the store given by
                // fdbh.
                OrderSave.GetGoodsStatusList(fdbh, parame, out sessionMap);

                foreach (KeyValuePair<int, int> pair in sessionMap)
                {
                    for (int m = 0; m < goodsList.Count; m++)
                    {
                        // Matching items take the returned status. Items missing from the result
                        // keep the status they had before the call.
                        if (pair.Key.Equals(goodsList[m].id))
                        {
                            goodsList[m].status = pair.Value;
                        }
                    }
                }

                // Only status 0 and status 3 may be sold. The first item with any other status is
                // reported and stops the check; for example, an item with status 2 fails even if
                // later items are fine.
                foreach (R_PosGoodsItemInfo p in goodsList)
                {
                    if (p.status != 0 && p.status != 3)
                    {
                        msgInfo = ErrorMsg.E2001("商品[" + p.id + "]状态为：[" + p.status + "]，不能销售");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns a fixed message; statuses already copied onto items stay in
                // place.
                msgInfo = ErrorMsg.E2001("查商品状态失败");
                return false;
            }
            return true;
        }
    }
}
