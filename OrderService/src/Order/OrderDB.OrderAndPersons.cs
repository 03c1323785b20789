/*
 * Reads and writes the rows of one order through DbHelper. Two readers turn an order's delivery
 * rows and its per-goods payment rows into DELIVERYITEM and GoodsPamentData lists, and a flag
 * picks which of two tables they read. SavePOS_ORDER builds one POS_ORDER insert whose columns
 * depend on the till configuration, the order function and version checks. The other methods find
 * the highest ticket index of an order and insert, check or delete ORDER_PERSON rows. Writers run
 * on the IDataProvider the caller passes in. SaveOrder_Person first asks CheckOrder_Person, which
 * reads GetOrderSalerList, so a ticket index that already has a person is not inserted again.
 */
using BaseService.Common;
using BaseService.Common.DB;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using OrderService.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// 获取配送信息
        /// </summary>
        /// <param name="storeId">店铺ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="msgInfo">返回信息</param>
        /// <param name="flag">1-报表</param>
        /// <returns></returns>
        public static List<DELIVERYITEM> GetDELIVERYList(int storeId, string orderNo,
            out MsgInfo msgInfo, int flag = -1)
        {
            // list stays null unless rows are found, so callers get null for a failed version
            // check, an empty result or an exception, and a non-empty list otherwise.
            List<DELIVERYITEM> list = null;
            // Every return path leaves msgInfo null, so the caller can only see a failure as a
            // null list.
            msgInfo = null;

            // When CheckVersionBig("1.21") fails, the method returns null before any SQL runs.
            if (!CommonService.Utils.Common.CommonUtils.CheckVersionBig("1.21"))
            {
                return list;
            }

            StringBuilder str = new StringBuilder();
            object param = new object();
            try
            {
                str.Append(@"select A.ORDERNO,A.FDBH,A.ORDERNO_ORIGINAL,A.FDBH_ORIGINAL");
                str.Append(@",A.SHRQ,A.CKBM,A.SHFS,A.SHLX,A.SHQY1,A.SHQY2,A.SHQY3,A.SHFY,A.PHONE,A.NAME,A.ADDRESS,A.AZQYID,A.SHQYID,A.BZ,A.SHSDID,A.AZFSID,A.BJ_DT,A.FLOOR,B.QYMC");

                // flag == 1 reads SKTPOS_ORDER_DELIVERY. Any other value, including the default
                // -1, reads POS_ORDER_DELIVERY. The columns, join and filter are the same for
                // both.
                if (flag == 1)
                {
                    //报表查询
                    str.Append(" from SKTPOS_ORDER_DELIVERY A");
                }
                else
                {
                    str.Append(" from POS_ORDER_DELIVERY A");
                }

                // This is an inner join to SHQY on B.JLBH = A.SHQYID. A delivery row whose SHQYID
                // has no SHQY row is dropped, and QYMC supplies shqyName.
                str.Append(" , SHQY B");

                str.Append(" where A.ORDERNO =:ORDERNO and A.FDBH=:FDBH and B.JLBH=A.SHQYID");
                // The anonymous object's property names match the :ORDERNO and :FDBH placeholders.
                param = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                };
                DataTable dt = DbHelper.SelectAll(str.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<DELIVERYITEM>();

                    // Each joined row becomes one DELIVERYITEM in query order. A.ORDERNO and
                    // A.FDBH are selected but not copied into the item.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DELIVERYITEM delivery = new DELIVERYITEM();
                        delivery.originalOrderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO_ORIGINAL"]);
                        // FDBH_ORIGINAL is the only column read as an int. Everything else,
                        // including SHFY, BJ_DT and FLOOR, is kept as a string.
                        delivery.originalStoreId = DbUtils.GetInt(dt.Rows[i]["FDBH_ORIGINAL"]);
                        delivery.shrq = DbUtils.GetString(dt.Rows[i]["SHRQ"]);
                        delivery.ckbm = DbUtils.GetString(dt.Rows[i]["CKBM"]);
                        delivery.shfs = DbUtils.GetString(dt.Rows[i]["SHFS"]);
                        delivery.shlx = DbUtils.GetString(dt.Rows[i]["SHLX"]);
                        delivery.shqy1 = DbUtils.GetString(dt.Rows[i]["SHQY1"]);
                        delivery.shqy2 = DbUtils.GetString(dt.Rows[i]["SHQY2"]);
                        delivery.shqy3 = DbUtils.GetString(dt.Rows[i]["SHQY3"]);
                        delivery.shfy = DbUtils.GetString(dt.Rows[i]["SHFY"]);

                        delivery.phone = DbUtils.GetString(dt.Rows[i]["PHONE"]);
                        delivery.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        delivery.address = DbUtils.GetString(dt.Rows[i]["ADDRESS"]);
                        delivery.azqyId = DbUtils.GetString(dt.Rows[i]["AZQYID"]);
                        delivery.shqyId = DbUtils.GetString(dt.Rows[i]["SHQYID"]);
                        delivery.shqyName = DbUtils.GetString(dt.Rows[i]["QYMC"]);
                        delivery.azfs = DbUtils.GetString(dt.Rows[i]["AZFSID"]);
                        delivery.shsd = DbUtils.GetString(dt.Rows[i]["SHSDID"]);
                        delivery.hasElevator = DbUtils.GetString(dt.Rows[i]["BJ_DT"]);
                        delivery.floor = DbUtils.GetString(dt.Rows[i]["FLOOR"]);
                        delivery.bz = DbUtils.GetString(dt.Rows[i]["BZ"]);

                        list.Add(delivery);
                    }
                }
                else
                {
                    // With no matching rows, ErrorMsg.E2001 is called and null is returned, just
                    // as when the version check fails.
                    ErrorMsg.E2001("配送信息没有查到", "配送信息没有查到!", "");
                    return list;
                }
            }
            catch (Exception ex)
            {
                // The order number goes into the log text. The caller still only receives null.
                LogHelper.Error("订单" + orderNo + "配送信息查找异常！", ex);
                ErrorMsg.E2001("获取配送", "配送信息查找异常!", "");
                return list;
            }
            return list;
        }

        /// <summary>
        /// 获取商品分摊收款方式:GoodsPamentData
        /// </summary>
        /// <param name="storeId">店铺ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="msgInfo">返回信息</param>
        /// <param name="flag">1-报表</param>
        /// <returns></returns>
        public static List<GoodsPamentData> GetGoodsPamentDataList(int storeId, string orderNo,
            out MsgInfo msgInfo, int flag = -1)
        {
            // This follows the same contract as GetDELIVERYList: a null list for no rows or an
            // exception, with msgInfo always left null.
            List<GoodsPamentData> list = null;
            msgInfo = null;

            StringBuilder str = new StringBuilder();
            object param = new object();
            try
            {
                str.Append(@"select ORDERNO,SKTNO,JLBH,INX,TCKT_INX,SKFS,SKJE,SP_ID,GUID,DEPTID,YQBL");

                // flag == 1 reads SKTORDER_ITEM_PAY. Any other value reads ORDER_ITEM_PAY.
                if (flag == 1)
                {
                    str.Append(" from SKTORDER_ITEM_PAY ");
                }
                else
                {
                    str.Append(" from ORDER_ITEM_PAY ");
                }

                // The filter is only ORDERNO. FDBH is in the parameter object but has no
                // placeholder, so rows of every store sharing this order number are returned.
                str.Append(" where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                };
                DataTable dt = DbHelper.SelectAll(str.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<GoodsPamentData>();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        GoodsPamentData pay = new GoodsPamentData();
                        // ORDERNO, SKTNO, JLBH and YQBL are selected but not mapped. SKFS lands in
                        // Id, and SKJE is read with GetMoney instead of GetInt.
                        pay.Inx = DbUtils.GetInt(dt.Rows[i]["INX"]);
                        pay.TckInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);
                        pay.Id = DbUtils.GetInt(dt.Rows[i]["SKFS"]);
                        pay.Skje = DbUtils.GetMoney(dt.Rows[i]["SKJE"]);
                        pay.GoodsId = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);
                        pay.GoodsGuid = DbUtils.GetString(dt.Rows[i]["GUID"]);
                        pay.DeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);

                        list.Add(pay);
                    }
                }
                else
                {
                    // With no rows, E2001 is raised and null returned.
                    ErrorMsg.E2001("收款方式分摊到商品没有查到", "收款方式分摊到商品信息没有查到!", "");
                    return list;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged with the order number and null is returned.
                LogHelper.Error("订单" + orderNo + "收款方式分摊到商品信息查找异常！", ex);
                ErrorMsg.E2001("获取收款方式分摊到商品", "收款方式分摊到商品信息查找异常!", "");
                return list;
            }
            return list;
        }

        /// <summary>
        /// 插入POS_ORDER
        /// </summary>
        /// <param name="_dataProvider">_dataProvider</param>
        /// <param name="ticketInfo">ticketInfo</param>
        /// <param name="msgInfo">msgInfo</param>
        /// <returns></returns>
        public static bool SavePOS_ORDER(IDataProvider _dataProvider, TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int insertNum = -1;
            StringBuilder strSql = new StringBuilder();
            CommonService.PubData.VELLAVAN Vellavan;
            // Loads the till configuration by VellavanNo and StoreCode. msgInfo may be set here
            // and is overwritten by any later failure.
            VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out Vellavan, out msgInfo, 0);
            // Without a till configuration the method returns false before building any SQL.
            if (Vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            // bj_freetax becomes 1 only when permit_freetax is 1. BJ_FREETAX is only inserted
            // under that same condition, so 0 is never written.
            int bj_freetax = 0;
            if (Vellavan.permit_freetax == 1)
            {
                bj_freetax = 1;
            }

            DateTime vellavanDzrq;
            // The date from RCL_DB for this till feeds JZRQ or PREJZRQ. It is also the fallback
            // for DZRQ.
            vellavanDzrq = RCL_DB.GetJZRQByRCL(ticketInfo.VellavanNo, ticketInfo.StoreCode);
            DateTime jzrq;
            // If ticketInfo.Dzrq is empty, jzrq takes the till date; otherwise the string is
            // parsed. jzrq is what goes into DZRQ, not JZRQ.
            if (string.IsNullOrEmpty(ticketInfo.Dzrq))
            {
                jzrq = vellavanDzrq;
            }
            else
            {
                jzrq = CommonUtils.StringToDateTime(ticketInfo.Dzrq);
            }
            object param = new object();
            try
            {
                // The column list and the values list are built in parallel. Each optional column
                // appended here needs a placeholder at the same position under the same condition
                // below, or the insert no longer lines up.
                strSql.Append(@"insert into POS_ORDER(ORDERNO,FDBH,SKTNO,DDLY,DDGN,JYLX,STATUS,KSSJ,SMG_HYID,SKY,OLDORDERNO,SKTNO_OLD,JLBH_OLD");
                if (Vellavan.permit_freetax == 1)
                {
                    strSql.Append(",BJ_FREETAX");
                }
                // TABLEID and DINNERS are only added when permit_cy is 0. Their values come from
                // TableId and MealsCount.
                if (Vellavan.permit_cy == 0)
                {
                     strSql.Append(",TABLEID,DINNERS");
                }
             
                strSql.Append(",XSJE,XFJLID,JLBH");

                strSql.Append(",JYJF");

                strSql.Append(",JSSJ");

                // Both branches add the JZRQ column. The Presale branch first replaces
                // vellavanDzrq with the date part of Oldjzrq when that is set, so the time of day
                // is dropped.
                if (!(ticketInfo.OrderFunction == (int)OrderFunction.Presale))
                {
                    strSql.Append(",JZRQ");
                }
                else if (ticketInfo.OrderFunction == (int)OrderFunction.Presale)
                {
                    //退货真实交易日期
                    if (!string.IsNullOrEmpty(ticketInfo.Oldjzrq))
                    {
                        // Convert.ToDateTime throws on text it cannot parse. That lands in the
                        // catch below and the method returns false with E1002.
                        vellavanDzrq = Convert.ToDateTime(ticketInfo.Oldjzrq).Date;
                    }
                    strSql.Append(",JZRQ");

                }
                // TJSJ and DZRQ are each added only when their CheckVersionBig call passes. These
                // calls are repeated for the values list and must give the same answer both times.
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",TJSJ");
                }
                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    strSql.Append(",DZRQ");
                }

                // The placeholders mirror the column list above, in the same order.
                strSql.Append(")values (:ORDERNO,:FDBH,:SKTNO,:DDLY,:DDGN,:JYLX,:STATUS,:KSSJ,:SMG_HYID,:SKY,:OLDORDERNO,:SKTNO_OLD,:JLBH_OLD");
                if (Vellavan.permit_freetax == 1)
                {
                    strSql.Append(",:BJ_FREETAX");
                }
                if (Vellavan.permit_cy == 0)
                {
                    strSql.Append(",:TABLEID,:DINNERS");
                }
                
                strSql.Append(",:XSJE,:XFJLID,:JLBH ");

                strSql.Append(",:JYJF");

                strSql.Append(",:JSSJ");

                // Non-Presale orders bind :JZRQ. Presale orders bind :PREJZRQ into the JZRQ
                // column.
                if (!(ticketInfo.OrderFunction == (int)OrderFunction.Presale))
                {
                    strSql.Append(",:JZRQ");
                }
                else if (ticketInfo.OrderFunction == (int)OrderFunction.Presale)
                {
                    //退货真实交易日期
                    if (!string.IsNullOrEmpty(ticketInfo.Oldjzrq))
                    {
                        // This repeats the assignment made while building the column list, so
                        // vellavanDzrq has the same value either way.
                        vellavanDzrq = Convert.ToDateTime(ticketInfo.Oldjzrq).Date;
                    }
                    // This is the placeholder name used for function 4. Its value is the same
                    // vellavanDzrq as :JZRQ.
                    strSql.Append(",:PREJZRQ");

                }

                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strSql.Append(",:TJSJ");
                }
                if (CommonUtils.CheckVersionBig("1.07"))
                {
                    strSql.Append(",:DZRQ");
                }
                strSql.Append(")");

                // The object holds every value that could be needed, and only the placeholders
                // present in the SQL draw from it. PHONE has no placeholder in this statement.
                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    DDLY = ticketInfo.Ddly,
                    JYLX = ticketInfo.Jylx,
                    STATUS = ticketInfo.Status, //订单状态:未提交0,提交1,挂起2,完成3 ,初始化订单30,预约订单-40,退货4,未完成5,退货未完成51,换货1,作废6,作废未完成61,换货未完成11,收本订单7(收本的挂起订单)
                    DDGN = ticketInfo.OrderFunction,
                    KSSJ = ticketInfo.KSSJ,
                    SMG_HYID = ticketInfo.SMG_hyid,
                    SKY = ticketInfo.SKYInfo.PersonId,
                    OLDORDERNO = ticketInfo.OldOrderNo,
                    SKTNO_OLD = ticketInfo.OldVellavanNo,
                    JLBH_OLD = ticketInfo.OldJlbh.ToString(),
                    BJ_FREETAX = bj_freetax,
                    XSJE = CommonUtils.MoneyToString(ticketInfo.SaleMoney), //销售金额
                    XFJLID = ticketInfo.CrmServiceBillId,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    JYJF = ticketInfo.Jyjf.ToString(),
                    PHONE = ticketInfo.Phone,
                    JSSJ = DateTime.Now, //记录流水生成的时间
                    JZRQ = vellavanDzrq, //这个日期是交易日期(退货就为原单交易日期.)
                    PREJZRQ = vellavanDzrq,
                    DZRQ = jzrq, //订单对账日期
                    TJSJ = ticketInfo.TJSJ, //正式提交订单日期
                    TableId = ticketInfo.TableId, //扫码点餐订单台号
                    Dinners = ticketInfo.MealsCount, //扫码点餐就餐人数
                };
                // Exactly one affected row counts as success. Any other count gives E2001 and
                // false, and an exception gives E1002 and false.
                insertNum = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), param);
                if (!(insertNum == 1))
                {
                    msgInfo = ErrorMsg.E2001("POS_ORDER", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("POS_ORDER", "保存失败", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取当前订单最大小票号
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <param name="tckt_inx">最大小票号</param>
        /// <param name="msgInfo">GreetingInfo.FAILED返回信息</param>
        /// <returns>true:查询成功,false:查询失败</returns>
        public static bool GetMaxOrderTckInx(string orderNo, out int tckt_inx, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // tckt_inx is 0 whenever no value is read, including an order without ORDER_ITEM rows.
            tckt_inx = 0;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                // max() over no rows still returns one row with a NULL TCKT_INX. The empty-string
                // check below keeps 0 when GetString turns that into an empty string.
                strSql.Append(@"select max(TCKT_INX) as TCKT_INX from ORDER_ITEM WHERE ORDERNO=:ORDERNO ");

                param = new
                {
                    ORDERNO = orderNo
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string tckt_inx_max = DbUtils.GetString(dt.Rows[0]["TCKT_INX"]);
                    if (!string.IsNullOrEmpty(tckt_inx_max))
                    {
                        // int.Parse throws on text that is not an integer. The catch then returns
                        // false with tckt_inx at 0.
                        tckt_inx = int.Parse(tckt_inx_max);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure only the log is written, and msgInfo stays null.
                LogHelper.Error("GetMaxOrderTckInx", "取最大小票号失败", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取当前订单最大小票号
        /// </summary>
        /// <param name="ticketInfo">销售流水信息</param>
        /// <param name="tckt_inx">最大小票号</param>
        /// <param name="msgInfo">GreetingInfo.FAILED返回信息</param>
        /// <returns>true:查询成功,false:查询失败</returns>
        public static bool GetMaxOrderTckInx(TicketInfo ticketInfo, out int tckt_inx, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // This starts at -1, so a null or empty GoodsList returns true with -1, unlike the 0
            // of the string overload. Example: SubTicktInx values 1, 3 and 2 give 3.
            tckt_inx = -1;
            if (ticketInfo.GoodsList == null)
            {
                return true;
            }
            foreach (Goods good in ticketInfo.GoodsList)
            {
                if (good.SubTicktInx > tckt_inx)
                {
                    tckt_inx = good.SubTicktInx;
                }
            }
            return true;
        }


        /// <summary>
        /// 保存订单营业员
        /// </summary>
        /// <param name="dataProvider">DataProvider</param>
        /// <param name="storeId">店铺ID</param>
        /// <param name="sktno">款台号</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="yyyid">营业员ID</param>        
        /// <param name="tickInx">小票号</param>
        /// <param name="deptid">营业员部门ID</param>
        /// <param name="jlbh">销售流水记录标号</param>
        /// <param name="msgInfo">GreetingInfo.FAILED返回信息</param>
        /// <returns>true:保存成功,false:保存失败</returns>
        public static bool SaveOrder_Person(IDataProvider dataProvider, int storeId,
            string sktno, string orderNo, int yyyid, int tickInx, int deptid, int jlbh, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // If a person already exists for this ticket index, this returns true without
            // inserting. If the check itself failed, its msgInfo stays set while the insert goes
            // ahead.
            if (CheckOrder_Person(storeId, orderNo, yyyid, tickInx, deptid, out msgInfo))
            {
                return true;
            }
            int insertNum = -1;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                strSql.Append("insert into ORDER_PERSON(ORDERNO,SKTNO,JLBH,TCKT_INX,YYY,DEPTID)");
                strSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                // storeId is used only by the check and is not written to ORDER_PERSON.
                param = new
                {
                    ORDERNO = orderNo,
                    JLBH = jlbh,
                    SKTNO = sktno,
                    TCKT_INX = tickInx,
                    YYY = yyyid,
                    DEPTID = deptid,
                };
                insertNum = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), param);
                // Exactly one inserted row counts as success. Otherwise E2001 is returned with
                // false.
                if (!(insertNum == 1))
                {
                    msgInfo = ErrorMsg.E2001("ORDER_PERSON", "保存失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported through E1002 with no text of their own.
                msgInfo = ErrorMsg.E1002("ORDER_PERSON", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查订单营业员是否已存在
        /// </summary>
        /// <param name="storeId">店铺ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="yyyid">营业员ID</param>        
        /// <param name="tickInx">小票号</param>
        /// <param name="deptid">营业员部门ID</param>
        /// <param name="msgInfo">GreetingInfo.FAILED返回信息</param>
        /// <returns>true:已存在,false:不存在</returns>
        public static bool CheckOrder_Person(int storeId, string orderNo, int yyyid,
            int tickInx, int deptid, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                // An empty or null saler list means nothing exists yet, so the method returns
                // false.
                List<ShopEmployeeInfo> shopEmployeeInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, 0, 0);
                if (shopEmployeeInfoList == null || !(shopEmployeeInfoList.Count > 0))
                {
                    return false;
                }
                // Only TicktInx is compared. yyyid and deptid play no part, so a different person
                // on the same ticket index still counts as existing.
                foreach (ShopEmployeeInfo salerInfo in shopEmployeeInfoList)
                {
                    if (salerInfo.TicktInx == tickInx)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the method returns false, the same as "not found", so
                // SaveOrder_Person goes on to insert.
                msgInfo = ErrorMsg.E1002("CheckOrder_Person", "", ex, "");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Deletes every ORDER_PERSON row for orderNo. storeId is not used in the statement, and
        /// the delete runs on the caller's provider.
        /// </summary>
        public static bool Delete_Order_Person(IDataProvider _dataProvider, int storeId, string orderNo,
            out MsgInfo msgInfo)
        {
            bool deleteResult = false;

            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object param = null;
            //先删除订单营业员
            try
            {
                // This clears the builder before appending the statement.
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_PERSON where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo,
                };

                // Zero deleted rows count as failure, so an order with no person rows returns
                // false with E2001.
                int deleteNum = DbHelper.DeleteSql(_dataProvider, strSql.ToString(), param);
                if (!(deleteNum > 0))
                {
                    msgInfo = ErrorMsg.E2001("订单营业员操作", "订单营业员删除失败！", "");
                    return false;
                }
                deleteResult = true;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单营业员删除操作", "", ex, "");
                return deleteResult;
            }

            return deleteResult;
        }

        /// <summary>
        /// 保存订单营业员列表
        /// </summary>
        /// <param name="_dataProvider">_dataProvider</param>
        /// <param name="SalerInfoList">营业员列表</param>
        /// <param name="msgInfo">msgInfo</param>
        /// <returns></returns>

        public static bool SaveOrder_PersonList(IDataProvider _dataProvider, int storeId, string sktno, string orderNo, long jlbh
            , List<ShopEmployeeInfo> SalerInfoList, out MsgInfo msgInfo)
        {
            // Inserts one ORDER_PERSON row per entry of SalerInfoList. Unlike SaveOrder_Person,
            // nothing is checked for existing rows first.
            msgInfo = null;
            int insertNum = -1;
            StringBuilder strSql = new StringBuilder();
            object param = new object();
            try
            {
                //插入订单营业员
                foreach (ShopEmployeeInfo saleinfo in SalerInfoList)
                {
                    // The same SQL is rebuilt each pass; only the parameter values change per
                    // entry.
                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_PERSON(ORDERNO,SKTNO,JLBH,TCKT_INX,YYY,DEPTID)");
                    strSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                    // jlbh is passed as a string. TCKT_INX, YYY and DEPTID come from each entry's
                    // TicktInx, PersonId and PersonDeptId.
                    param = new
                    {
                        ORDERNO = orderNo,
                        JLBH = jlbh.ToString(),
                        SKTNO = sktno,
                        TCKT_INX = saleinfo.TicktInx,
                        YYY = saleinfo.PersonId,
                        DEPTID = saleinfo.PersonDeptId,
                    };
                    insertNum = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), param);
                    // The loop stops at the first insert that does not affect exactly one row.
                    // Rows already inserted stay in the caller's provider, and the caller must
                    // deal with them.
                    if (!(insertNum == 1))
                    {
                        msgInfo = ErrorMsg.E2001("保存失败！");
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ORDER_PERSON", "", ex, "");
                return false;
            }

            return true;
        }

    }
}
