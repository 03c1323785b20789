/*
 * Answers order queries from the database: delivery and pick-up details, the store data for a
 * temporary order, a paged list of one member's order numbers, and the amount still payable. Each
 * query is built in a StringBuilder with named parameters, run through DbHelper.SelectAll, and its
 * first row, or every row for the list, is mapped with DbUtils getters. The delivery lookups share
 * one rule on the delivery type: values of 0 and above are read from the delivery tables joined
 * with PSFSDEF, -1 means pick-up, and anything lower means buying in store. Store-level lists come
 * from CommonProcSmg, and each method wraps its queries in a try block and, on an exception,
 * returns what it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using OrderService.Common;
using OrderService.Data;
using static OrderService.Data.SMG_Data;
using static OrderService.Data.SMG_DataReqAndRes;

namespace OrderService.OrderQuery
{
    /// <summary>
    /// 订单查询业务类，提供查找订单的方法
    /// </summary>
    public class OrderQueryProc_SMG
    {
        #region 获取订单10[订单查询]
        /// <summary>
        /// 查找订单配送信息
        /// </summary>
        /// <param name="storeCode">分店code</param>  
        /// <param name="orderNo">订单号码</param>
        /// <returns>成功返回信息，失败返回NULL</returns>
        public static R_DeliveryInfo GetOrderDelivery(string storeCode, string orderNo)
        {
            // Stays null when the order has no delivery row or its delivery type has no PSFSDEF
            // entry, because all three tables are inner-joined.
            R_DeliveryInfo deliveryInfo = null;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                sb.Length = 0;
                sb.Append(" SELECT A.USERID HYID,A.USERNAME,A.USERPHONE,A.RECVUSERNAME,A.RECVPHONE,A.RECVADDRESS,A.DISTRICTCODE,A.DISTRICTNAME,C.DELIVERYTYPE,B.NAME");
                // POS_ORDER supplies the delivery type and PSFSDEF its name through SHLX; only the
                // order number filters the rows.
                sb.Append(" from ORDER_DELIVERY A,PSFSDEF B,POS_ORDER C");
                sb.Append(" WHERE A.ORDERNO=:ORDERNO");
                sb.Append(" AND C.DELIVERYTYPE = B.SHLX");
                sb.Append(" AND A.ORDERNO = C.ORDERNO");
                param = new
                {
                    ORDERNO = orderNo
                };
                DataTable dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                // Only the first row is mapped; any further joined rows are ignored.
                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    deliveryInfo = new R_DeliveryInfo();
                    deliveryInfo.userId = DbUtils.GetString(dtCurrent.Rows[0]["HYID"]);
                    deliveryInfo.userName = DbUtils.GetString(dtCurrent.Rows[0]["USERNAME"]);
                    deliveryInfo.userMphone = DbUtils.GetString(dtCurrent.Rows[0]["USERPHONE"]);
                    deliveryInfo.recvUserName = DbUtils.GetString(dtCurrent.Rows[0]["RECVUSERNAME"]);
                    deliveryInfo.recvMphone = DbUtils.GetString(dtCurrent.Rows[0]["RECVPHONE"]);
                    deliveryInfo.recvAddress = DbUtils.GetString(dtCurrent.Rows[0]["RECVADDRESS"]);
                    deliveryInfo.districtCode = DbUtils.GetString(dtCurrent.Rows[0]["DISTRICTCODE"]);
                    deliveryInfo.districtName = DbUtils.GetString(dtCurrent.Rows[0]["DISTRICTNAME"]);
                    deliveryInfo.deliveryType = DbUtils.GetInt(dtCurrent.Rows[0]["DELIVERYTYPE"]);
                    deliveryInfo.deliveryTypeName = DbUtils.GetString(dtCurrent.Rows[0]["NAME"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单配送信息查找异常！", ex);
                return deliveryInfo;
            }
            return deliveryInfo;
        }


        #region 获取临时订单信息（订单全信息）
        /// <summary>
        /// Fills a temporary order with the store name, the self-pickup sign, payment methods,
        /// pickup points and delivery types, each looked up by order.storeId through CommonProcSmg.
        /// </summary>
        public static void GetTempOrderinfo(R_TempOrderDetalInfo order)
        {
            if (order == null)
            {
                return;
            }
            try
            {
                //查询分店信息
                MDDY_CFG mddy_cfgInfo = CommonProcSmg.GetMDDY_CFG(order.storeId);
                // A missing store configuration, or one with no till number, ends the method with
                // the order left as it was, so none of the lists are filled.
                if (mddy_cfgInfo == null || string.IsNullOrEmpty(mddy_cfgInfo.sktno))
                {
                    return;
                }
                order.storeName = mddy_cfgInfo.mdmc;
                order.selfInfoSign = mddy_cfgInfo.ZTXXBJ;

                order.payList = CommonProcSmg.GetSKFSList(order.storeId);

                order.selfShopInfoList = CommonProcSmg.GetSelfShopInfoList(order.storeId);

                order.deliveryTypeList = CommonProcSmg.GetDeliveryTypeInfoList(order.storeId);

            }
            catch (Exception ex)
            {
                // Exceptions are logged at info level with the message only; fields assigned
                // before the failure stay set on the order.
                LogHelper.Info("GetTempOrderinfo", "查找异常", ex.Message);

            }
            #endregion
        }


        /// <summary>
        /// 查找订单备注、配送和自提信息
        /// </summary>
        /// <param name="storeCode">分店code</param>  
        /// <param name="orderNo">订单号码</param>
        public static void GetOrderOther(string storeCode, string orderNo, out string orderBZ, out R_DeliveryInfo orderDeliveryInfo, out SelfShopInfo selfShopInfo)
        {
            // These are the values callers get when nothing is found: an empty remark, no delivery
            // info and no pickup point.
            orderBZ = "";
            orderDeliveryInfo = null;
            selfShopInfo = null;
            int selfShopId = -1;
            // -2 is the starting value so that an order with no POS_ORDER row falls to the last
            // branch and is reported as buying in store, not as pick-up.
            int deliveryType = -2;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                sb.Length = 0;
                sb.Append(" SELECT DELIVERYTYPE,ZTDID,DDYF,BZ");
                sb.Append(" from POS_ORDER ");
                sb.Append(" WHERE ORDERNO=:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo
                };
                DataTable dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    selfShopId = DbUtils.GetInt(dtCurrent.Rows[0]["ZTDID"]);
                    deliveryType = DbUtils.GetInt(dtCurrent.Rows[0]["DELIVERYTYPE"]);
                    orderBZ = DbUtils.GetString(dtCurrent.Rows[0]["BZ"]);
                }
                // Types of 0 and above have delivery rows; for example type 2 is read from
                // ORDER_DELIVERY together with the PSFSDEF row whose SHLX is 2.
                if (deliveryType > -1)
                {
                    sb.Length = 0;
                    sb.Append(" SELECT A.USERID HYID,A.USERNAME,A.USERPHONE,A.RECVUSERNAME,A.RECVPHONE,A.RECVADDRESS,A.DISTRICTCODE,A.DISTRICTNAME,B.NAME");
                    sb.Append(" from ORDER_DELIVERY A,PSFSDEF B");
                    sb.Append(" WHERE A.ORDERNO=:ORDERNO");
                    // The type read above is bound as a parameter instead of being joined from
                    // POS_ORDER, and PSFSDEF is matched only by that type, so the row pairs the
                    // order's delivery data with the type's name.
                    sb.Append(" AND B.SHLX=:DELIVERYTYPE");
                    param = new
                    {
                        ORDERNO = orderNo,
                        DELIVERYTYPE = deliveryType
                    };
                    dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                    // If no delivery row matches, orderDeliveryInfo stays null even though the
                    // order has a delivery type.
                    if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                    {
                        orderDeliveryInfo = new R_DeliveryInfo();
                        orderDeliveryInfo.userId = DbUtils.GetString(dtCurrent.Rows[0]["HYID"]);
                        orderDeliveryInfo.userName = DbUtils.GetString(dtCurrent.Rows[0]["USERNAME"]);
                        orderDeliveryInfo.userMphone = DbUtils.GetString(dtCurrent.Rows[0]["USERPHONE"]);
                        orderDeliveryInfo.recvUserName = DbUtils.GetString(dtCurrent.Rows[0]["RECVUSERNAME"]);
                        orderDeliveryInfo.recvMphone = DbUtils.GetString(dtCurrent.Rows[0]["RECVPHONE"]);
                        orderDeliveryInfo.recvAddress = DbUtils.GetString(dtCurrent.Rows[0]["RECVADDRESS"]);
                        orderDeliveryInfo.districtCode = DbUtils.GetString(dtCurrent.Rows[0]["DISTRICTCODE"]);
                        orderDeliveryInfo.districtName = DbUtils.GetString(dtCurrent.Rows[0]["DISTRICTNAME"]);
                        orderDeliveryInfo.deliveryType = deliveryType;
                        orderDeliveryInfo.deliveryTypeName = DbUtils.GetString(dtCurrent.Rows[0]["NAME"]);
                    }
                }
                else if (deliveryType == -1)
                {
                    orderDeliveryInfo = new R_DeliveryInfo();
                    orderDeliveryInfo.deliveryType = deliveryType;
                    orderDeliveryInfo.deliveryTypeName = "自提";
                }
                else
                {
                    orderDeliveryInfo = new R_DeliveryInfo();
                    orderDeliveryInfo.deliveryType = deliveryType;
                    orderDeliveryInfo.deliveryTypeName = "到店购买";
                }
                // A pickup id of -1 or below means none; otherwise the store's pickup list is
                // scanned for an entry whose string id equals the number, so ZTDID 7 matches id
                // "7" but not "07".
                if (selfShopId > -1)
                {
                    List<SelfShopInfo> modelList = CommonProcSmg.GetSelfShopInfoList(storeCode);
                    if (modelList != null)
                    {
                        foreach (var item in modelList)
                        {
                            if (item.id == selfShopId.ToString())
                            {
                                selfShopInfo = new SelfShopInfo();
                                selfShopInfo = item;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the out values keep what was assigned before it, so orderBZ may
                // already be set while the delivery info is still null.
                LogHelper.Error("订单其他信息查找异常！", ex);
                return;
            }
            return;
        }

        /// <summary>
        /// 查找订单其他信息(配送、自提信息)
        /// </summary>
        /// <param name="ticketInfo">订单小票数据</param>  
        /// <param name="flag">0非实体单，1实体单</param>    
        /// <returns>成功返回信息，失败返回NULL</returns>
        public static void GetOrder_DeliveryInfo_SelfShopInfo(TicketInfo ticketInfo,
            out R_DeliveryInfo orderDeliveryInfo, out SelfShopInfo selfShopInfo, int flag = 0)
        {
            // Follows the same branches as GetOrderOther, but the delivery type, pickup id, order
            // number and store code all come from ticketInfo, so POS_ORDER is not read.
            orderDeliveryInfo = null;
            selfShopInfo = null;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                if (ticketInfo.DeliveryType > -1)
                {
                    sb.Length = 0;
                    sb.Append(" SELECT A.USERID HYID,A.USERNAME,A.USERPHONE,A.RECVUSERNAME,A.RECVPHONE,A.RECVADDRESS,A.DISTRICTCODE,A.DISTRICTNAME,B.NAME");
                    // flag 1 reads SKTORDER_DELIVERY; any other value reads ORDER_DELIVERY.
                    if (flag == 1)
                    {
                        sb.Append(" from SKTORDER_DELIVERY A,PSFSDEF B");
                    }
                    else
                    {
                        sb.Append(" from ORDER_DELIVERY A,PSFSDEF B");
                    }

                    sb.Append(" WHERE A.ORDERNO=:ORDERNO");
                    sb.Append(" AND B.SHLX=:DELIVERYTYPE");
                    param = new
                    {
                        ORDERNO = ticketInfo.OrderNo,
                        DELIVERYTYPE = ticketInfo.DeliveryType
                    };
                    DataTable dtDelivery = DbHelper.SelectAll(sb.ToString(), param);
                    // A null orderDeliveryInfo after this means no delivery row exists for that
                    // order and type.
                    if (dtDelivery != null && dtDelivery.Rows.Count > 0)
                    {
                        orderDeliveryInfo = new R_DeliveryInfo();
                        orderDeliveryInfo.userId = DbUtils.GetString(dtDelivery.Rows[0]["HYID"]);
                        orderDeliveryInfo.userName = DbUtils.GetString(dtDelivery.Rows[0]["USERNAME"]);
                        orderDeliveryInfo.userMphone = DbUtils.GetString(dtDelivery.Rows[0]["USERPHONE"]);
                        orderDeliveryInfo.recvUserName = DbUtils.GetString(dtDelivery.Rows[0]["RECVUSERNAME"]);
                        orderDeliveryInfo.recvMphone = DbUtils.GetString(dtDelivery.Rows[0]["RECVPHONE"]);
                        orderDeliveryInfo.recvAddress = DbUtils.GetString(dtDelivery.Rows[0]["RECVADDRESS"]);
                        orderDeliveryInfo.districtCode = DbUtils.GetString(dtDelivery.Rows[0]["DISTRICTCODE"]);
                        orderDeliveryInfo.districtName = DbUtils.GetString(dtDelivery.Rows[0]["DISTRICTNAME"]);
                        orderDeliveryInfo.deliveryType = ticketInfo.DeliveryType;
                        orderDeliveryInfo.deliveryTypeName = DbUtils.GetString(dtDelivery.Rows[0]["NAME"]);
                    }

                }
                else if (ticketInfo.DeliveryType == -1)
                {
                    orderDeliveryInfo = new R_DeliveryInfo();
                    orderDeliveryInfo.deliveryType = ticketInfo.DeliveryType;
                    orderDeliveryInfo.deliveryTypeName = "自提";

                }
                else
                {
                    orderDeliveryInfo = new R_DeliveryInfo();
                    orderDeliveryInfo.deliveryType = ticketInfo.DeliveryType;
                    orderDeliveryInfo.deliveryTypeName = "到店购买";
                }
                if (ticketInfo.SelfShopId > -1)
                {
                    List<SelfShopInfo> modelList = CommonProcSmg.GetSelfShopInfoList(ticketInfo.StoreCode);
                    if (modelList != null)
                    {
                        foreach (var item in modelList)
                        {
                            if (item.id == ticketInfo.SelfShopId.ToString())
                            {
                                selfShopInfo = new SelfShopInfo();
                                selfShopInfo = item;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单配送、自提信息查找异常！", ex);
                return;
            }
            return;
        }


        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="storeCode">分店Code</param> 
        /// <param name="pageNo">取得页数</param>
        /// <param name="pageSize">每页个数</param> 
        /// <param name="ddly">订单来源</param> 
        /// <param name="msgInfo">返回消息</param>
        /// <returns>成功返回订单列表，失败返回NULL</returns>
        public static List<QueryData> GetOrderNoListByType(string SMG_hyid, string storeCode, int pageNo, int pageSize, string ddly, string ordertype, out MsgInfo msgInfo)
        {
            // Checks run in the order source, member id, store; the first one that fails decides
            // the message, and the list is returned as null.
            msgInfo = null;
            List<QueryData> queryDataList = null;

            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return queryDataList;
            }
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = ErrorMsg.E3001();
                return queryDataList;
            }
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return queryDataList;
            }
            // A page number of 0 or below becomes 0 and a page size of 0 or below becomes 10; a
            // size over 10000 becomes 100, so a pageSize of 20000 yields 100 rows per page.
            if (!(pageNo > 0)) pageNo = 0;
            if (!(pageSize > 0)) pageSize = 10;
            if (pageSize > 10000)
            {
                pageSize = 100;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramObj = new object();

                sb.Length = 0;
                // The first half of the UNION reads POS_ORDER and tags its rows with FLAG 0; the
                // second half reads SKTPOS_ORDER with FLAG 1, so callers can tell which table
                // holds each order.
                sb.Append(" SELECT A.ORDERNO,0 FLAG & FROM POS_ORDER A");
                sb.Append(" where A.FDBH =:FDBH ");
                sb.Append(" AND A.DDLY=:DDLY ");
                sb.Append(" AND A.SMG_HYID=:SMG_HYID ");
                // ordertype picks the filter: "0" excludes status 0, "1" keeps status 5 or 3, "3"
                // keeps status 1 with delivery status 1, "2", "201" and "202" keep status 1 with
                // the last two also needing delivery status 2, and any value not handled here adds
                // no status filter.
                if (ordertype == "0")
                {
                    sb.Append(" AND A.STATUS<>" + 0);
                }
                //待付款
                else if (ordertype == "1")
                {
                    sb.Append(" AND A.STATUS in(" + 5 + "," + 3 + ")");
                }
                else if (ordertype == "3")
                {
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    sb.Append(" AND A.DELIVERYSTATUS in(" + 1 + ")");
                }
                else if (ordertype == "2" || ordertype == "201" || ordertype == "202")
                {
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    if (ordertype == "201" || ordertype == "202")
                    {
                        sb.Append(" AND A.DELIVERYSTATUS in(" + 2 + ")");
                    }
                }
                //已完成
                else if (ordertype == "4" || ordertype == "401" || ordertype == "402")
                {
                    // "4" keeps status 1 with JYLX 1 or delivery status 4, while "401" narrows
                    // this to delivery status 4 and "402" to JYLX 1.
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    if (ordertype == "401")
                    {
                        sb.Append(" AND A.DELIVERYSTATUS=" + 4);
                    }
                    //送货
                    else if (ordertype == "402")
                    {
                        sb.Append(" AND A.JYLX=1");
                    }
                    //自提+送货
                    else
                    {
                        sb.Append(" AND (A.JYLX=1 OR A.DELIVERYSTATUS=" + 4 + ")");
                    }
                }
                sb.Append("  UNION ");
                sb.Append(" SELECT A.ORDERNO,1 FLAG & FROM SKTPOS_ORDER A");
                sb.Append(" where A.FDBH =:FDBH ");
                sb.Append(" AND A.DDLY=:DDLY ");
                sb.Append(" AND A.SMG_HYID=:SMG_HYID ");
                // The SKTPOS_ORDER half repeats the same ordertype filters, so any change has to
                // be made in both halves.
                if (ordertype == "0")
                {
                    sb.Append(" AND A.STATUS<>" + 0);
                }
                //待付款
                else if (ordertype == "1")
                {
                    sb.Append(" AND A.STATUS in(" + 5 + "," + 3 + ")");
                }
                else if (ordertype == "3")
                {
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    sb.Append(" AND A.DELIVERYSTATUS in(" + 1 + ")");
                }
                else if (ordertype == "2" || ordertype == "201" || ordertype == "202")
                {
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    if (ordertype == "201" || ordertype == "202")
                    {
                        sb.Append(" AND A.DELIVERYSTATUS in(" + 2 + ")");
                    }
                }
                //已完成
                else if (ordertype == "4" || ordertype == "401" || ordertype == "402")
                {
                    sb.Append(" AND A.STATUS in(" + 1 + ")");
                    if (ordertype == "401")
                    {
                        sb.Append(" AND A.DELIVERYSTATUS=" + 4);
                    }
                    //送货
                    else if (ordertype == "402")
                    {
                        sb.Append(" AND A.JYLX=1");
                    }
                    //自提+送货
                    else
                    {
                        sb.Append(" AND (A.JYLX=1 OR A.DELIVERYSTATUS=" + 4 + ")");
                    }
                }

                // The sort covers the whole UNION and is applied before DbUtils.GetToRN pages the
                // result with pageNo and pageSize.
                sb.Append(" order by orderno desc");

                string sql = DbUtils.GetToRN(sb.ToString(), pageNo, pageSize);

                paramObj = new
                {
                    FDBH = storeCode,
                    SMG_HYID = SMG_hyid,
                    DDLY = ddly

                };
                DataTable dt = DbHelper.SelectAll(sql, paramObj);
                // An empty result leaves the list null with msgInfo also null, so callers tell "no
                // orders" from an error by checking msgInfo.
                if (dt != null && dt.Rows.Count > 0)
                {
                    queryDataList = new List<QueryData>();
                    int i;
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        QueryData queryData = new QueryData
                        {
                            orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]),
                            flag = DbUtils.GetInt(dt.Rows[i]["FLAG"])
                        };
                        queryDataList.Add(queryData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows mapped before an exception stay in the returned list, which comes back
                // together with the E1002 message.
                msgInfo = ErrorMsg.E1002("订单列表查询", "", ex);
            }
            return queryDataList;
        }

        #endregion

        /// <summary>
        /// 查找订单剩余应付金额
        /// </summary>
        /// <param name="ticketInfo">订单小票数据</param>  
        /// <returns>成功返回剩余应付金额，失败返回 0</returns>
        public static int GetOrderAmountPayable(TicketInfo ticketInfo)
        {
            int orderAmountPayable = 0;
            int noHaveDDYF = 0;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                sb.Length = 0;
                sb.Append(" SELECT DDYF");
                sb.Append(" from POS_ORDER ");
                sb.Append(" WHERE ORDERNO=:ORDERNO");
                param = new
                {
                    ORDERNO = ticketInfo.OrderNo
                };
                DataTable dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    noHaveDDYF = DbUtils.GetMoney(dtCurrent.Rows[0]["DDYF"]);
                }
                // The remaining amount is DDYF from POS_ORDER plus ticketInfo.SaleMoney minus
                // ticketInfo.TotalSKJE; for example DDYF 500, SaleMoney 10000 and TotalSKJE 3000
                // give 7500, and a missing POS_ORDER row counts DDYF as 0.
                orderAmountPayable = noHaveDDYF + ticketInfo.SaleMoney - ticketInfo.TotalSKJE;
            }
            catch (Exception ex)
            {
                // After an exception the method returns 0, the same value a fully paid order
                // gives.
                LogHelper.Info("GetOrderAmountPayable", " 查找订单剩余应付金额异常!" + ticketInfo.OrderNo, ex.Message);
            }
            return orderAmountPayable;
        }

        /// <summary>
        /// 查找订单剩余应付金额
        /// </summary>
        /// <param name="storeId">分店编号</param>  
        /// <param name="orderNo">订单号码</param>  
        /// <returns>成功返回剩余应付金额，失败返回 -1</returns>
        public static int GetOrderAmountPayable(string storeId, string orderNo)
        {
            // -1 marks failure and is returned only when an exception happens before the
            // subtraction.
            int orderAmountPayable = -1;
            int payedValue = 0;
            int orderAmountValue = 0;
            StringBuilder sb = new StringBuilder();
            object param = new object();
            try
            {
                //1、计算订单已付金额
                sb.Length = 0;
                // Payments are summed over all ORDER_PAY rows of the order; with no payments the
                // NVL yields 0.
                sb.Append("select " + DbUtils.GetNvl("NVL(SUM(SKJE),0)") + " SKJE from ORDER_PAY");
                sb.Append("  where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo,
                };
                DataTable dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    payedValue = DbUtils.GetMoney(dtCurrent.Rows[0]["SKJE"]);
                }
                //2、计算订单现有金额
                sb.Length = 0;
                // The order amount is XSJE plus DDYF, with a null DDYF counted as 0; if the order
                // has no POS_ORDER row the amount stays 0.
                sb.Append("select " + DbUtils.GetNvl("(XSJE+NVL(DDYF,0))") + " DDJE from POS_ORDER");
                sb.Append("  where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo,
                };
                dtCurrent = DbHelper.SelectAll(sb.ToString(), param);

                if (dtCurrent != null && dtCurrent.Rows.Count > 0)
                {
                    orderAmountValue = DbUtils.GetMoney(dtCurrent.Rows[0]["DDJE"]);
                }
                //3、计算订单剩余应付金额
                orderAmountPayable = orderAmountValue - payedValue;
                // For example XSJE 10000 with a null DDYF and payments of 3000 and 2000 give 10000
                // - 5000 = 5000; paying more than the amount makes the result negative rather than
                // 0.
                LogHelper.Info("GetOrderAmountPayable", "GetOrderAmountPayable " + orderNo, "订单金额:" + orderAmountValue +
                    ",剩余应付金额：" + orderAmountPayable + ",已付金额：" + payedValue);
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                return orderAmountPayable;
            }
            return orderAmountPayable;
        }


    }
}
