/*
 * Reads and writes the ORDER_CART, XSJLC_CART, ORDER_DELIVERY and SMG_FKFS tables through the
 * shared CommonService DbHelper. The SQL uses colon-prefixed placeholders, and these are bound by
 * name from anonymous objects. Cart quantities and payment records are read with SelectAll and
 * mapped into a double or a PaymentInfo list. Cart and delivery rows are deleted or inserted, and
 * the affected-row count decides the boolean result. The delivery methods run on an IDataProvider
 * passed in by the caller, while UpdateSMG_FKFS opens its own POS provider and transaction.
 * Exceptions inside the statements are caught and turned into a false or default return, a
 * MsgInfo, or a log entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ThirdPartyInterface;

namespace OrderService.Order
{
    public class OrderProc_DB_SMG
    {
        /// <summary>
        /// Sums XSSL over the ORDER_CART rows that match the member, store, goods id and
        /// department, and returns the total as a double. If the query yields no row or throws, it
        /// returns 0.
        /// </summary>
        public static double GetOrderCartGoodsSaleCount(string SMG_hyid, int storeId, string orderNo, int spid, int deptid)
        {
            double GoodNum = 0;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = new object { };

            try
            {
                // An aggregate query returns one row even when no cart line matches, and NVL turns
                // that null sum into 0. The alias YXSSL is read back below, so both places must
                // change together.
                sbSql.Append("select " + CommonService.Utils.Db.DbUtils.GetNvl("NVL(SUM(XSSL),0)") + " YXSSL from ORDER_CART");
                sbSql.Append("  where HYID =:HYID AND FDBH =:FDBH AND SP_ID =:SP_ID AND DEPTID =:DEPTID");

                // Property names here must match the :NAME placeholders in the SQL text; storeId
                // binds to FDBH and spid to SP_ID.
                sqlParams = new { HYID = SMG_hyid, FDBH = storeId, DEPTID = deptid, SP_ID = spid };

                DataTable dt = CommonService.Utils.Db.DbHelper.SelectAll(sbSql.ToString(), sqlParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Reads the single aggregate cell. For example, two matching cart rows with
                    // XSSL 2 and 1.5 give 3.5.
                    GoodNum = CommonService.Utils.Db.DbUtils.GetDouble(dt.Rows[0]["YXSSL"]);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the 0 set at the start is returned.
                CommonService.LogHelper.Info("", "GetOrderCartGoodsSaleCount", "购物车商品销售数量查找异常！" + ex.Message, "");
                return GoodNum;
            }
            return GoodNum;
        }

        /// <summary>
        /// Deletes the member's cart lines for one store and order source (DDLY). Exceptions come
        /// back as false with msgInfo set through E1002.
        /// </summary>
        public static bool Delete_ORDER_CART_Goods(string smg_hyid, string ddly, int storeId, string guid, out CommonService.PubData.MsgInfo msgInfo)
        {
            bool Flag = false;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = null;
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" delete from ORDER_CART where HYID = :HYID AND FDBH =:FDBH AND DDLY = :DDLY");
                // The GOODGUID filter is added only when guid has text. A null or empty guid
                // therefore removes every cart line for that member, store and source.
                if (!string.IsNullOrEmpty(guid))
                {
                    sbSql.Append(" AND GOODGUID = :GOODGUID");
                }

                sqlParams = new { HYID = smg_hyid, FDBH = storeId, DDLY = ddly, GOODGUID = guid };
                int count = CommonService.Utils.Db.DbHelper.DeleteSqlWithTran(sbSql.ToString(), sqlParams);
                if (count != 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("购物车操作", "购物车商品删除失败！");
                    return false;
                }

                Flag = true;
            }
            catch (Exception ex)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1002("购物车操作", "", ex);
                return Flag;
            }
            return Flag;
        }

        public static bool UpdateXSJEToXSJLC_CART(string smg_hyid, string ddly, int storeId, string goodguid, string xsje, out string rMsg)
        {
            rMsg = string.Empty;
            bool Flag = false;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                sbSql.Length = 0;
                // Joins XSJLC_CART with SPXX on SP_ID, pairing each cart line's INX and XSSL with
                // the goods type SPTYPE, filtered by source, goods guid, member and store.
                sbSql.AppendLine(" select C.INX,C.XSSL,X.SPTYPE from XSJLC_CART C,SPXX X WHERE  C.DDLY = :DDLY"
                    + " and C.GOODGUID = :GOODGUID");
                sbSql.AppendLine(" AND C.HYID = :HYID AND C.FDBH = :FDBH");
                sbSql.AppendLine(" AND C.SP_ID = X.SP_ID ");

                Flag = true;
            }
            catch (Exception)
            {
                return Flag;
            }
            finally
            {
            }
            return Flag;
        }

        /// <summary>
        /// 订单配送信息删除
        /// </summary>
        public static bool Delete_Order_Delivery(DataProvider.IDataProvider _dataProvider, string smg_hyid, string ddly, string storeId, string orderNo, out CommonService.PubData.MsgInfo msgInfo)
        {
            bool Flag = false;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = null;
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" delete from ORDER_DELIVERY where ORDERNO=:ORDERNO");


                // Only ORDERNO is bound, so every delivery row of the order goes in one statement.
                // For example, an order with two ORDER_DELIVERY rows loses both.
                sqlParams = new { ORDERNO = orderNo };
                // Runs through the provider passed in, so the delete shares that provider with the
                // caller's other statements.
                int count = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), sqlParams);
                if (count != 0)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单配送信息删除", "配送信息删除失败！");
                    return false;
                }

                Flag = true;
            }
            catch (Exception ex)
            {
                // The order number is appended to the E1002 context so the failing order can be
                // identified from the message.
                msgInfo = CommonService.PubData.ErrorMsg.E1002("订单配送信息删除操作" + orderNo, "", ex);
                return Flag;
            }
            return Flag;
        }

        /// <summary>
        /// 订单配送信息保存
        /// </summary>
        public static bool Save_Order_Delivery(DataProvider.IDataProvider _dataProvider, string smg_hyid, string storeId, string orderNo, string sktno, long jlbh, string deliveryGuid, int deliveryType, string remark, out CommonService.PubData.MsgInfo msgInfo)
        {
            bool Flag = false;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = null;
            try
            {
                sbSql.Length = 0;
                // INSERT ... SELECT takes the recipient, phone, address and district fields from
                // the B2C_DELIVERY row chosen by DELIVERYGUID. Order number, till, record number,
                // user id, remark and delivery type come from the arguments, and INX is fixed at
                // 1.
                sbSql.Append("insert into ORDER_DELIVERY(ORDERNO,SKTNO,JLBH,INX,USERID,USERNAME,USERPHONE,RECVUSERNAME,RECVPHONE,RECVADDRESS,DISTRICTCODE,REMARK,DELIVERYTYPE,DISTRICTNAME)");
                sbSql.Append(" SELECT :ORDERNO,:SKTNO,:JLBH,1,:USERID,B.USERNAME,B.USERPHONE,B.RECVUSERNAME,B.RECVPHONE,B.RECVADDRESS,B.DISTRICTCODE,:REMARK,:DELIVERYTYPE,B.DISTRICTNAME ");
                sbSql.Append(" FROM B2C_DELIVERY B WHERE B.DELIVERYGUID=:DELIVERYGUID");


                sqlParams = new { ORDERNO = orderNo, USERID = smg_hyid, SKTNO = sktno, JLBH = jlbh, DELIVERYTYPE = deliveryType, REMARK = remark, DELIVERYGUID = deliveryGuid };
                int count = CommonService.Utils.Db.DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), sqlParams, 0);
                // Exactly one inserted row counts as success. If DELIVERYGUID matches no
                // B2C_DELIVERY row, nothing is inserted and an E2001 save failure is reported.
                if (count != 1)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单配送信息保存操作", "订单配送信息保存失败！");
                    return false;
                }

                Flag = true;
            }
            catch (Exception ex)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1002("订单配送信息保存操作", "", ex);
                return Flag;
            }
            return Flag;
        }

        /// <summary>
        /// Inserts delivery details taken directly from the request object instead of copying them
        /// from B2C_DELIVERY; INX is not in this column list. If paramInfo or its deliveryInfo is
        /// null, the reads throw inside the try and the method returns false with an E1002 message.
        /// </summary>
        public static bool Save_Order_Delivery(DataProvider.IDataProvider _dataProvider, OrderService.Data.SMG_DataReqAndRes.P_UpdateOrderDeliveryInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            bool Flag = false;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = null;
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into ORDER_DELIVERY(ORDERNO,SKTNO,JLBH,USERID,USERNAME,USERPHONE,RECVUSERNAME,RECVPHONE,RECVADDRESS,DISTRICTCODE,REMARK,DELIVERYTYPE,DISTRICTNAME)");
                sbSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:USERID,:USERNAME,:USERPHONE,:RECVUSERNAME,:RECVPHONE,:RECVADDRESS,:DISTRICTCODE,:REMARK,:DELIVERYTYPE,:DISTRICTNAME)");

                sqlParams = new { ORDERNO = paramInfo.orderNo, SKTNO = paramInfo.sktno, JLBH = paramInfo.jlbh, 
                    USERID = paramInfo.deliveryInfo.userId,USERNAME = paramInfo.deliveryInfo.userName,
                    USERPHONE = paramInfo.deliveryInfo.userMphone,
                    RECVUSERNAME = paramInfo.deliveryInfo.recvUserName,RECVPHONE = paramInfo.deliveryInfo.recvMphone,
                    RECVADDRESS = paramInfo.deliveryInfo.recvAddress,REMARK = paramInfo.deliveryInfo.remark,
                    DELIVERYTYPE = paramInfo.deliveryInfo.deliveryType, DISTRICTCODE = paramInfo.deliveryInfo.districtCode,
                    DISTRICTNAME = paramInfo.deliveryInfo.districtName};
                int count = CommonService.Utils.Db.DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), sqlParams, 0);
                if (count != 1)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("订单配送信息保存操作", "订单配送信息保存失败！");
                    return false;
                }

                Flag = true;
            }
            catch (Exception ex)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1002("订单配送信息保存操作", "", ex);
                return Flag;
            }
            return Flag;
        }

        /// <summary>
        /// Replaces the SMG_FKFS payment row for one payment code, order and till by deleting it
        /// and then inserting the new one, both in a single transaction on a POS provider obtained
        /// here. Returns true only after commit, and failures are logged rather than handed back to
        /// the caller.
        /// </summary>
        public static bool UpdateSMG_FKFS(string storeCode, string skfsCode, string skfsType, string status, string orderNo, string add, string req, string sktno, long jlbh,
            PaymentLib.PayInfo info, string tradeNo)
        {
            bool Flag = false;

            StringBuilder sbSql = new StringBuilder();
            object sqlParams = null;

            DataProvider.IDataProvider _dataProvider = CommonService.Utils.Db.DbHelper.PosProvider();
            try
            {
                // The transaction starts before the delete, so a failed insert also undoes the
                // delete.
                CommonService.Utils.Db.DbHelper.BeginTransaction(_dataProvider);

                //删除
                sbSql.Length = 0;
                sbSql.Append(" delete from SMG_FKFS where CODE=:CODE AND ORDERNO=:ORDERNO AND SKTNO=:SKTNO");
                sqlParams = new { CODE = skfsCode, ORDERNO = orderNo, SKTNO = sktno };
                // The delete count is not checked, so a code with no earlier row is simply
                // inserted.
                int count = CommonService.Utils.Db.DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), sqlParams);

                //插入
                sbSql.Length = 0;
                sbSql.Append("insert into SMG_FKFS(ORDERNO,SKTNO,JLBH,CODE,TYPE,OUTTRADENO,JE,IP,ORDERTIME,STATUS,ADD_STR,REQ_STR,TRADENO)");
                sbSql.Append(" values (:ORDERNO,:SKTNO,:JLBH,:CODE,:TYPE,:OUTTRADENO,:JE,:IP,:ORDERTIME,:STATUS,:ADD_STR,:REQ_STR,:TRADENO)");

                // JLBH and JE are bound as strings; JE is info.Je passed through MoneyToDouble and
                // then formatted. OUTTRADENO, IP and ORDERTIME are read from info, so info must be
                // non-null.
                sqlParams = new
                {
                    ORDERNO = orderNo,
                    SKTNO = sktno,
                    JLBH = jlbh.ToString(),
                    CODE = skfsCode,
                    TYPE = skfsType,
                    OUTTRADENO = info.OrderNumber,
                    JE = CommonService.Utils.Common.CommonUtils.MoneyToDouble(info.Je).ToString(),
                    IP = info.Ip,
                    ORDERTIME = info.OrderTime,
                    STATUS = status,
                    ADD_STR = add,
                    REQ_STR = req,
                    TRADENO = tradeNo
                };
                count = CommonService.Utils.Db.DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), sqlParams, 0);
                // Any count other than one rolls back both statements and returns false.
                if (count != 1)
                {
                    CommonService.Utils.Db.DbHelper.RollBackTransaction(_dataProvider);
                    CommonService.LogHelper.Info("UpdateSMG_FKFS", "更新SMG_FKFS表！" + orderNo, "UpdateSMG_FKFS保存失败！");
                    return Flag;
                }
                CommonService.Utils.Db.DbHelper.CommitTransaction(_dataProvider);
                Flag = true;
            }
            catch (Exception ex)
            {
                // An exception in either statement also rolls back, so SMG_FKFS keeps its earlier
                // row.
                CommonService.Utils.Db.DbHelper.RollBackTransaction(_dataProvider);
                CommonService.LogHelper.Error("UpdateSMG_FKFS操作异常！" + orderNo, ex);
                return Flag;
            }
            return Flag;
        }

        /// <summary>
        /// Lists the payment records for an order and till as PaymentInfo objects. The result is
        /// null, not an empty list, when nothing matches.
        /// </summary>
        public static List<OrderService.Data.SMG_Data.PaymentInfo> GetSMG_FKFSList_SMG(string storeCode, string orderNo, string sktno, long jlbh, out CommonService.PubData.MsgInfo msgInfo)
        {
            List<OrderService.Data.SMG_Data.PaymentInfo> resultList = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object sqlParams = new object { };
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" select CODE,TYPE,JLBH,OUTTRADENO,ORDERTIME,ORDERNO ");
                sbSql.Append(" from SMG_FKFS");
                sbSql.Append(" WHERE ORDERNO=:ORDERNO AND SKTNO=:SKTNO");
                sqlParams = new { ORDERNO = orderNo, SKTNO = sktno };

                DataTable dt = CommonService.Utils.Db.DbHelper.SelectAll(sbSql.ToString(), sqlParams);
                // The list is created only when rows exist, which is why an order with no payments
                // yields null.
                if (dt != null && dt.Rows.Count > 0)
                {
                    resultList = new List<OrderService.Data.SMG_Data.PaymentInfo>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderService.Data.SMG_Data.PaymentInfo paymentInfo = new OrderService.Data.SMG_Data.PaymentInfo();
                        // CODE and TYPE are read as integers and then turned into strings for skfs
                        // and skfsType.
                        paymentInfo.skfs = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[i]["CODE"]).ToString();
                        paymentInfo.skfsType = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[i]["TYPE"]).ToString();
                        paymentInfo.jlbh = CommonService.Utils.Db.DbUtils.GetString(dt.Rows[i]["JLBH"]);
                        paymentInfo.outTradeNo = CommonService.Utils.Db.DbUtils.GetString(dt.Rows[i]["OUTTRADENO"]);
                        paymentInfo.orderTime = CommonService.Utils.Db.DbUtils.GetDateTime(dt.Rows[i]["ORDERTIME"]);

                        resultList.Add(paymentInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error and sets msgInfo. resultList is returned as it stands: null if
                // the failure came before the rows were read, otherwise the rows added so far.
                CommonService.LogHelper.Error("GetSMG_FKFSList_SMG", "查询支付参数信息异常", ex);
                msgInfo = CommonService.PubData.ErrorMsg.E2001("查询支付参数信息", "查询支付参数信息异常!");
                return resultList;
            }
            return resultList;
        }
    }
}
