/*
 * Static order helpers that check request fields and then hand the work to the tax-order,
 * interface, database and platform procedures. Most methods follow one pattern: inputs are checked
 * in a fixed order, the first failed check sets msgInfo and returns false, the work is delegated,
 * and an exception becomes an error message and false. CheckGoodsInfoList fills goods ids in
 * place. Update_Order_Status finds an order in POS_ORDER or SKTPOS_ORDER before updating it.
 * CancelOrderInventoryLock loads an order and passes it to DoCancelOrderInventoryLock. This part
 * declares no fields, so the methods share no state of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonService.PubData;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using System.Data;
using CommonService.Utils.Common;
using CommonService.Utils;
using CommonService;
using OrderService.Common;
using OrderService.Order;
using System.Globalization;
using CommonService.Utils.Db;
using BaseService.Common;
using BaseService.Common.DB;
using PlatformService.Data;
using PlatformService.Proc;
using CommonService.Utils.Common;

namespace OrderService.Proc
{
    /// <summary>
    /// 订单通用的一些处理
    /// </summary>
    public partial class OrderCommProc
    { 
        /// <summary>
        /// 订单商品信息可用性检查
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="goodsList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckGoodsInfoList(string fdbh, List<R_PosGoodsItemInfo> goodsList, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Looks up database ids for the posted goods of store fdbh and writes them into each
            // item's id. Returns true when the lookup matched something; msgInfo is set only on
            // empty input or an exception.
            msgInfo = null;
            bool ret = false;
            try
            {
                // OrderSave.GetGoodsInfoList fills this with lookup key to goods id pairs; the
                // keys are compared with each item's code or barcode below.
                Dictionary<string, int> dicList = new Dictionary<string, int>();
                Dictionary<string, string> GoodsLDC = new Dictionary<string, string>();//查商品码
                Dictionary<string, string> GoodsHH = new Dictionary<string, string>();//查货号
                Dictionary<string, string> GoodsID = new Dictionary<string, string>();
                // Each item lands in exactly one bucket, taken from the first non-empty of code,
                // barcode and id. The ContainsKey checks drop duplicates, so two items with code
                // "A1" give one key. Example: an item with code "", barcode "690" and id 7 goes to
                // GoodsHH only.
                for (int i = 0; i < goodsList.Count; i++)
                {
                    if (!string.IsNullOrEmpty(goodsList[i].code.ToString()))
                    {
                        if (!GoodsLDC.ContainsKey(goodsList[i].code.ToString()))
                        {
                            GoodsLDC.Add(goodsList[i].code.ToString(), goodsList[i].code.ToString());
                        }
                    }
                    else if (!string.IsNullOrEmpty(goodsList[i].barcode.ToString()))
                    {
                        if (!GoodsHH.ContainsKey(goodsList[i].barcode.ToString()))
                        {
                            GoodsHH.Add(goodsList[i].barcode.ToString(), goodsList[i].barcode.ToString());
                        }
                    }
                    else if (!string.IsNullOrEmpty(goodsList[i].id.ToString()))
                    {
                        if (!GoodsID.ContainsKey(goodsList[i].id.ToString()))
                        {
                            GoodsID.Add(goodsList[i].id.ToString(), goodsList[i].id.ToString());
                        }
                    }
                }
                
                string strLdc = "";
                string strHh = "";
                string strID = "";
                // Only one bucket is sent to the lookup, tried in the order id, code, barcode.
                // When some items carry codes and others ids, only the ids are queried, and the
                // coded items get no id written back.
                if (GoodsID.Count > 0)
                {
                    strID = ParseToString(GoodsID);
                }
                else if (GoodsLDC.Count > 0)
                {
                    strLdc = ParseToString(GoodsLDC);
                }
                else if (GoodsHH.Count > 0)
                {
                    strHh = ParseToString(GoodsHH);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("传入商品信息无效!");
                    return false;
                }
                // Exactly one of strID, strLdc and strHh is non-empty here, and the branch below
                // keys off that same one.
                OrderSave.GetGoodsInfoList(fdbh, strID, strLdc, strHh, out dicList);
                if (!string.IsNullOrEmpty(strLdc))
                {
                    // A key matches an item's code through string Equals, so case and spaces must
                    // agree exactly. Every item sharing that code gets the same id.
                    foreach (KeyValuePair<string, int> item in dicList)
                    {
                        for (int i = 0; i < goodsList.Count; i++)
                        { 
                            if (item.Key.Equals(goodsList[i].code))
                            {
                                goodsList[i].id = item.Value;
                                ret = true;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(strHh))
                {
                    foreach (KeyValuePair<string, int> item in dicList)
                    {
                        for (int i = 0; i < goodsList.Count; i++)
                        {
                            if (item.Key.Equals(goodsList[i].barcode))
                            {
                                goodsList[i].id = item.Value;
                                ret = true;
                            }
                        }
                    }
                }
                else
                {
                    // The ids were already known, so nothing is written back. Success only means
                    // the lookup returned at least one row, not that every id was found.
                    ret = dicList != null && dicList.Count > 0;
                }
            }
            catch (Exception ex)
            {
                // The exception itself is dropped; the caller gets only this generic
                // lookup-failure message.
                msgInfo = ErrorMsg.E2001("查商品信息失败");
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// 检查门店和机号是否可用
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckFdAndSktno(OrderService.Data.R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Two checks run in sequence. First the store must be a row in FDDEF with FDLXDM 2.
            // Only then is the cashier number looked for in VELLAVAN. The result is true only when
            // both queries return a row.
            System.Text.StringBuilder strSql = new StringBuilder();
            msgInfo = null;
            bool ret = false;
            object paraMap = new object();
            DataTable dt = null;
            try
            {
                strSql.Length = 0;
                strSql.Append("SELECT 1 FROM FDDEF WHERE FDBH = :FDBH and FDLXDM = 2");//1:普通店 2：免税店
                paraMap = new { FDBH = ticketInfo.storeId };
                dt = DbHelper.SelectAll(strSql.ToString(), paraMap, ticketInfo.storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    ret = true;
                }
                // The cashier query runs only after the store check passed. ret is reset first so
                // that a missing cashier yields false.
                if (ret)
                {
                    ret = false;
                    strSql.Length = 0;
                    strSql.Append("SELECT 1 FROM VELLAVAN WHERE SKTNO = :SKTNO ");
                    paraMap = new { SKTNO = ticketInfo.cashierNo };
                    dt = DbHelper.SelectAll(strSql.ToString(), paraMap, ticketInfo.storeId);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On this path msgInfo stays null; the exception text goes only to the log.
                CommonService.LogHelper.Info("", "CheckFdAndSktno", ex.Message ?? "", "");
                return false;
            }
            return ret;
        }


        /// <summary>
        /// 订单状态更新:订单的记账日期和发货时间更新
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Update_Order_Status(P_PosOrderSatus paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Validation runs first, and each failure returns an E2001 message before any database
            // access.
            msgInfo = null;
            if (string.IsNullOrEmpty(paramInfo.storeId))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("请选择当前门店");
                return false;
            }
            // orderNum is rendered with ToString, so this rejects only a value whose string form
            // is empty.
            if (string.IsNullOrEmpty(paramInfo.orderNum.ToString()))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("请输入记录编号");
                return false;
            }
            // isTradeNo selects the lookup. 1 treats orderNum as an LSH in POS_DDHL; 0 treats it
            // as a JLBH paired with cashierNo.
            if (paramInfo.isTradeNo != 0 && paramInfo.isTradeNo != 1)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("订单类别不对");
                return false;
            }
           
            // A 14-character fhsj fits the yyyyMMddHHmmss pattern parsed later. Length is the only
            // check here, so text with non-digits still fails in ParseExact and lands in the
            // catch.
            if (!string.IsNullOrEmpty(paramInfo.fhsj) && paramInfo.fhsj.Length != 14)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("发货时间格式错误");
                return false;
            }
            // The update further down runs only when this project code equals "LANVEZO".
            string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.cashierNo, "105");
            string orderNo = "";
            string vellavanNo = "";
            int jlbhOrder = 0;
            int flag = 0;
            int status = 0;
            System.Text.StringBuilder strSql = new StringBuilder();
            object paraMap = new object();
            try
            {
                // Both lookups union POS_ORDER and SKTPOS_ORDER and tag each row with FLAG 0 or 1,
                // so the later update targets the table where the order was found. Only the first
                // row is read.
                if (paramInfo.isTradeNo == 1)
                {
                    //交易号查询
                    strSql.Length = 0;
                    strSql.Append("select * FROM(");
                    strSql.Append(" select B.SKTNO, B.JLBH,B.STATUS,0 FLAG From POS_DDHL A, POS_ORDER B Where A.SKTNO = B.SKTNO AND A.JLBH = B.JLBH AND A.LSH=:LSH");
                    strSql.Append(" UNION ");
                    strSql.Append(" select B.SKTNO,B.JLBH,B.STATUS,1 FLAG From POS_DDHL A, SKTPOS_ORDER B Where A.SKTNO = B.SKTNO AND A.JLBH = B.JLBH AND A.LSH=:LSH");
                    strSql.Append(" ) T");
                    paraMap = new { LSH = paramInfo.orderNum.ToString() };
                    DataTable dt = DbHelper.SelectAll(strSql.ToString(), paraMap);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        vellavanNo = CommonService.Utils.Db.DbUtils.GetString(dt.Rows[0]["sktno"]);
                        jlbhOrder = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                        flag = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["FLAG"]);
                        status = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["STATUS"]);
                    }
                    // A missing row leaves vellavanNo empty and jlbhOrder 0, which is how "not
                    // found" is detected.
                    if (vellavanNo == "" || jlbhOrder == 0)
                    {
                        CommonService.LogHelper.Info("Update_Order_Status", "未查到交易信息" + paramInfo.orderNum, "", "");
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("未查到此交易信息" + paramInfo.orderNum);
                        return false;
                    }
                }
                else
                {
                    //订单号查询
                    strSql.Length = 0;
                    // orderNo is filled only on this path, and a non-empty orderNo later adds
                    // ORDERNO to the update's WHERE clause.
                    strSql.Append("select * FROM(");
                    strSql.Append(" select ORDERNO,SKTNO,JLBH,0 FLAG From POS_ORDER Where SKTNO=:SKTNO AND JLBH=:JLBH");
                    strSql.Append(" UNION ");
                    strSql.Append(" select ORDERNO,SKTNO,JLBH,1 FLAG From SKTPOS_ORDER Where SKTNO=:SKTNO AND JLBH=:JLBH");
                    strSql.Append(" ) T");
                    paraMap = new { SKTNO = paramInfo.cashierNo, JLBH = paramInfo.orderNum.ToString() };
                    DataTable dt = DbHelper.SelectAll(strSql.ToString(), paraMap);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        orderNo = CommonService.Utils.Db.DbUtils.GetString(dt.Rows[0]["ORDERNO"]);
                        vellavanNo = CommonService.Utils.Db.DbUtils.GetString(dt.Rows[0]["sktno"]);
                        jlbhOrder = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                        flag = CommonService.Utils.Db.DbUtils.GetInt(dt.Rows[0]["FLAG"]);
                    }
                    if (vellavanNo == "" || jlbhOrder == 0)
                    {
                        CommonService.LogHelper.Info("Update_Order_Status", "未查到交易信息" + paramInfo.orderNum, "", "");
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("未查到此交易信息" + paramInfo.orderNum);
                        return false;
                    }
                }
                // For any other project code the method returns true without writing anything.
                if (!string.IsNullOrEmpty(projectCode) && projectCode == "LANVEZO")
                {
                    DateTime t = DateTime.Now;
                    // The posting date defaults to the value from RCL_DB.GetJZRQByRCL and is
                    // replaced by paramInfo.jzrq when one is sent in yyyyMMdd form. The ship time
                    // defaults to the current time.
                    DateTime jzrq = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(paramInfo.cashierNo, paramInfo.storeId);
                    if (!string.IsNullOrEmpty(paramInfo.jzrq))
                    {
                        jzrq = System.DateTime.ParseExact(paramInfo.jzrq, "yyyyMMdd", CultureInfo.CurrentCulture);
                    }
                    if (!string.IsNullOrEmpty(paramInfo.fhsj))
                    {
                        t = System.DateTime.ParseExact(paramInfo.fhsj, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    }
                    //更新发货时间
                    strSql.Length = 0;
                    strSql.Append("update ");
                    // flag from the lookup picks the table: 0 is POS_ORDER and 1 is SKTPOS_ORDER.
                    if (flag == 0)
                    {
                        strSql.Append("POS_ORDER ");
                    }
                    else
                    {
                        strSql.Append("SKTPOS_ORDER ");
                    }
                    strSql.Append("set JZRQ=:JZRQ");
                    // FHSJ is set only when a ship time was sent. Otherwise the FHSJ parameter
                    // below is still bound but not referenced by the statement.
                    if (!string.IsNullOrEmpty(paramInfo.fhsj))
                    {
                        strSql.Append(",FHSJ=:FHSJ");
                    }
                    
                    strSql.Append(" where SKTNO=:SKTNO AND JLBH=:JLBH");
                    if (!string.IsNullOrEmpty(orderNo))
                    {
                        strSql.Append(" AND ORDERNO=:ORDERNO");
                    }
                    paraMap = new { JZRQ = jzrq, FHSJ = t, SKTNO = vellavanNo, JLBH = jlbhOrder.ToString(), ORDERNO = orderNo };
                    // A count of zero or less means no row matched SKTNO, JLBH and, when present,
                    // ORDERNO.
                    int ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), paraMap);
                    if (ret <= 0)
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("订单更新失败！" + paramInfo.orderNum);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors from jzrq or fhsj also end here, returning false with msgInfo still
                // null.
                CommonService.LogHelper.Info("Update_Order_Status", "", ex.ToString(), "");
                return false;
            }
            return true;
        }       

         /// <summary>
        /// 查询并绑定订单身份证信息
        /// </summary>
        /// <param name="SMG_hyid">不用</param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns>订单包含身份信息的信息</returns>
        public static bool QueryAndBindIdentityInfo(string SMG_hyid, P_OrderIdentityInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Checks the request fields in order, then hands the work to
            // TaxOrderProc.QueryAndBindIdentityInfoNew, whose message is passed back as it is.
            // SMG_hyid is not read.
            orderIdentityInfo = null;
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E1003("ddly", "订单来源无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode) )
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0)
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            // passengerName is required only when an orderNo is given; a lookup without an order
            // number may omit it.
            if (!string.IsNullOrEmpty(paramInfo.orderNo) && string.IsNullOrEmpty(paramInfo.passengerName))
            {
                msgInfo = ErrorMsg.E1003("顾客姓名无效");
                return false;
            }
            try
            {
                // On failure the out result is cleared, so callers get null rather than a partly
                // filled object alongside false.
                bool ret = TaxOrderProc.QueryAndBindIdentityInfoNew(paramInfo, out orderIdentityInfo, out msgInfo);
                if (!ret)
                {
                    orderIdentityInfo = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                orderIdentityInfo = null;
                msgInfo = CommonService.PubData.ErrorMsg.E1002("绑定身份信息" + paramInfo.orderNo, "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 修改航班信息
        /// </summary>
        /// <param name="SMG_hyid">不用</param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns>订单包含身份信息的信息</returns>
        public static bool ChangeOrderFlightInfo(string SMG_hyid, P_ChangeOrderFlightInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Same shape as QueryAndBindIdentityInfo: validate, then delegate to
            // TaxOrderProc.ChangeOrderFlightInfoNew. Both the old flight and the new one need a
            // date and a number.
            orderIdentityInfo = null;
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "门店号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.oldFlightDate) || string.IsNullOrEmpty(paramInfo.oldFlightNo))
            {
                msgInfo = ErrorMsg.E1001("原航班信息", "");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.flightDate) || string.IsNullOrEmpty(paramInfo.flightNo))
            {
                msgInfo = ErrorMsg.E1001("新航班信息", "");
                return false;
            }


            // Unlike the identity lookup, neither ddly, orderNo nor passengerName is checked here.
            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0)
            {
                msgInfo = ErrorMsg.E1001("证件信息", "");
                return false;
            }
            try
            {
                bool ret = TaxOrderProc.ChangeOrderFlightInfoNew(paramInfo, out orderIdentityInfo, out msgInfo);
                if (!ret)
                {
                    orderIdentityInfo = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("修改航班信息！" + paramInfo.orderNo, "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取航班信息
        /// </summary>
        /// <param name="SMG_hyid">不用</param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryTripInfo(string SMG_hyid, P_OrderIdentityInfo paramInfo, out P_OrderIdentityInfo orderIdentityInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Asks InterFaceProc.QueryFlightInfo for the customer's trip and copies the result
            // into a new P_OrderIdentityInfo. The output stays null on every failure path.
            orderIdentityInfo = null;
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            // passengerName is required here as well as the identity document.
            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0 || string.IsNullOrEmpty(paramInfo.passengerName))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            // leaveType 0 is accepted; only negative values are rejected.
            if (paramInfo.leaveType < 0)
            {
                msgInfo = ErrorMsg.E1003("离岛行程信息无效");
                return false;
            }
            try
            {
                CommonService.PubData.CYInterfaceData.P_TravelInfo travelInfo;
                if (!InterFaceProc.QueryFlightInfo(paramInfo, out travelInfo, out msgInfo))
                {
                    // msgInfo at this point is whatever QueryFlightInfo set.
                    CommonService.LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！", "");
                    return false;
                }

                if (travelInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客航班信息解析出错！");
                    return false;
                }

                // flightDate and leaveDate both take travelDate. Fields not copied, such as idType
                // and storeCode, keep the defaults of a new object.
                orderIdentityInfo = new P_OrderIdentityInfo();
                orderIdentityInfo.flightNo = travelInfo.travelNo;
                orderIdentityInfo.flightDate = travelInfo.travelDate;
                orderIdentityInfo.leaveDate = travelInfo.travelDate;
                orderIdentityInfo.flightCabin = travelInfo.travelCabin;
                orderIdentityInfo.depPort = travelInfo.depPort;
                orderIdentityInfo.arrPort = travelInfo.arrPort;
                orderIdentityInfo.passengerName = travelInfo.pasName;
                orderIdentityInfo.idNo = travelInfo.certNo;
            }
            catch (Exception ex)
            {
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("顾客行程信息查询失败！", "", ex, "");
                return false;
            }

            return true;
        }


        /// <summary>
        /// 获取顾客行程信息
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryCustomerTripInfo(string SMG_hyid, P_OrderIdentityInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Unlike QueryTripInfo, either idNo or phone is enough here, and no idType is
            // required.
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) && string.IsNullOrEmpty(paramInfo.phone))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }
            try
            {
                // storeCode must parse as an int. A non-numeric value throws, and the catch
                // reports it as a query failure.
                if (!TaxOrderDB.QueryOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo))
                {
                    CommonService.LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！", "");
                    msgInfo = ErrorMsg.E2001("没有查到行程信息！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客行程信息查询失败！", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查顾客行程信息
        /// </summary>
        /// <param name="SMG_hyid">会员ID</param>
        /// <param name="paramInfo">订单传入的信息</param>
        /// <param name="msgInfo"></param>
        /// <returns>订单包含身份信息的信息</returns>
        public static bool CheckTripInfo(string SMG_hyid, P_OrderIdentityInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Validates identity and flight fields, then lets InterFaceProc.CheckFlightInfo
            // decide; its message passes through on failure.
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0 || string.IsNullOrEmpty(paramInfo.passengerName))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效", "证件信息无效");
                return false;
            }

            // leaveDate is only checked for presence here, not for format.
            if (string.IsNullOrEmpty(paramInfo.leaveDate) || paramInfo.leaveType < 0 || string.IsNullOrEmpty(paramInfo.flightNo))
            {
                msgInfo = ErrorMsg.E1003("航班信息无效");
                return false;
            }

            try
            {
                if(!InterFaceProc.CheckFlightInfo(paramInfo, out msgInfo))                
                    return false;                
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客行程信息检查失败！", "", ex, "");
                return false;
            }

            return true;
        }


        /// <summary>
        /// 查询顾客额度
        /// </summary>
        /// <param name="SMG_hyid">会员ID</param>
        /// <param name="paramInfo">订单传入的信息</param>
        /// <param name="msgInfo"></param>
        /// <returns>订单包含身份信息的信息</returns>
        public static bool QueryKAB_EDInfo(string SMG_hyid, P_OrderIdentityInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Validates store and identity document, then returns the result of
            // TaxOrderProc.Query_KAB_ED_Info. CheckGoodsFreeTax makes the same call with the same
            // false argument.
            orderIdentityInfo = null;
            msgInfo = null;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0)
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            try
            {
                bool ret = TaxOrderProc.Query_KAB_ED_Info(paramInfo, out orderIdentityInfo, out msgInfo,false);
                if (!ret)
                {
                    orderIdentityInfo = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("查询顾客额度", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取分货单号
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetSortNo(string SMG_hyid, R_OrderIdentityInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Requires store, identity document, flight number and a leaveDate that parses. Then
            // asks TaxOrderDB.GetTHDH_FHDH for the sorting number, using paramInfo.orderNo.
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0)
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.flightNo) || paramInfo.leaveType < 0)
            {
                msgInfo = ErrorMsg.E1003("行程信息无效");
                return false;
            }

            try
            {
                // The pattern is set as ShortDatePattern on a fresh DateTimeFormatInfo, and
                // Convert.ToDateTime decides what it accepts. Any value it rejects with an
                // exception returns the invalid-time message.
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.ShortDatePattern = @"yyyy-MM-dd hh:mm:ss";
                DateTime dt = Convert.ToDateTime(paramInfo.leaveDate, dtFormat);
                
            }
            catch
            {
                msgInfo = ErrorMsg.E1003("离岛时间无效");
                return false;
            }

            try
            {
                // int.Parse of storeCode runs inside this try, so a non-numeric store code is
                // logged and reported as a sorting-number failure.
                if (!TaxOrderDB.GetTHDH_FHDH(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo, out msgInfo))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("获取分货号", ex);
                msgInfo = ErrorMsg.E2001("获取分货单号异常！");
                return false;
            }

            return true;
        }





        /// <summary>
        /// 订单免退税检查
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckGoodsFreeTax(string SMG_hyid, P_CheckGoodsFreeTax paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Validates the request and merges goods lines by id. It then checks the customer's
            // allowance with Query_KAB_ED_Info and runs OrderProc.QueryGoodsTax_Check on the
            // merged list. The first step that fails supplies the message.
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.idNo) || paramInfo.idType <= 0)
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            if (paramInfo.goodsList == null || paramInfo.goodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E1003("商品信息无效");
                return false;
            }

            List<CommonService.PubData.Goods> goodsList = new List<CommonService.PubData.Goods>();

            // double.Parse runs outside any try, so a non-numeric saleCount throws to the caller
            // instead of returning a message.
            foreach (FreeTaxGoods item in paramInfo.goodsList)
            {
                if (string.IsNullOrEmpty(item.saleCount) || double.Parse(item.saleCount) <= 0)
                {
                    msgInfo = ErrorMsg.E1003("商品销售数量无效");
                    return false;
                }

                if (item.id <= 0)
                {
                    msgInfo = ErrorMsg.E1003("商品id无效");
                    return false;
                }

                // Lines with the same id are summed into one Goods. Example: id 5 with counts "1"
                // and "2" and money "10" and "20" becomes one entry with SaleCount 3 and SaleMoney
                // equal to the sum of the two StringToMoney values.
                bool isGoodIdExist = false;
                foreach (CommonService.PubData.Goods tmp in goodsList)
                {
                    if (tmp.Id == item.id)
                    {
                        tmp.SaleCount += double.Parse(item.saleCount);
                        tmp.SaleMoney = tmp.SaleMoney + CommonUtils.StringToMoney(item.saleMoney);
                        isGoodIdExist = true;
                    }
                }

                if (!isGoodIdExist)
                {
                    CommonService.PubData.Goods goodsTmp = new CommonService.PubData.Goods
                    {
                        SaleCount = double.Parse(item.saleCount)   
                        , Id = item.id
                        , SaleMoney = CommonUtils.StringToMoney(item.saleMoney)
                    };
                    goodsList.Add(goodsTmp);
                }
            }
            // Only store, cashier, identity document and local are carried into the allowance
            // query.
            P_OrderIdentityInfo ied = new P_OrderIdentityInfo
            {
                storeCode = paramInfo.storeCode
                , sktno = paramInfo.sktno
                , idNo = paramInfo.idNo
                , idType = paramInfo.idType                
                , local = paramInfo.local
            };

            //查询顾客返回身份证明信息
            R_OrderIdentityInfo identityOrder = null;
            //顾客的
            bool isV = TaxOrderProc.Query_KAB_ED_Info(ied, out identityOrder, out msgInfo, false);
            // The allowance query must succeed before the tax check runs; on failure its msgInfo
            // is returned.
            if (!isV)
                return false;
            string jsonStr;
            // int.Parse of storeCode here is outside any try, so a non-numeric store code throws
            // to the caller.
            bool ret = OrderProc.QueryGoodsTax_Check(int.Parse(paramInfo.storeCode), paramInfo.orderNo, goodsList, out msgInfo, out jsonStr, paramInfo.idType, paramInfo.idNo);
            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取消订单库存锁定
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CancelOrderInventoryLock(string SMG_hyid, BaseOrderInfo paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            // Loads the order by store and order number and passes it to
            // DoCancelOrderInventoryLock with that method's default status and fscs.
            msgInfo = null;
            //1、订单必要信息检查
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E1003("ddly", "订单来源无效");
                return false;
            }

            // storeCode is not checked. It is parsed inside the try below, so a bad value becomes
            // an E1002 error.
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E1003("orderNo", "订单号无效");
                return false;
            }

            TicketInfo ticketInfo = null;

            try
            {
                // A null ticket means the order was not found; msgInfo is then whatever
                // GetOrderInfo set.
                ticketInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo,out msgInfo);
                if(ticketInfo == null)
                {
                    return false;
                }

                bool isV = DoCancelOrderInventoryLock(ticketInfo, out msgInfo);
                if (!isV)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("库存冲红！" + paramInfo.orderNo, "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 库存冲红
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DoCancelOrderInventoryLockOld(TicketInfo ticketInfo, out CommonService.PubData.MsgInfo msgInfo, bool saveLS = false)
        {
            // Releases an order's stock and allowance, then deletes its POS_CH record. The method
            // returns true in every case, even after an exception, so only msgInfo tells a caller
            // that a step failed.
            try
            {

                bool isSucc = true;

                //获取门店配置
                CommonService.Utils.Common.ConfigData.ConfigDataItem configData = BaseService.Common.ConfigProc.GetConfigData(ticketInfo.StoreCode, out msgInfo);
                // Stock is written back only when the store's KCKZFS setting is 0 or 2.
                if (configData.KCKZFS == 0 || configData.KCKZFS == 2)
                {
                    isSucc = TaxOrderProc.UpdateKCXX(ticketInfo, out msgInfo, true);
                    if (!isSucc)
                    {

                    }
                }

                ////解冻免退税

                VELLAVAN vellavan;
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo, 0);

                // The allowance is cancelled only for a cashier with permit_freetax 1, and that
                // result replaces isSucc. Example: with KCKZFS 0, UpdateKCXX returns false; then
                // permit_freetax is 1 and Order_KAB_Cancel returns true. isSucc ends up true and
                // the POS_CH delete still runs.
                if (vellavan != null && vellavan.permit_freetax == 1)
                {
                    isSucc = TaxOrderProc.Order_KAB_Cancel(ticketInfo, out msgInfo);
                }

                ////删除冲销主表
                if (isSucc)
                {
                    // Runs only while isSucc holds. When saveLS is set, SaveVELLAVANPos_CH is also
                    // called with 1.
                    TaxOrderDB.DeletePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                    if (saveLS)
                    {
                        TaxOrderDB.SaveVELLAVANPos_CH(ticketInfo, 1);
                    }
                }

            }
            catch (Exception ex)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1002("库存冲红！" + ticketInfo.OrderNo, "", ex, "");
            }

            return true;


        }

        /// <summary>
        /// Calls UnLockKABED and then UnLockERPKC for one order, passing the same status and fscs
        /// to both. The defaults are CH_Status.WAIT_CLOSED and -1.
        /// </summary>
        public static bool DoCancelOrderInventoryLock(TicketInfo ticketInfo,out CommonService.PubData.MsgInfo msgInfo, 
            CH_Status staus = CH_Status.WAIT_CLOSED, int fscs = -1)
        {
            bool isSucc;
            try
            {
                isSucc = TaxOrderProc.UnLockKABED(ticketInfo, "", staus, out msgInfo, fscs);
                //解锁dataProvider中每日总库存
                isSucc = TaxOrderProc.UnLockERPKC(ticketInfo, "", staus, out msgInfo, fscs) && isSucc;
            }
            catch (Exception ex)
            {
                // An exception from either call returns false here. A failure reported through a
                // return value reaches the return below instead.
                msgInfo = CommonService.PubData.ErrorMsg.E1002("冲红！" + ticketInfo.OrderNo, "", ex, "");
                return false;
            }

            // False when either release failed; the stock lock is released even after the allowance one fails.
            return isSucc;
        }

        /// <summary>
        /// Converts the original order lines and the ticket into a P_SaveORDERINFO with
        /// MakeP_SaveORDERINFO and submits it through PlatformProc.SaveORDERINFO. The outcome is
        /// then recorded on the order with TaxOrderDB.UpDatePos_DDHL_JD.
        /// </summary>
        public static bool DOPostJDOrdertoZT(List<OrderService.Data.OrderCommReqAndRes.OriginalOrderList> originalOrderLists, TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;

            // No try surrounds these calls, so exceptions from them, including int.Parse of
            // StoreCode, reach the caller.
            PlatformService.Data.PlatformOrderData.P_SaveORDERINFO p_SaveORDERINFO = MakeP_SaveORDERINFO(originalOrderLists, ticketInfo, out msgInfo);

            PlatformService.Data.PlatformOrderData.R_SaveORDERINFO r_SaveORDERINFO;

            string returnMsg;

            r_SaveORDERINFO = PlatformProc.SaveORDERINFO(p_SaveORDERINFO, out returnMsg);
            
            // A null response counts as failure, and the order record is updated with an empty
            // number, flag 0 and the platform's returnMsg.
            if (r_SaveORDERINFO == null)
            {
                msgInfo = ErrorMsg.E2001("上传家电订单到erp失败");
                OrderService.Order.TaxOrderDB.UpDatePos_DDHL_JD(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, "", 0, returnMsg, out msgInfo);
                return false;
            }
            else
            {
                // On success the returned XSDDBH is stored as JSON, with flag 1 and a success
                // text.
                OrderService.Order.TaxOrderDB.UpDatePos_DDHL_JD(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 
                    JsonHelper.ToJson(r_SaveORDERINFO.XSDDBH), 1, "成功！", out msgInfo);
                return true;
            }           
        }

    }
}
