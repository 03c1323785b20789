/*
 * Reads and writes order records in the POS tables and reports each outcome as a bool plus an out
 * MsgInfo. It deletes an order's member row, reads an order's member, and marks an order as
 * received. It also pages order numbers from two order tables. Saving a cancelled money-to-points
 * or money-to-voucher order opens its own transaction on the POS provider, in a fixed order: the
 * POS_ORDER header, then one ORDER_ITEM per returned article, then two ORDER_PAY rows that offset
 * each other. ChangeOrderStatus and ChangeXSHTAmountAndStatus run on the IDataProvider the caller
 * passes in and never begin, commit or roll back, so the caller owns that transaction. Writes
 * count as failed unless exactly one row is affected, and exceptions are turned into
 * ErrorMsg.E1002.
 */
using DataProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using CommonService.Cache;
using System.Linq;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// 删除订单会员
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单编号</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DeleteMember(int storeId, string orderNo, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            object dbParam = null;
            try
            {

                // Only ORDERNO filters the delete, so storeId does not narrow it.
                sql.Length = 0;
                sql.Append(" delete from ORDER_MEM where ORDERNO =:ORDERNO");
                dbParam = new
                {
                    ORDERNO = orderNo
                };
                int executeResult = DbHelper.DeleteSqlWithTran(sql.ToString(), dbParam);
                // Exactly one deleted row counts as success. Zero, when the order has no member
                // row, or more than one row is reported through E2001 and returns false.
                if (executeResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("删除订单会员操作", "订单会员删除失败！");
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Exceptions are caught here and come back as false with an E1002 message that
                // carries the exception.
                msgInfo = ErrorMsg.E1002("删除订单会员操作", "", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 卖券取消钱买分订单数据保存
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveCancelBuyCent(TicketInfo ticketInfo, ProcCancelMoneyToCentRequest req, ProcCancelMoneyToCentResponse res, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            IDataProvider _dataProvider = DbHelper.PosProvider();
            object dbParam = null;

            // A record number (Jlbh) is needed for every row written below. When it is zero or
            // negative, it is fetched from OrderProc.GetJLBH using the counter number and the
            // store code. This runs before the try, so a StoreCode that int.Parse cannot read
            // throws FormatException to the caller.
            if (ticketInfo.Jlbh <= 0)
            {
                //获取交易记录
                ticketInfo.Jlbh = OrderProc.GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                // If the lookup still gives no positive number, the method stops before any
                // transaction is opened.
                if (ticketInfo.Jlbh <= 0)
                {
                    msgInfo = ErrorMsg.E2001("记录编号获取失败！");
                    return false;
                }
            }

            // From here on every early return rolls back first, so a partial save never stays in
            // the POS provider.
            try
            {
                //开启事务
                DbHelper.BeginTransaction(_dataProvider);

                #region [更新POS_ORDER表]
                int success1 = 0;
                sql.Length = 0;
                // Sets the header to STATUS 1 and stores the record number. JZRQ and DZRQ both get
                // today's date with the time part zeroed. JSSJ is set from the database-side
                // expression returned by DbUtils.GetSYSDATE, not from the application clock.
                sql.Append(" update POS_ORDER set STATUS=1,JLBH=:JLBH ,JZRQ=:JZRQ,DZRQ=:DZRQ,JSSJ=" + DbUtils.GetSYSDATE("SYSDATE") + " WHERE ORDERNO = :ORDERNO");
                dbParam = new
                {
                    JZRQ = DateTime.Now.Date,
                    DZRQ = DateTime.Now.Date,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    ORDERNO = ticketInfo.OrderNo
                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                // Zero rows means no POS_ORDER row exists for this order number. The whole
                // cancellation is rolled back in that case.
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买分", "取消钱买分保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }
                #endregion

                #region [更新ORDER_ITEM表]
                // These start at -1 and are overwritten on each pass with the lookup result for
                // that article.
                int spid = -1;//商品ID
                int deptId = -1;//部门
                // Writes one ORDER_ITEM row per entry in res.splist, with INX set to the
                // zero-based position. Three entries give INX 0, 1 and 2. An empty list writes no
                // item rows and the save still goes on to the payments.
                for (int i = 0; i < res.splist.Count; i++)
                {
                    // Maps the entry's product code and department code to the store's product ID
                    // and department ID before the insert.
                    spid = GoodsService.Bussiness.GoodsProc.GetSPID(res.splist[i].CODE.ToString(), ticketInfo.StoreCode, out msgInfo);

                    deptId = GoodsService.Bussiness.GoodsProc.GetDEPTID(res.splist[i].DEPTCODE.ToString(), ticketInfo.StoreCode, out msgInfo);

                    sql.Length = 0;
                    sql.Append("insert into ORDER_ITEM(ORDERNO,SKTNO,JLBH,TCKT_INX,INX,DEPTID,SP_ID,BARCODE,XSJE,ZKJE,YHJE,GUID)");
                    // TCKT_INX and the three amount columns are inserted as literal zeros, so item
                    // rows carry no money. The amounts live only in ORDER_PAY.
                    sql.Append("values (:ORDERNO,:SKTNO,:JLBH,0,:INX,:DEPTID,:SP_ID,:BARCODE,0,0,0,:GUID)");
                    dbParam = new
                    {
                        ORDERNO = ticketInfo.OrderNo,
                        SKTNO = ticketInfo.VellavanNo,
                        JLBH = ticketInfo.Jlbh.ToString(),
                        INX = i,
                        DEPTID = deptId,
                        SP_ID = spid,
                        BARCODE = res.splist[i].CODE,
                        GUID = Guid.NewGuid().ToString("N")
                    };
                    success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    if (success1 != 1)
                    {
                        msgInfo = ErrorMsg.E2001("取消钱买分", "取消钱买分保存失败！");
                        DbHelper.RollBackTransaction(_dataProvider);
                        return false;
                    }
                }
                #endregion

                #region [更新ORDER_PAY表]

                // The first of two payment rows uses SKFS 1 and the formatted originMoney with a
                // minus sign put in front as text. The second row uses the same amount without the
                // sign, so together they net to zero.
                sql.Length = 0;
                sql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE)");
                sql.Append("values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE)");
                dbParam = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    SKFS = 1,
                    SKJE = "-" + CommonUtils.MoneyToString(req.originMoney),
                    YYJE = 0,

                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买分", "取消钱买分保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }

                // The second payment row's SKFS is the code that SkfsProc returns for
                // PayType.ADD_MONEY_TO_CENT.
                string skfs = BaseService.Common.SkfsProc.GetSKFSCode(((int)PayType.ADD_MONEY_TO_CENT), out msgInfo);
                sql.Length = 0;
                sql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE)");
                sql.Append("values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE)");
                dbParam = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    SKFS = skfs,
                    SKJE = CommonUtils.MoneyToString(req.originMoney),
                    YYJE = 0,
                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买分", "取消钱买分保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }

                #endregion

                #region [提交事务]

                // Only after the header, every item and both payment rows have each affected one
                // row does the method commit and report success.
                result = true;
                //提交事务 
                DbHelper.CommitTransaction(_dataProvider);
                #endregion
            }
            catch (Exception ex)
            {
                //回滚事务
                DbHelper.RollBackTransaction(_dataProvider);
                // Any exception inside the try rolls back the whole cancellation, then returns
                // with an E1002 message.
                msgInfo = ErrorMsg.E1002("取消钱买分", "取消钱买分保存失败", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 卖券取消钱买券订单数据保存
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="req"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveCancelBuyVoucher(TicketInfo ticketInfo, P_CommitMoneyToVoucher req, R_CommitMoneyToVoucher res, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            IDataProvider _dataProvider = DbHelper.PosProvider();
            object dbParam = null;

            // Same record-number rule as the money-to-points save. The number is fetched when it
            // is not positive, and the method fails before the transaction if it is still not
            // positive.
            if (ticketInfo.Jlbh <= 0)
            {
                //获取交易记录
                ticketInfo.Jlbh = OrderProc.GetJLBH(ticketInfo.VellavanNo, int.Parse(ticketInfo.StoreCode));
                if (ticketInfo.Jlbh <= 0)
                {
                    msgInfo = ErrorMsg.E2001("记录编号获取失败！");
                    return false;
                }
            }

            try
            {
                //开启事务
                DbHelper.BeginTransaction(_dataProvider);

                #region [更新POS_ORDER表]
                int success1 = 0;
                sql.Length = 0;
                // Besides STATUS 1, the record number and the dates, this header update also sets
                // XSJE to 0.
                sql.Append(" update POS_ORDER set XSJE=0,STATUS=1,JLBH=:JLBH,JZRQ=:JZRQ,DZRQ=:DZRQ, JSSJ=" + DbUtils.GetSYSDATE("SYSDATE") + " WHERE ORDERNO = :ORDERNO");
                dbParam = new
                {
                    JZRQ = DateTime.Now.Date,
                    DZRQ = DateTime.Now.Date,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    ORDERNO = ticketInfo.OrderNo
                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买券", "取消钱买券保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }
                #endregion

                #region [更新ORDER_ITEM表]
                int spid = -1;//商品ID
                int deptId = -1;//部门
                // Items come from res.article_list, with code and dept_sale as the lookup keys.
                // Otherwise they follow the same INX numbering and zero amounts as the points
                // save.
                for (int i = 0; i < res.article_list.Count; i++)
                {
                    spid = GoodsService.Bussiness.GoodsProc.GetSPID(res.article_list[i].code, ticketInfo.StoreCode, out msgInfo);
                    deptId = GoodsService.Bussiness.GoodsProc.GetDEPTID(res.article_list[i].dept_sale, ticketInfo.StoreCode, out msgInfo);
                    sql.Length = 0;
                    sql.Append("insert into ORDER_ITEM(ORDERNO,SKTNO,JLBH,TCKT_INX,INX,DEPTID,SP_ID,BARCODE,XSJE,ZKJE,YHJE,GUID)");
                    sql.Append("values (:ORDERNO,:SKTNO,:JLBH,0,:INX,:DEPTID,:SP_ID,:BARCODE,0,0,0,:GUID)");
                    dbParam = new
                    {
                        ORDERNO = ticketInfo.OrderNo,
                        SKTNO = ticketInfo.VellavanNo,
                        JLBH = ticketInfo.Jlbh.ToString(),
                        INX = i,
                        DEPTID = deptId,
                        SP_ID = spid,
                        BARCODE = res.article_list[i].code,
                        GUID = Guid.NewGuid().ToString("N")
                    };
                    success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    if (success1 != 1)
                    {
                        msgInfo = ErrorMsg.E2001("取消钱买券", "取消钱买券保存失败！");
                        DbHelper.RollBackTransaction(_dataProvider);
                        return false;
                    }
                }
                #endregion

                #region [保存支付信息]

                sql.Length = 0;
                // The payment rows here also fill SKJE_BB with the same text as SKJE and set HL to
                // 1.
                sql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,SKJE_BB,HL)");
                sql.Append("values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE,:SKJE_BB,:HL)");
                dbParam = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    SKFS = 1,
                    SKJE = "-" + CommonUtils.MoneyToString(req.total_amount),
                    YYJE = 0,
                    SKJE_BB = "-" + CommonUtils.MoneyToString(req.total_amount),
                    HL = 1
                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买分and券", "取消钱买分and券保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }

                // The offsetting row's SKFS is the code looked up for
                // PayType.ADD_MONEY_TO_VOUCHER.
                string skfs = BaseService.Common.SkfsProc.GetSKFSCode(((int)PayType.ADD_MONEY_TO_VOUCHER), out msgInfo);
                sql.Length = 0;
                sql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,SKJE_BB,HL)");
                sql.Append("values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE,:SKJE_BB,:HL)");
                dbParam = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    SKFS = skfs,
                    SKJE = CommonUtils.MoneyToString(req.total_amount),
                    YYJE = 0,
                    SKJE_BB = CommonUtils.MoneyToString(req.total_amount),
                    HL = 1
                };
                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("取消钱买券", "取消钱买券保存失败！");
                    DbHelper.RollBackTransaction(_dataProvider);
                    return false;
                }
                #endregion

                #region [提交事务]
                // Commits only after all header, item and payment writes have succeeded.
                result = true;
                //提交事务 
                DbHelper.CommitTransaction(_dataProvider);
                #endregion
            }
            catch (Exception ex)
            {
                //回滚事务
                DbHelper.RollBackTransaction(_dataProvider);
                // Rolls back on any exception and reports it through E1002.
                msgInfo = ErrorMsg.E1002("取消钱买券", "取消钱买券保存失败", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 收单--暂时不用
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool ReceiveOrder(TicketInfo ticketInfo, P_ReceiveOrder paramInfo, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            IDataProvider _dataProvider = DbHelper.PosProvider();
            object dbParam = null;

            return result;
        }

        #region [查询订单会员]
        /// <summary>
        /// 查询订单会员
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单编号</param>
        /// <param name="flag">0,普通订单 1,款台订单</param>
        /// <returns></returns>
        public static VipCard GetOrderMember(int storeId, string orderNo, int flag = 0)
        {
            // Stays null when no row is found or an exception occurs, so callers must check for
            // null.
            VipCard memInfo = null;
            StringBuilder sql = new StringBuilder();
            object dbParam = new object();
            try
            {
                sql.Append("select ORDERNO,HYID,HYKTYPE,HYKNO,LJJF,BCJF,INFO");
                // flag 1 reads SKTORDER_MEM. Any other value, including the default 0, reads
                // ORDER_MEM.
                if (flag == 1)
                {
                    sql.Append(" from SKTORDER_MEM");
                }
                else
                {
                    sql.Append(" from ORDER_MEM");
                }
                sql.Append(" where ORDERNO =:ORDERNO");
                dbParam = new
                {
                    ORDERNO = orderNo
                };
                DataTable dt = DbHelper.SelectAll(sql.ToString(), dbParam);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // When INFO holds JSON, the card is first rebuilt from it. Otherwise it starts
                    // as an empty VipCard.
                    string requestJSON = DbUtils.GetString(dt.Rows[0]["INFO"]);
                    memInfo = new VipCard();
                    if (!string.IsNullOrEmpty(requestJSON))
                    {
                        memInfo = JsonHelper.FromJson<VipCard>(requestJSON);
                    }
                    // These column values overwrite whatever the JSON set, so HYID, HYKTYPE,
                    // HYKNO, LJJF and BCJF win over INFO. Only the first matching row is used.
                    memInfo.cardId = DbUtils.GetInt(dt.Rows[0]["HYID"]);
                    memInfo.cardTypeId = DbUtils.GetInt(dt.Rows[0]["HYKTYPE"]);
                    memInfo.cardCode = DbUtils.GetString(dt.Rows[0]["HYKNO"]);
                    // The numbers become strings through double.ToString. For example, 120.5
                    // becomes "120.5", and a whole value such as 300.0 becomes "300".
                    memInfo.validCent = DbUtils.GetDouble(dt.Rows[0]["LJJF"]).ToString();
                    memInfo.thisCent = DbUtils.GetDouble(dt.Rows[0]["BCJF"]).ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here. There is no MsgInfo, so the caller sees the same
                // null as for a missing member.
                LogHelper.Error("订单" + orderNo + "会员查找异常！", ex);
                return memInfo;
            }
            return memInfo;
        }
        #endregion

        #region [订单状态更新]
        /// <summary>
        /// 订单状态更新
        /// </summary>
        /// <param name="dataProvider">事务</param>
        /// <param name="storeId">门店编号</param>
        /// <param name="orderNo">订单编号</param>
        /// <param name="status">订单状态</param>
        /// <param name="msgInfo"></param>
        /// <param name="djdh">定金单号</param>
        /// <param name="djdStatus">定金单使用状态 0、未使用 1、已获取 2、已释放</param>
        /// <returns></returns>
        public static bool ChangeOrderStatus(IDataProvider dataProvider, int storeId, string orderNo, OrderStatus status, out MsgInfo msgInfo, string djdh = "", int djdStatus = 0, int orderFunction = -1)
        {
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            VELLAVAN vellavan = null;
            object dbParam = null;
            int executeResult = -1;

            // The counter settings are loaded only when an order number is given. They are tried
            // from the "SKTINFO" cache by counter number, and loaded through VELLAVANProc if the
            // cache has nothing. These lookups sit outside the try.
            if (!string.IsNullOrEmpty(orderNo))
            {
                OrderService.Data.TicketInfo ticketInfo = GetOrderInfo(storeId, orderNo, out msgInfo, "", "", 0, "", "");
                vellavan = CacheProc.GetCache<VELLAVAN>("SKTINFO", ticketInfo.VellavanNo);
                if (vellavan == null)
                {
                    bool found = BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, storeId.ToString(), out vellavan, out msgInfo);
                    if (!found)
                    {
                        // Without counter settings the status update cannot decide its optional
                        // columns, so the method fails here.
                        msgInfo = ErrorMsg.E2001("没有查到款台配置");
                        return false;
                    }
                }
            }
            try
            {
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sql.Length = 0;
                    // The status is written as its integer value inside the SQL text. The optional
                    // columns below are appended in turn.
                    sql.Append(" update POS_ORDER set STATUS = " + (int)status);
                    // JSSJ is stamped with the application time only for offline-sale orders on
                    // counters whose projectCode is ProjectCode.X.
                    if (vellavan.projectCode == ProjectCode.X.ToString() && orderFunction == (int)OrderFunction.OFFLINE_SALE)
                    {
                        sql.Append(",JSSJ=:JSSJ");
                    }

                    // A cancel also records QXSJ from the database clock.
                    if (status == OrderStatus.CANCEL)
                    {
                        sql.Append(",QXSJ = " + DbUtils.GetSYSDATE("SYSDATE"));
                    }
                    // With the default orderFunction of -1, DDGN is left unchanged. With 3, for
                    // example, the update adds ",DDGN = 3".
                    if (orderFunction > 0)
                    {
                        sql.Append(",DDGN = " + orderFunction);
                    }

                    // Counters with permit_freetax 1 also flag the order with BJ_FREETAX=1.
                    if (vellavan.permit_freetax == 1)
                    {
                        sql.Append(",BJ_FREETAX=1");
                    }

                    sql.Append(" where ORDERNO =:ORDERNO ");
                    dbParam = new
                    {
                        ORDERNO = orderNo,
                        JSSJ = DateTime.Now
                    };
                    executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sql.ToString(), dbParam);

                    // Only one affected row counts as success. Nothing is rolled back here,
                    // because the caller owns the transaction.
                    if (executeResult != 1)
                    {
                        msgInfo = ErrorMsg.E2001("订单状态更新", "订单状态更新失败！");
                        return false;
                    }
                }

                #region [定金单信息信息更新]

                // Deposit-slip handling runs only when CommonUtils.CheckVersionBig("1.04") returns
                // true and a slip number was given. It runs even when orderNo is empty.
                if (CommonUtils.CheckVersionBig("1.04"))
                {
                    //存在定金单信息
                    if (!string.IsNullOrEmpty(djdh))
                    {
                        sql.Length = 0;
                        // Updates the slip's own POS_ORDER row, whose ORDERNO is djdh, and links
                        // it to the current order through DJDCLORDERNO. djdStatus 1 also stamps
                        // DJDSYRQ, and 2 stamps QXSJ.
                        sql.Append(" update POS_ORDER set DJDSTATUS= " + djdStatus);
                        if (djdStatus == 1) { sql.Append(",DJDSYRQ =" + DbUtils.GetSYSDATE("SYSDATE"));  }
                        if (djdStatus == 2) { sql.Append(",QXSJ =" + DbUtils.GetSYSDATE("SYSDATE"));  }
                        sql.Append(",DJDCLORDERNO =:DJDCLORDERNO ");
                        // The DJDSTATUS=0 condition makes the change one-shot. A slip already
                        // taken or released matches no row.
                        sql.Append(" where ORDERNO =:DJDH AND DJDSTATUS= 0");
                        dbParam = new
                        {
                            DJDH = djdh,
                            DJDCLORDERNO = orderNo
                        };
                        executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sql.ToString(), dbParam);
                        // If POS_ORDER did not yield exactly one row, the same update is tried on
                        // SKTPOS_ORDER.
                        if (executeResult != 1)
                        {
                            sql.Length = 0;
                            sql.Append(" update SKTPOS_ORDER set DJDSTATUS= " + djdStatus);
                            if (djdStatus == 1) { sql.Append(",DJDSYRQ =" + DbUtils.GetSYSDATE("SYSDATE"));  }
                            if (djdStatus == 2) { sql.Append(",QXSJ =" + DbUtils.GetSYSDATE("SYSDATE"));  }
                            sql.Append(",DJDCLORDERNO =:DJDCLORDERNO ");
                            sql.Append(" where ORDERNO =:DJDH AND DJDSTATUS= 0");
                            dbParam = new
                            {
                                DJDH = djdh,
                                DJDCLORDERNO = orderNo
                            };
                            executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sql.ToString(), dbParam);
                            if (executeResult != 1)
                            {
                                // Zero rows in both tables is reported as the slip already being
                                // used. For example, a slip with DJDSTATUS 1 in POS_ORDER matches
                                // neither update. Any other count gets the generic failure
                                // message.
                                if (executeResult == 0)
                                {
                                    msgInfo = ErrorMsg.E2001("定金单状态更新", "该定金单已使用！");
                                }
                                else
                                {
                                    msgInfo = ErrorMsg.E2001("定金单状态更新", "定金单状态更新失败！");
                                }
                                return false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            { 
                // Exceptions return false with E1002 and no rollback, leaving the caller's
                // transaction to be rolled back by the caller.
                msgInfo = ErrorMsg.E1002("订单状态更新", "", ex);
                return false;
            }

            return true;
        }
        #endregion

        #region [更新销售合同实付金额及合同状态]
        public static bool ChangeXSHTAmountAndStatus(IDataProvider _dataProvider, string fdbh, string xshth, double je, out MsgInfo msgInfo, out int finish, int status = -1)
        {
            // finish stays -1 unless the default branch below finds the contract fully paid.
            finish = -1;
            msgInfo = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                object dbParam = null;
                int success1 = 0;
                // A positive status sets the contract status first and then adds je. Zero or
                // negative, including the default -1, only adds je and derives the status from the
                // amounts.
                if (status > 0)
                {
                    sql.Length = 0;
                    sql.Append(" update POS_XSHT set  STATUS=:STATUS");
                    sql.Append(" where XSHTH=:XSHTH ");
                    dbParam = new
                    {
                        XSHTH = xshth,
                        SJFKRQ = DateTime.Now,
                        STATUS = status
                    };
                    success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    if (success1 == 1)
                    {
                        sql.Length = 0;
                        // The NVL wrapper from DbUtils.GetNvl treats a null YFJE as 0 before je,
                        // written into the SQL text, is added.
                        sql.Append(" update POS_XSHT set YFJE = " + DbUtils.GetNvl("NVL(YFJE,0)") + " + " + je);
                        sql.Append(" where XSHTH=:XSHTH");
                        dbParam = new { XSHTH = xshth };
                        success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                        if (success1 != 1)
                        {
                            msgInfo = ErrorMsg.E2001("ChangeXSHTAmountAndStatus", "合同信息更新错误！");
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        // When no POS_XSHT row was updated, only status XSHTStatus.FINISH_FOR_FD
                        // gets a second try against SKTPOS_XSHT, with the same two-step
                        // status-then-amount update.
                        if (status == (int)XSHTStatus.FINISH_FOR_FD)
                        {
                            sql.Length = 0;
                            sql.Append(" update SKTPOS_XSHT set  STATUS=:STATUS");
                            sql.Append(" where XSHTH=:XSHTH ");
                            dbParam = new
                            {
                                XSHTH = xshth,
                                SJFKRQ = DateTime.Now,
                                STATUS = status
                            };
                            success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                            if (success1 == 1)
                            {
                                sql.Length = 0;
                                sql.Append(" update SKTPOS_XSHT set YFJE = " + DbUtils.GetNvl("NVL(YFJE,0)") + " + " + je);
                                sql.Append(" where XSHTH=:XSHTH");
                                dbParam = new { XSHTH = xshth };
                                success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                                if (success1 != 1)
                                {
                                    msgInfo = ErrorMsg.E2001("ChangeXSHTAmountAndStatus", "合同信息更新错误！");
                                    return false;
                                }
                                return true;
                            }
                        }
                        // Any other status with no matching POS_XSHT row, or a failed SKTPOS_XSHT
                        // update, ends as an error.
                        msgInfo = ErrorMsg.E2001("ChangeXSHTAmountAndStatus", "合同信息更新错误！");
                        return false;
                    }
                }
                else
                {
                    sql.Length = 0;
                    // Adds the payment to YFJE, which must hit exactly one contract row.
                    sql.Append(" update POS_XSHT set YFJE = " + DbUtils.GetNvl("NVL(YFJE,0)") + " + " + je);
                    sql.Append(" where XSHTH=:XSHTH");
                    dbParam = new { XSHTH = xshth };
                    success1 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    if (success1 != 1)
                    {
                        msgInfo = ErrorMsg.E2001("ChangeXSHTAmountAndStatus", "合同信息更新错误！");
                        return false;
                    }
                    sql.Length = 0;
                    // Marks the contract STATUS 1 only once the paid total equals the order
                    // amount. For example, DDJE 1000, YFJE 600 and je 400 give YFJE 1000, so this
                    // row updates and finish becomes 1.
                    sql.Append(" update POS_XSHT set STATUS = 1 ");
                    sql.Append(" where XSHTH=:XSHTH AND YFJE=DDJE ");
                    dbParam = new { XSHTH = xshth };
                    int execute = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    if (execute == 1)
                    {
                        finish = 1;
                        sql.Length = 0;
                        // On full payment, the POS_ORDER rows tied to this contract with DDGN 9
                        // get JSSJ set to now and JZRQ set to today. The row count of this update
                        // is not checked.
                        sql.Append(" update POS_ORDER set JSSJ = :JSSJ,JZRQ=:JZRQ ");
                        sql.Append(" where XSHTH=:XSHTH and DDGN=9");
                        dbParam = new { XSHTH = xshth, JSSJ = DateTime.Now, JZRQ = DateTime.Today };
                        execute = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                    }
                    sql.Length = 0;

                    // Still short of DDJE, a contract in STATUS 2 moves to STATUS 3. For example,
                    // DDJE 1000, YFJE 600 and je 100 give YFJE 700, so finish stays -1. This
                    // update's row count does not affect the result.
                    sql.Append(" update POS_XSHT set STATUS = 3 ");
                    sql.Append(" where XSHTH=:XSHTH AND STATUS=2 AND YFJE<DDJE");
                    dbParam = new
                    {
                        FDBH = fdbh,
                        XSHTH = xshth
                    };
                    int number3 = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), dbParam);
                }
            }
            catch (Exception ex)
            {
                // Exceptions come back as false with the contract number in the E1002 detail.
                msgInfo = ErrorMsg.E1002("ChangeXSHTAmountAndStatus", " XSHTH=" + xshth, ex);
                return false;
            }
            return true;
        }
        #endregion

        #region [订单收单信息更新]
        public static bool ChangeOrderForReceive(TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object dbParam = null;
            int success1 = -1;
            try
            {
                strSql.Length = 0;
                // Records which counter, cashier, source and function took the order.
                strSql.Append(" update POS_ORDER set SKTNO=:SKTNO,SKY=:SKY,DDLY=:DDLY,DDGN=:DDGN");
                strSql.Append(" where ORDERNO =:ORDERNO ");
                // The STATUS<>1 and FDBH conditions mean an order already at status 1, or one from
                // another store, matches no row.
                strSql.Append(" and STATUS<>1");
                strSql.Append(" and FDBH=:FDBH");
                dbParam = new
                {
                    SKTNO = ticketInfo.VellavanNo,
                    SKY = ticketInfo.Skyid,
                    DDLY = ticketInfo.Ddly,
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    DDGN = ticketInfo.OrderFunction
                };
                success1 = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), dbParam);
                // A count other than one, for example zero when the order is missing, already at
                // status 1 or in another store, is reported as failure.
                if (success1 != 1)
                {
                    msgInfo = ErrorMsg.E2001("收单订单信息更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("收单订单信息更新", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region [订单列表查询]
        /// <summary>
        /// 订单列表查询
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<QueryData> GetOrderList(P_QueryOrder paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            List<QueryData> orderNos = null;
            StringBuilder sql = new StringBuilder();
            object dbParam = new object();
            try
            {


                int pageSize = paramInfo.pageSize;
                int pageNo = paramInfo.pageNo;
                // Page numbers below 1 are raised to 1.
                if (pageNo < 1)
                {
                    pageNo = 1;
                }

                // Page sizes above 10000 drop to 50, not to 10000, and negative sizes become 0.
                // For example, 20000 gives 50 and -5 gives 0.
                if (pageSize > 10000) pageSize = 50;
                if (pageSize < 0) pageSize = 0;

                sql.Length = 0;
                // The first half lists POS_ORDER numbers tagged FLAG 0. The second half adds
                // SKTPOS_ORDER numbers tagged FLAG 1 under identical optional filters.
                sql.Append(" SELECT A.ORDERNO,0 FLAG FROM POS_ORDER A");
                sql.Append(" where A.FDBH =:FDBH ");
                // Each filter is added only for a non-empty field. The same check decides the same
                // filter in both halves, so the two halves always have the same set of conditions.
                if (!string.IsNullOrEmpty(paramInfo.status))
                {
                    sql.Append(" AND A.STATUS=:STATUS ");
                }
                if (!string.IsNullOrEmpty(paramInfo.ddly))
                {
                    sql.Append(" AND A.DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(paramInfo.smgHyid))
                {
                    sql.Append(" AND A.SMG_HYID=:SMG_HYID ");
                }
                if (!string.IsNullOrEmpty(paramInfo.beginTime))
                {
                    sql.Append(" AND A.JSSJ >=:KSSJ ");
                }

                if (!string.IsNullOrEmpty(paramInfo.endTime))
                {
                    sql.Append(" AND A.JSSJ <=:JSSJ ");
                }
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    sql.Append(" AND A.SKTNO =:SKTNO ");
                }
                if (!string.IsNullOrEmpty(paramInfo.jlbh))
                {
                    sql.Append(" AND A.JLBH =:JLBH ");
                }

                // UNION drops duplicate (ORDERNO, FLAG) pairs. The same order number in both
                // tables still appears twice, once per flag.
                sql.Append(" UNION ");

                sql.Append("SELECT A.ORDERNO,1 FLAG FROM SKTPOS_ORDER A");
                sql.Append(" where A.FDBH =:FDBH ");
                if (!string.IsNullOrEmpty(paramInfo.status))
                {
                    sql.Append(" AND A.STATUS=:STATUS ");
                }
                if (!string.IsNullOrEmpty(paramInfo.ddly))
                {
                    sql.Append(" AND A.DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(paramInfo.smgHyid))
                {
                    sql.Append(" AND A.SMG_HYID=:SMG_HYID ");
                }
                if (!string.IsNullOrEmpty(paramInfo.beginTime))
                {
                    sql.Append(" AND A.JSSJ >=:KSSJ ");
                }

                if (!string.IsNullOrEmpty(paramInfo.endTime))
                {
                    sql.Append(" AND A.JSSJ <=:JSSJ ");
                }
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    sql.Append(" AND A.SKTNO =:SKTNO ");
                }
                if (!string.IsNullOrEmpty(paramInfo.jlbh))
                {
                    sql.Append(" AND A.JLBH =:JLBH ");
                }
                sql.Append(" order by orderno desc");

                string pageSql = sql.ToString();
                // Row-number paging from DbUtils.GetToRN is applied only when paramInfo.orderNo is
                // empty. Otherwise the full sorted result is returned.
                if (string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    pageSql = DbUtils.GetToRN(sql.ToString(), pageNo, pageSize);
                }

                // These defaults are filled in after the SQL text is built, so they never add a
                // time filter. They only give DateTime.Parse something to read for the KSSJ and
                // JSSJ parameters, which are always bound. They also write the defaults back into
                // the caller's paramInfo.
                if (string.IsNullOrEmpty(paramInfo.endTime))
                {
                    paramInfo.endTime = DateTime.Now.ToString();
                }
                if (string.IsNullOrEmpty(paramInfo.beginTime))
                {
                    paramInfo.beginTime = DateTime.Now.ToString();
                }

                dbParam = new
                {
                    FDBH = paramInfo.storeCode,
                    KSSJ = DateTime.Parse(paramInfo.beginTime),
                    JSSJ = DateTime.Parse(paramInfo.endTime),
                    STATUS = paramInfo.status,
                    SMG_HYID = paramInfo.smgHyid,
                    DDLY = paramInfo.ddly,
                    SKTNO = paramInfo.sktno,
                    JLBH = paramInfo.jlbh
                };

                DataTable dt = DbHelper.SelectAll(pageSql, dbParam);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The list is created only when rows exist, so an empty result returns null
                    // with an E2001 message, not an empty list.
                    orderNos = new List<QueryData>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        QueryData orderInfo = new QueryData();
                        orderInfo.orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]);
                        // FLAG tells the caller which table the number came from: 0 for POS_ORDER,
                        // 1 for SKTPOS_ORDER. This matches the flag that GetOrderMember uses to
                        // choose its member table.
                        orderInfo.flag = DbUtils.GetInt(dt.Rows[i]["FLAG"]);
                        orderNos.Add(orderInfo);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("订单列表查询", "订单列表没有查到!");
                    return orderNos;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the caller gets only the E2001 message, not the
                // exception itself.
                LogHelper.Error("订单列表查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单列表查找异常", "订单列表查找异常!");
                return orderNos;
            }
            return orderNos;
        }
        #endregion
    }
}
