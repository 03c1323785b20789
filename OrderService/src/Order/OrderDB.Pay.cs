/*
 * Handles the payment side of an order in OrderDB: running THSL totals in QTTHSL, payment detail
 * rows in ORDER_PAYMENT_DETAIL, the POS_ORDER header, payment-method rows in ORDER_PAY and
 * ORDER_PAY_DJD, and member rows in ORDER_MEM. Each method builds parameterised SQL in a
 * StringBuilder and binds an anonymous object whose property names match the :NAME placeholders.
 * Most writes go through DbHelper on the IDataProvider the caller passes, so they share the
 * caller's transaction. Optional columns are added only when CommonUtils.CheckVersionBig or a
 * project-code check passes, and each check appears twice, once for the column list and once for
 * the values list. Failures come back as false, usually with a MsgInfo from ErrorMsg, and
 * exceptions inside the try blocks are caught rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using DataProvider;
using BaseService.Common.DB;
using BaseService.Common;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        #region 订单退货数量更新

        /// <summary>
        /// 订单商品退货数量更新
        /// </summary>
        /// <param name="ticketInfo">退货订单信息</param>
        /// <returns></returns>
        public static bool UpDateOrderTHSL(IDataProvider dataProvider, TicketInfo ticketInfo)
        {
            MsgInfo msgInfo = null;
            
            // A null ticket or a null or empty goods list returns false before any SQL runs.
            if (ticketInfo == null || ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("UpDateOrderTHSL", "退货数量更新失败！", "");
                return false;
            }
            // A ticket without OldOrderNo counts as success and writes nothing to QTTHSL.
            if (string.IsNullOrEmpty(ticketInfo.OldOrderNo))
            {
                return true;
            }
            // result starts true and is only ever cleared. A failed row does not stop the loop, so
            // the remaining goods are still written, and the method returns false if any one of
            // them failed.
            bool result = true;
            try
            {
                StringBuilder strSql = new StringBuilder();
                object param = null;
                // Each goods line is keyed in QTTHSL by OldOrderNo, SubTicktInx_old,
                // SubGoodsInx_old and goods.Id. The loop reads the stored THSL for that key, then
                // either updates that row or inserts a new one.
                foreach (Goods goods in ticketInfo.GoodsList)
                {
                    // dTHSL holds the stored total, and stays 0 when no row matches. THSL holds
                    // the new total used by the insert branch.
                    double dTHSL = 0.0;
                    double THSL = 0.0;
                    // Setting Length to 0 clears the shared builder, so each statement starts from
                    // an empty string.
                    strSql.Length = 0;
                    strSql.Append("select SKTNO,JLBH,TCKT_INX,INX,SP_ID,THSL FROM QTTHSL");
                    strSql.Append(" where ORDERNO =:ORDERNO AND TCKT_INX=:TCKT_INX AND INX=:INX AND SP_ID=:SP_ID");
                    param = new
                    {
                        ORDERNO = ticketInfo.OldOrderNo,
                        TCKT_INX = goods.SubTicktInx_old,
                        INX = goods.SubGoodsInx_old,
                        SP_ID = goods.Id
                    };
                    // This lookup goes through DbHelper.SelectAll without the dataProvider
                    // argument. Only the first matching row is read, and any further rows with the
                    // same key are ignored.
                    DataTable dataTable = DbHelper.SelectAll(strSql.ToString(), param);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        dTHSL = DbUtils.GetDouble(dataTable.Rows[0]["THSL"]);
                    }
                    int iResult = 0;
                    // A stored total above zero is updated by adding the absolute sale count. For
                    // example, a stored 2 with SaleCount -3 gives 2 + 3 = 5. A missing row, or a
                    // total of 0 or less, goes to the insert branch.
                    if(dTHSL>0)
                    {
                        strSql.Length = 0;
                        strSql.Append(" update QTTHSL set THSL=:THSL" );
                        strSql.Append(" where ORDERNO =:ORDERNO AND TCKT_INX=:TCKT_INX AND INX=:INX AND SP_ID=:SP_ID");
                        // THSL is bound as the string form of the double sum. Only THSL changes
                        // here; SKTNO and JLBH keep the values they were inserted with.
                        param = new
                        {
                            THSL = (dTHSL + Math.Abs(goods.SaleCount)).ToString(),
                            ORDERNO = ticketInfo.OldOrderNo,
                            TCKT_INX = goods.SubTicktInx_old,
                            INX = goods.SubGoodsInx_old,
                            SP_ID = goods.Id
                        };
                        iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);

                        // The update branch treats only zero affected rows as failure, while the
                        // insert branch below checks for zero or fewer.
                        if (iResult == 0)
                        {
                            msgInfo = ErrorMsg.E2001("UpDateOrderTHSL", "退货数量更新失败！！", "");
                            LogHelper.Info("", "UpDateOrderTHSL", "退货数量更新失败！", "");
                            result = false;
                        }
                    }
                    else
                    {
                        // In this branch dTHSL is not positive, so with no stored row the new
                        // total is just the absolute count. For example, SaleCount -1 gives 0 + 1
                        // = 1.
                        THSL = dTHSL + Math.Abs(goods.SaleCount);
                        strSql.Length = 0;
                        // The insert also stores SKTNO and JLBH, taken from OldVellavanNo and
                        // OldJlbh. The update branch never touches those columns.
                        strSql.Append("insert into QTTHSL(ORDERNO,SKTNO,JLBH,TCKT_INX,INX,SP_ID,THSL)");
                        strSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:THSL)");
                        param = new
                        {
                            ORDERNO = ticketInfo.OldOrderNo,
                            SKTNO = ticketInfo.OldVellavanNo,
                            JLBH = ticketInfo.OldJlbh.ToString(),
                            TCKT_INX = goods.SubTicktInx_old,
                            INX = goods.SubGoodsInx_old,
                            SP_ID = goods.Id,
                            THSL = THSL.ToString()
                        };
                        iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);

                        if (iResult <= 0)
                        {
                            msgInfo = ErrorMsg.E2001("保存商品退货数量", "保存失败！", "");
                            LogHelper.Info("", "保存商品退货数量", "保存失败！", "");
                            result = false;
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                // An exception ends the loop at once. Rows already written in this call stay on
                // dataProvider, and whether they persist depends on the caller's commit or
                // rollback.
                msgInfo = ErrorMsg.E1002("订单商品退货数量更新失败", "", EX, "");
                LogHelper.Info("", "订单商品退货数量更新失败", EX, "");
                result = false;
            }
            return result;
        }
        #endregion

        #region ORDER_PAYMENT_DETAIL 支付明细表 插入(20170811)

        /// <summary>
        /// A null or empty payList returns true at once, leaving any existing detail rows for the
        /// order unchanged. Otherwise every existing row for the order is set to ORDERSTATUS -1,
        /// then the list is inserted again as ORDERSTATUS 0 rows.
        /// </summary>
        public static bool Save_PAYMENT_DETAIL(IDataProvider dataProvider, string orderno, List<OrderPayitem> payList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int iResult = -1;
            if (payList == null || payList.Count <= 0)
                return true;
            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();
                strSql.Length = 0;
                strSql.Append(" update ORDER_PAYMENT_DETAIL set ORDERSTATUS=-1");
                strSql.Append(" where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderno
                };
                //执行语句没有更新信息也算成功
                iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // INX is the list position, starting at 0. Each call therefore numbers its new
                // rows 0, 1, 2… regardless of rows left from earlier calls.
                for (int i = 0; i <= payList.Count - 1; ++i)
                {
                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID,ISREPEAT,WBDDH,SHDDH,ORDERSTATUS");
                    // The YJYRQ, YZDH and YXQ columns and their placeholders at 156 are added
                    // under the same CheckVersionBig("1.08") test. Both places must change
                    // together, or the column count and the value count will differ.
                    if (CommonUtils.CheckVersionBig("1.08"))
                    {
                        strSql.Append(",YJYRQ,YZDH,YXQ");
                    }
                    strSql.Append(")");
                    strSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID,:ISREPEAT,:WBDDH,:SHDDH,:ORDERSTATUS");
                    if (CommonUtils.CheckVersionBig("1.08"))
                    {
                        strSql.Append(",:YJYRQ,:YZDH,:YXQ");
                    }
                    strSql.Append(")");
                    // The parameter object always carries YJYRQ, YZDH and YXQ, even when the
                    // statement leaves those columns out. JYSJ is taken from DateTime.Now for each
                    // row, STATUS is fixed at 1, ISREPEAT at 0 and ORDERSTATUS at 0.
                    param = new
                    {
                        ORDERNO = orderno,
                        INX = i,
                        SKFS = payList[i].pay_code,
                        SKTNO = payList[i].sktno,
                        JLBH = payList[i].jlbh,
                        JYSJ = DateTime.Now,
                        LX = payList[i].pay_type,
                        JYTYPE = payList[i].jytype,
                        SKJE = payList[i].pay_amount,
                        YHJE = payList[i].pay_yhje,
                        YHJE_SHOP = payList[i].pay_yhje_shop,
                        YHID = "",  //部门没有优惠活动时优惠活动ID为空
                        KH = payList[i].pay_cardNo,
                        CKH = payList[i].pay_ckh,
                        PZH = payList[i].pay_pzh,
                        LSH = payList[i].pay_lsh,
                        WBDDH = payList[i].transactionId,
                        SHDDH = payList[i].outTradeNo,
                        STATUS = 1,
                        ISREPEAT = 0,
                        YJYRQ = payList[i].jyrqOld,
                        YZDH = payList[i].zdhOld,
                        YXQ = payList[i].yxq,
                        GUID = payList[i].pay_guid,
                        ORDERSTATUS = 0
                    };
                    iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                    // Any insert that does not affect exactly one row returns false straight away.
                    // The earlier -1 update and rows already inserted stay on dataProvider for the
                    // caller to commit or roll back.
                    if (iResult != 1)
                    {
                        msgInfo = ErrorMsg.E2001("YHK.Save", "YHK.Save保存失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("SavePayment_o2o", "", e, TipsMsg.GetTipInfo("20042"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新支付明细状态
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool UpDateOrderPAYMENT_Detail(IDataProvider dataProvider, TicketInfo ticketInfo)
        {
            // Sets ORDERSTATUS from 0 to 1 on this order's detail rows whose SKFS appears in the
            // order_pay subquery. Rows already at -1 or 1 are left alone.
            try
            {
                StringBuilder strSql = new StringBuilder();
                object param = null;
                strSql.Length = 0;
                strSql.Append(" update ORDER_PAYMENT_DETAIL  set ORDERSTATUS = 1");//已经使用
                strSql.Append(" where ORDERNO =:ORDERNO AND ORDERSTATUS=0 ");
                strSql.Append(" AND SKFS in (select b.skfs from order_pay B WHERE b.ORDERNO = orderno)");
                param = new
                {
                    ORDERNO = ticketInfo.OrderNo
                };
                int iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Updating zero rows is only logged and still returns true. The method returns
                // false only when an exception is thrown, including the one a null ticketInfo
                // raises when OrderNo is read.
                if (iResult == 0)
                {
                    LogHelper.Info("UpDateOrderPAYMENT_Detail", "更新支付明细", "没有更新记录！", "");
                }
                return true;
            }
            catch (Exception EX)
            {
                LogHelper.Info("UpDateOrderPAYMENT_Detail", "更新支付明细异常", EX, "");
                return false;
            }
        }
        #endregion

        #region 订单表POS_ORDER 更新
        /// <summary>
        /// 订单表POS_ORDER 更新操作
        /// </summary>
        /// <returns></returns>
        public static bool UpdataOrder(IDataProvider _dataProvider, TicketInfo ticketInfo, bool jssj, out MsgInfo msgInfo)
        {
            // jzrq defaults to today's date. When jssj is true it comes from RCL_DB.GetJZRQByRCL
            // for the till and store. That call sits outside the try block, so an exception from
            // it reaches the caller.
            DateTime jzrq = DateTime.Now.Date;
            if (jssj)
            {
                jzrq = RCL_DB.GetJZRQByRCL(ticketInfo.VellavanNo, ticketInfo.StoreCode);
            }

            msgInfo = null;
           
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region 订单表 
                strSql.Length = 0;
                strSql.Append(" update POS_ORDER set XSJE =:XSJE,XFJLID =:XFJLID,JLBH =:JLBH,STATUS =:STATUS,SKTNO=:SKTNO ");
                strSql.Append(",JYJF = :JYJF,PHONE=:PHONE");
                // When jssj is true, JSSJ is set from the SQL expression returned by
                // DbUtils.GetSYSDATE, so the time comes from the database rather than from a bound
                // parameter.
                if (jssj)
                {
                    strSql.Append(",JSSJ =" + DbUtils.GetSYSDATE("SYSDATE"));
                }
                // JZRQ is chosen by order kind. A non-Presale order gets jzrq, which is today or
                // the RCL date. A Presale order with jssj false gets Oldjzrq's date when present,
                // otherwise today, bound through PREJZRQ. A Presale order with jssj true leaves
                // JZRQ unchanged.
                if (ticketInfo.OrderFunction != (int)OrderFunction.Presale)
                {
                    strSql.Append(",JZRQ =:JZRQ");
                }
                else if (ticketInfo.OrderFunction == (int)OrderFunction.Presale && !jssj)
                {
                    if (!string.IsNullOrEmpty(ticketInfo.Oldjzrq))
                    {
                        // Convert.ToDateTime throws on text it cannot parse. That exception is
                        // caught below, and the method returns false.
                        jzrq = Convert.ToDateTime(ticketInfo.Oldjzrq).Date;
                    }
                    strSql.Append(",JZRQ =:PREJZRQ");
                }
                // TJSJ is written only after version 1.05 and DZRQ only after 1.07. DZRQ receives
                // the same jzrq value as JZRQ.
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",TJSJ = :TJSJ");
                }
                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    strSql.Append(",DZRQ=:DZRQ");
                }
                strSql.Append(" where ORDERNO =:ORDERNO ");
                // One parameter object carries every placeholder the statement might use, and the
                // branches above decide which of them appear in the SQL.
                param = new
                {
                    XSJE = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                    XFJLID = ticketInfo.CrmServiceBillId,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    JYJF = ticketInfo.Jyjf.ToString(),
                    PHONE = ticketInfo.Phone,
                    STATUS = ticketInfo.Status,
                    JSSJ = DateTime.Now,
                    JZRQ = jzrq,
                    PREJZRQ = jzrq,
                    DZRQ = jzrq,
                    TJSJ = ticketInfo.TJSJ,
                    ORDERNO = ticketInfo.OrderNo,
                    SKTNO = ticketInfo.VellavanNo
                };

                int iResult = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), param);
                // Exactly one updated row is required. An ORDERNO with no row, or one matching
                // several rows, gives false.
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("UpdataOrder", "订单信息更新错误！", "");
                    return false;
                }
                #endregion
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("UpdataOrder", "", e, "");
                return false;
            }
            return true;
        }
        #endregion

        #region ORDER_PAY 保存
        private static void SaveXSJLC_SKFS_TEMP(int storeId,TicketInfo ticketInfo, Goods goods)
        {
        }
        /// <summary>
        /// 保存支付表ORDER_PAY
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="payInfo"></param>
        /// <param name="jlbh"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_PAY(IDataProvider dataProvider, string orderNo,string sktno, PayItem payInfo, long jlbh, out MsgInfo msgInfo)
        {
            // Inserts one ORDER_PAY row from a PayItem. The version-gated column groups at 344 and
            // 348 are repeated for the values list at 354 and 358 and must stay paired.
            msgInfo = null;
            int iResult = -1;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,PAYGUID");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",SKJE_BB,HL,TAXAMOUNT");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",ZLJE");
                }
                strSql.Append(")");
                strSql.Append(" values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE,:PAYGUID");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",:SKJE_BB,:HL,:TAXAMOUNT");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",:ZLJE");
                }
                strSql.Append(")");
                // Amounts from PayItem are bound as they are. The TicketPayItem overload below
                // passes its amounts through CommonUtils.MoneyToString instead.
                param = new
                {
                    ORDERNO = orderNo,
                    SKTNO = sktno,
                    JLBH = jlbh.ToString(),
                    SKFS = payInfo.payCode,
                    SKJE = payInfo.payAmount,
                    YYJE = payInfo.overflowAmount,
                    PAYGUID = payInfo.payguid,
                    SKJE_BB=payInfo.payAmount_original,
                    HL=payInfo.rate.ToString(),
                    TAXAMOUNT=payInfo.payAmount_tax_share,
                    ZLJE = payInfo.changeAmount
                };
                iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Anything other than one inserted row counts as failure.
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("收款方式明细保存！", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("收款方式明细保存", orderNo, e, "");
                return false;
            }
            return true;
        }

        public static bool SaveORDER_PAY(IDataProvider dataProvider, string orderNo, string sktno, TicketPayItem payInfo, long jlbh, out MsgInfo msgInfo, int yhje = 0)
        {
            // Same insert as the PayItem overload, but reading TicketPayItem properties and adding
            // the YHJE column. yhje defaults to 0, which binds MoneyToString(0) when that column
            // is written.
            msgInfo = null;
            int iResult = -1;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,PAYGUID");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",SKJE_BB,HL,TAXAMOUNT");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",ZLJE");
                }
                // YHJE is written on version 1.24 and later, or for the dalvaren project code on
                // this till, even on older versions. GetProjectCode is called once for the column
                // list and again for the values list.
                if (CommonUtils.CheckVersionBig("1.24")|| VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.dalvaren.ToString())
                {
                    strSql.Append(",YHJE");
                }
                strSql.Append(")");
                strSql.Append(" values (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE,:PAYGUID");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",:SKJE_BB,:HL,:TAXAMOUNT");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",:ZLJE");
                }
                if (CommonUtils.CheckVersionBig("1.24") || VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.dalvaren.ToString())
                {
                    strSql.Append(",:YHJE");
                }
                strSql.Append(")");
                // YHJE is always in the parameter object, but it is only bound when the column was
                // appended above. Every amount here goes through MoneyToString.
                param = new
                {
                    ORDERNO = orderNo,
                    SKTNO = sktno,
                    JLBH = jlbh.ToString(),
                    SKFS = payInfo.PayCode,
                    SKJE = CommonUtils.MoneyToString(payInfo.PayAmount),
                    YYJE = CommonUtils.MoneyToString(payInfo.OverflowAmount),
                    PAYGUID = payInfo.PayGuid,
                    SKJE_BB = CommonUtils.MoneyToString(payInfo.PayAmount_original),
                    HL = payInfo.Rate.ToString(),
                    TAXAMOUNT = CommonUtils.MoneyToString(payInfo.PayAmount_tax_share),
                    ZLJE = CommonUtils.MoneyToString(payInfo.ChangeAmount),
                    YHJE = CommonUtils.MoneyToString(yhje)
                };
                iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("收款方式明细保存！", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("收款方式明细保存", orderNo, e, "");
                return false;
            }
            return true;
        }
        #endregion

        #region ORDER_PAY 更新
        /// <summary>
        /// 更新ORDER_PAY表
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        public static bool UpdataORDER_PAY(IDataProvider dataProvider, string orderNo, TicketPayItem payInfo, out MsgInfo msgInfo)
        {
            // Sets YHJE on the row for this order and payment code. result becomes true only once
            // exactly one row has been updated. If the same SKFS appears twice on the order, both
            // rows are updated, iResult is 2, and the method returns false.
            bool result = false;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region ORDER_PAY
                strSql.Length = 0;
                strSql.Append(" update ORDER_PAY set YHJE=:YHJE");
                strSql.Append(" where ORDERNO =:ORDERNO AND SKFS=:SKFS");
                param = new
                {
                    ORDERNO = orderNo,
                    SKFS = payInfo.PayCode,
                    YHJE = CommonUtils.MoneyToString(payInfo.Yhje)
                };

                int iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("UpdataORDER_PAY", "订单付款信息同步错误！", "");
                    return false;
                }
                result = true;
                #endregion
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("UpdataORDER_PAY", "", e, "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 查询订单付款表
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="payCode"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryORDER_PAY(string orderNo, string payCode, out MsgInfo msgInfo)
        {
            // Checks whether at least one ORDER_PAY row exists for the order and payment code.
            // False is returned both when no row exists and when an exception occurs; only in the
            // second case is msgInfo set. The query goes through DbHelper.SelectAll with no
            // provider.
            bool result = false;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region ORDER_PAY
                strSql.Length = 0;
                strSql.Append("select ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,PAYGUID from ORDER_PAY");
                strSql.Append(" where ORDERNO =:ORDERNO AND SKFS=:SKFS");
                param = new
                {
                    ORDERNO = orderNo,
                    SKFS = payCode
                };

                DataTable dataTable = DbHelper.SelectAll(strSql.ToString(), param);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result = true;
                }
                #endregion
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("QueryORDER_PAY", "", e, "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 删除ORDER_PAY表
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <returns></returns>
        public static bool DeleteORDER_PAY(IDataProvider _dataProvider, string orderNo, PayItem payInfo, out MsgInfo msgInfo)
        {
            // An empty or null payCode leaves out the SKFS filter, so every ORDER_PAY row of the
            // order is deleted. Deleting zero rows counts as failure, and a null payInfo throws
            // inside the try and returns false.
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region ORDER_PAY
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_PAY");
                strSql.Append(" where ORDERNO =:ORDERNO");
                if (!string.IsNullOrEmpty(payInfo.payCode))
                {
                    strSql.Append(" AND SKFS=:SKFS");
                }
                param = new
                {
                    ORDERNO = orderNo,
                    SKFS = payInfo.payCode
                };

                int iResult = DbHelper.DeleteSql(_dataProvider, strSql.ToString(), param);
                if (iResult <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单同步付款", "收款方式删除失败！", "");
                    return false;
                }
                #endregion
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("订单同步付款", "", e, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 定金单支付方式保存
        /// <summary>
        /// 保存支付表ORDER_PAY_DJD
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="jlbh"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_PAY_DJD(IDataProvider dataProvider, string orderNo,string storeCode, string sktno,string djdh, long jlbh,string djdPaycode, out MsgInfo msgInfo)
        {
            // Copies the payment rows of the order djdh into ORDER_PAY_DJD under orderNo, sktno
            // and jlbh. GetOrderFlag runs before the try block and sets orderFunction, which picks
            // the source table and how ZLJE is filled.
            msgInfo = null;
            int iResult = -1;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            int orderFunction = -1;
            GetOrderFlag(storeCode, djdh, "", "", "", out orderFunction);
            try
            {
                strSql.Length = 0;
                strSql.Append("insert into ORDER_PAY_DJD(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,PAYGUID,DJDH");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",SKJE_BB,HL");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",ZLJE");
                }
                strSql.Append(")");
                // This is an INSERT … SELECT, so one call can insert several rows, one per source
                // row. SKFS, SKJE, YYJE, PAYGUID and the gated columns are copied from the source,
                // while ORDERNO, SKTNO, JLBH and DJDH come from the parameters.
                strSql.Append(" select :ORDERNO,:SKTNO,:JLBH,SKFS,SKJE,YYJE,PAYGUID,:DJDH");
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",SKJE_BB,HL");
                }
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    //订金单业务被处理掉
                    if (orderFunction != 0)
                        strSql.Append(",0");
                    else
                        strSql.Append(",ZLJE");
                }
                // orderFunction 0 reads from ORDER_PAY; any other value reads from SKTORDER_PAY.
                // In both cases the rows are selected where ORDERNO equals djdh.
                if(orderFunction == 0)
                    strSql.Append(" FROM ORDER_PAY");
                else
                    strSql.Append(" FROM SKTORDER_PAY");
                strSql.Append(" where ORDERNO=:DJDH");
                param = new
                {
                    ORDERNO = orderNo,
                    SKTNO = sktno,
                    JLBH = jlbh.ToString(),
                    DJDH = djdh,
                    PAYCODE = djdPaycode
                };
                iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Success needs at least one copied row, so a djdh with no payment rows in the
                // chosen table returns false.
                if (iResult <= 0)
                {
                    msgInfo = ErrorMsg.E2001("定金单收款方式明细保存！", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("定金单收款方式明细保存", orderNo, e, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除支付表ORDER_PAY_DJD
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DeleteORDER_PAY_DJD(IDataProvider dataProvider, string orderNo, out MsgInfo msgInfo)
        {
            // Removes every ORDER_PAY_DJD row for the order. Finding no rows to delete counts as
            // failure, so callers get false for an order that has none.
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_PAY_DJD");
                strSql.Append(" where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo
                };
                int iResult = DbHelper.DeleteSql(dataProvider, strSql.ToString(), param);
                if (iResult <= 0)
                {
                    msgInfo = ErrorMsg.E2001("定金单收款明细删除", "定金单收款明细删除失败！", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("定金单收款明细删除", orderNo, e, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 保存满抵收款方式

        /// <summary>
        /// Deletes this order's ORDER_PAY row whose SKFS equals the code from skfs with the 满抵券
        /// type. The enum's integer value is put into the SQL text rather than bound as a
        /// parameter.
        /// </summary>
        public static bool DeleteORDER_PAY_MD(IDataProvider dataProvider, string orderNo,  out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region ORDER_PAY
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_PAY");
                strSql.Append(" where ORDERNO =:ORDERNO");
                // The "=" subquery must yield one code. If skfs holds several codes of that type,
                // the statement errors, the error is caught, and false is returned.
                strSql.Append(" AND SKFS=(select code from skfs where type= "+(int)SKFSType.满抵券+")");
                param = new
                {
                    ORDERNO = orderNo
                };

                int iResult = DbHelper.DeleteSql(dataProvider, strSql.ToString(), param);
                // Zero rows deleted returns false without setting msgInfo. An order that has no
                // such row therefore gives false with a null msgInfo.
                if (iResult <= 0)
                {
                    return false;
                }
                #endregion
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("满抵收款方式", "", e, "");
                return false;
            }
            return true;
        }

        public static bool SaveORDER_PAY_MD(IDataProvider dataProvider, string orderNo, string sktno, long jlbh, int payMoney, out MsgInfo msgInfo)
        {
            // Replaces the order's single 满抵券 payment row. The old row is deleted first, and a new
            // one is inserted only when payMoney is non-zero, so payMoney 0 just clears it.
            msgInfo = null;
            int iResult = -1;
            try
            {
                // The delete's return value is not checked, so an order with no existing row still
                // goes on to the insert. msgInfo may still hold the delete's error even when this
                // method returns true.
                DeleteORDER_PAY_MD(dataProvider, orderNo, out msgInfo);
                if (payMoney != 0)
                {
                    StringBuilder strSql = new StringBuilder();
                    object param = new object();
                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_PAY(ORDERNO,SKTNO,JLBH,SKFS,SKJE,YYJE,PAYGUID)");
                    // SKFS is filled by the same skfs subquery inside the VALUES list. YYJE is
                    // fixed at "0", and PAYGUID is a new Guid in "N" format, 32 hex digits with no
                    // hyphens.
                    strSql.Append(" values (:ORDERNO,:SKTNO,:JLBH,(select code from skfs where type=" + (int)SKFSType.满抵券 + "),:SKJE,:YYJE,:PAYGUID)");
                    param = new
                    {
                        ORDERNO = orderNo,
                        SKTNO = sktno,
                        JLBH = jlbh.ToString(),
                        SKJE = CommonUtils.MoneyToString(payMoney),
                        YYJE = "0",
                        PAYGUID = Guid.NewGuid().ToString("N")
                    };
                    iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                    if (iResult != 1)
                    {
                        msgInfo = ErrorMsg.E2001("SaveORDER_PAY_MD" + orderNo, "满抵收款方式保存失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("SaveORDER_PAY_MD", orderNo ?? "", e, "");
                return false;
            }
            return true;
        }
        #endregion

        #region 同步订单（销售金额、折扣金额、优惠金额）
        /// <summary>
        /// 表POS_ORDER 更新操作
        /// </summary>
        /// <returns></returns>
        public static bool UpdataOrder_XSJE_ZKJE_YHJE_ZLJE(TicketInfo ticketInfo, out MsgInfo msgInfo, IDataProvider dataProvider = null)
        {
            // Updates only XSJE and ZLJE on POS_ORDER, then rebuilds the order's item rows and
            // item discount rows from ticketInfo.GoodsList.
            bool result = false;
            msgInfo = null;
            bool isLocalTran = false;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            #region 开启Pos事务
            // Without a provider from the caller, the method opens a POS provider and starts its
            // own transaction. isLocalTran then makes this method responsible for the commit or
            // rollback.
            if (dataProvider == null)
            {
                dataProvider = DbHelper.PosProvider();
                DbHelper.BeginTransaction(dataProvider);
                isLocalTran = true;
            }
            #endregion
            try
            {
                #region 订单表 
                strSql.Length = 0;
                strSql.Append(" update POS_ORDER set XSJE=:XSJE,ZLJE=:ZLJE ");
                strSql.Append(" where ORDERNO =:ORDERNO ");
                param = new
                {
                    XSJE = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                    ZLJE = CommonUtils.MoneyToString(ticketInfo.ChangeMoney),
                    ORDERNO = ticketInfo.OrderNo
                };

                int iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Any positive row count counts as success here, unlike UpdataOrder, which needs
                // exactly one.
                if (iResult > 0)
                {
                    result = true;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("UpdataOrder", "订单信息更新错误！", "");
                    result = false;
                }
                #endregion
                // The steps run in order: header update, delete items, save items, delete
                // discounts, save discounts. The delete results are not checked, and msgInfo holds
                // the message of the last call made. int.Parse on a non-numeric StoreCode throws
                // and is handled by the catch below.
                if (result)
                {
                    //同步退货商品
                    Delete_ORDER_ITEM(dataProvider, ticketInfo.OrderNo, "", int.Parse(ticketInfo.StoreCode), "", out msgInfo,
                        0);
                    result = SaveORDER_ITEM(dataProvider, ticketInfo.StoreCode, ticketInfo.VellavanNo,
                        ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.GoodsList, ticketInfo.Jylx, out msgInfo);
                    if (result)
                    {
                        Delete_ORDER_ITEM_DISC(dataProvider, ticketInfo.OrderNo, int.Parse(ticketInfo.StoreCode), -1, -1,
                            out msgInfo);
                        result = SaveORDER_ITEM_DISC(dataProvider, ticketInfo.VellavanNo, ticketInfo.OrderNo,
                            ticketInfo.GoodsList, out msgInfo);
                    }
                }
                // It commits only when every save succeeded. With a caller-supplied provider it
                // neither commits nor rolls back, even on false, and leaves that to the caller.
                if (isLocalTran)
                {
                    if (result)
                    {
                        DbHelper.CommitTransaction(dataProvider);
                    }
                    else
                    {
                        DbHelper.RollBackTransaction(dataProvider);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception rolls back only a transaction this method opened itself. result
                // keeps whatever value it had when the exception was thrown.
                if (isLocalTran)
                {
                    DbHelper.RollBackTransaction(dataProvider);
                }
                msgInfo = ErrorMsg.E1002("UpdataOrder", "", e, "");
                return result;
            }
            return result;
        }

        #endregion

        #region Member保存
        /// <summary>
        /// 订单会员信息同步
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveMember(IDataProvider dataProvider, int storeId, string orderNo, VipCard vip, out MsgInfo msgInfo)
        {
            // A null vip returns true without writing. This overload inserts without deleting
            // first, unlike the overload below, so each call adds another ORDER_MEM insert for the
            // order.
            bool result = false;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                if(vip == null)
                {
                    return true;
                }
                // The serialised card is stored in INFO with every space removed, including spaces
                // inside values. For example, a field holding "a b" is stored as "ab".
                string info = JsonHelper.ToJson(vip);
                info = info.Replace(" ", "");
                strSql.Append("insert into ORDER_MEM(ORDERNO,HYID,HYKTYPE,HYKNO,LJJF,INFO)");
                strSql.Append("values (:ORDERNO,:HYID,:HYKTYPE,:HYKNO,:LJJF,:INFO)");
                param = new
                {
                    ORDERNO = orderNo,
                    HYID = vip.cardId,
                    HYKTYPE = vip.cardTypeId,
                    HYKNO = vip.cardCode,
                    LJJF = vip.validCent,
                    INFO = info
                };
                int iResult = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Anything other than one inserted row gives false with a save-failure message.
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单会员操作", "会员保存失败！", "");
                    return false;
                }
                result = true;
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("订单会员操作", "", e, "");
                return result;
            }
            return result;
        }

        public static bool SaveMember(int storeId, string orderNo, string sktno, VipCard vip, out MsgInfo msgInfo, IDataProvider dataProvider = null)
        {
            // Deletes the order's member rows before anything else, then inserts the new one. A
            // null vip therefore clears the member data and still returns true.
            bool result = false;
            msgInfo = null;

            MsgInfo msgInfo_ = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            try
            {
                #region 先删除会员信息
                // DeleteMember is called without dataProvider, and its result and msgInfo_ are not
                // checked. The insert goes ahead whatever the delete returned.
                DeleteMember(storeId, orderNo, out msgInfo_);
                #endregion
                if (vip == null)
                {
                    return true;
                }
                string info = JsonHelper.ToJson(vip);
                info = info.Replace(" ", "");
                strSql.Append("insert into ORDER_MEM(ORDERNO,HYID,HYKTYPE,HYKNO,LJJF,INFO");
                // The MOBILE column is written only for the qualenor project code on this till.
                // The column list and values list checks must stay paired.
                if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.qualenor.ToString())
                {
                    strSql.Append(",MOBILE");
                }
                strSql.Append(")");
                strSql.Append("values (:ORDERNO,:HYID,:HYKTYPE,:HYKNO,:LJJF,:INFO");
                if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.qualenor.ToString())
                {
                    strSql.Append(",:MOBILE");
                }
                strSql.Append(")");
                // MOBILE is always in the parameter object, but it is only bound when the
                // project-code check above added the column.
                param = new
                {
                    ORDERNO = orderNo,
                    HYID = vip.cardId,
                    HYKTYPE = vip.cardTypeId,
                    HYKNO = vip.cardCode,
                    LJJF = vip.validCent,
                    INFO = info,
                    MOBILE = vip.mobile
                };
                // With a dataProvider argument the insert runs on it, in the caller's transaction.
                // Without one it goes through InsertOrUpdateSqlWithTran.
                int iResult = dataProvider != null
                    ? DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param)
                    : DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);
                // Anything other than one inserted row, on either insert path, returns false with
                // a save-failure message.
                if (iResult != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单会员操作", "会员保存失败！", "");
                    return false;
                }
                result = true;
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("订单会员操作", "", e, "");
                return result;
            }
            return result;
        }
        #endregion
    }
}
