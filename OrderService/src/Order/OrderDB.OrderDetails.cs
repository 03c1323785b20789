/*
 * Reads and writes the detail rows that hang off an order number. These include the cashier,
 * payment lines, offered coupons with their code coupons, pending coupon rows, lottery entries,
 * delivery data, the invoiceable total, per-item sale quantity and the amount still due. Readers
 * build SQL text with a StringBuilder, bind values through ClassLibrary ParamObject instances and
 * run it with DbHelper.SelectAll. Most of them take a flag where 1 selects an SKT-prefixed table
 * and any other value selects the regular one. Each method catches its own exceptions, logs them
 * and returns null, 0, -1 or false instead of throwing. Writers run every statement on the
 * IDataProvider the caller passes in and stop at the first insert that does not affect exactly one
 * row. SaveORDER_OfferCoupon numbers coupons with INX, and GetOrderOfferCouponList uses that same
 * INX to find each coupon's code-coupon rows again.
 */
using CommonService;
using CommonService.PubData;
using DataProvider;
using System.Data;
using System;
using System.Collections.Generic;
using System.Text;
using CommonService.Utils.Db;
using OrderService.Data;
using CommonService.Utils.Common;
using CrmService.Data;
using BaseService.Common;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        /// <summary>
        /// Runs one query with sktno as the only bound value. When at least one row comes back, it
        /// copies that row's BMDM, DEPT_NAME and DEPTID columns into the three ref arguments. With
        /// no row they keep whatever the caller passed in, and storeId takes no part in the query.
        /// </summary>
        public static void TEST(int storeId, string sktno, ref string strCSMCName, ref string strCSMCDM, ref int deptid) {
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Length = 0;
                sbSql.Append(" SELECT B.XSSL,C.ZKSL");
                sbSql.Append(" WHERE A.ORDERNO =B.ORDERNO AND  A.ORDERNO =C.ORDERNO AND B.TCKT_INX=C.TCKT_INX AND B.INX=C.INX");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(sktno);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    strCSMCDM = DbUtils.GetString(dtbl.Rows[0]["BMDM"]);
                    strCSMCName = DbUtils.GetString(dtbl.Rows[0]["DEPT_NAME"]);
                    deptid = DbUtils.GetInt(dtbl.Rows[0]["DEPTID"]);
                }
            } catch (Exception ex) {
                // Any exception is logged at info level and swallowed, so a caller only notices a
                // failure by finding the ref values unchanged.
                LogHelper.Info("GetCSMCDM", "csmcdm查找异常", ex.Message, "");
            }
        }
        /// <summary>
        /// 获取订单收款员
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static Person GetOrderSKY(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0) {
            // Turns the order header's SKY column into a Person through PersonProc.GetPerson. It
            // returns null when the order has no row, SKY is zero or negative, the person lookup
            // yields null, or an exception occurs.
            Person person = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select ORDERNO,SKTNO,JLBH,FDBH,JYLX,DDLY,KSSJ,SKY,XSJE,STATUS,JYJF,OLDORDERNO");
                // flag 1 selects SKTPOS_ORDER; every other value, including the default 0, selects
                // POS_ORDER. The other readers below use the same 1-or-else switch for their
                // SKT-prefixed tables.
                if (flag == 1)
                {
                    sbSql.Append(" from SKTPOS_ORDER");
                }
                else {
                    sbSql.Append(" from POS_ORDER");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // Only the first row is read, since the order number is expected to identify a
                    // single order.
                    int skyId = DbUtils.GetInt(dtbl.Rows[0]["SKY"]);
                    if (skyId > 0) {
                        // storeId is passed as a string and the person is found by the numeric
                        // skyId. msgInfo goes straight through as the out argument, so any message
                        // PersonProc sets reaches the caller unchanged.
                        person = PersonProc.GetPerson(storeId.ToString(), "", skyId, "", out msgInfo, 0);
                        if (person != null) {
                            return person;
                        }
                    }
                }
                else {
                    // An error entry is built for the missing order and null is returned without
                    // calling PersonProc.
                    ErrorMsg.E2001("订单没有查到", "订单不存在!", "");
                    return person;
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单查找收款员异常！", ex);
                // Only the exception path assigns msgInfo here; the other exits leave whatever
                // PersonProc set, or null.
                msgInfo = ErrorMsg.E2001("订单收款员员查找异常", "订单营业员查找异常!", "");
                return person;
            }
            return person;
        }
        /// <summary>
        /// 获取订单收款详情
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static List<OrderPayitem> GetOrderPayInfo(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0) {
            List<OrderPayitem> listInfo = null;
            // Everything is delegated to OrderPaymentProc.GetOrderPayment, which fills both
            // listInfo and msgInfo through its out arguments. flag is forwarded unchanged, and "1"
            // and the empty strings are passed as they stand.
            msgInfo = null;
            try {
                OrderPaymentProc.GetOrderPayment(orderNo, "", "1", out listInfo, out msgInfo, flag, "");
            } catch (Exception ex) {
                // On an exception the method returns whatever listInfo holds at that point,
                // normally null.
                LogHelper.Error("订单" + orderNo + "订单查找收款详情异常！", ex);
                ErrorMsg.E2001("订单收款详情", "订单收款详情查找异常!", "");
                return listInfo;
            }
            return listInfo;
        }
        /// <summary>
        /// 获取订单返券信息
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static List<OfferCoupon> GetOrderOfferCouponList(int storeId, string orderNo, string sktno, out MsgInfo msgInfo, int flag = 0) {
            List<OfferCoupon> listInfo = null;
            // The result is null when the order has no non-777 coupon rows or the first query
            // fails. Otherwise it holds one OfferCoupon per row, each with its code coupons
            // attached.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select YE,JE,TYPE,NAME,VALIDDATE,INX,NOTE1,NOTE2,SPECIAL_TYPE");
                // GetProjectCode(sktno, "105") is called again for every check and every row. GD
                // adds the CODE column and HX adds LX, so which columns the rows carry depends on
                // the project code.
                if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.GD.ToString()) {
                    sbSql.Append(",CODE");
                }
                if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.HX.ToString()) {
                    sbSql.Append(",LX");
                }
                if (flag == 1) {
                    sbSql.Append(" from SKTORDER_OFFERCOUPON ");
                }
                else {
                    sbSql.Append(" from ORDER_OFFERCOUPON ");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                // Rows with TYPE 777 are excluded here and are read by GetOrderWaitOfferCouponList
                // instead, so the two methods split the table between them.
                sbSql.Append(" AND TYPE<>777");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // One OfferCoupon is built per row, in the order the database returns them. JE
                    // and YE pass through GetDouble and ToString, so an amount of 50 comes back as
                    // "50".
                    listInfo = new List<OfferCoupon>();
                    for (int i = 0; i < dtbl.Rows.Count; i++) {
                        OfferCoupon offerInfo = new OfferCoupon();
                        offerInfo.couponTypeName = DbUtils.GetString(dtbl.Rows[i]["NAME"]);
                        offerInfo.offerMoney = DbUtils.GetDouble(dtbl.Rows[i]["JE"]).ToString();
                        offerInfo.balance = DbUtils.GetDouble(dtbl.Rows[i]["YE"]).ToString();
                        offerInfo.validDate = DbUtils.GetString(dtbl.Rows[i]["VALIDDATE"]);
                        offerInfo.couponType = DbUtils.GetInt(dtbl.Rows[i]["TYPE"]);
                        offerInfo.inx = DbUtils.GetInt(dtbl.Rows[i]["INX"]);
                        offerInfo.note1 = DbUtils.GetString(dtbl.Rows[i]["NOTE1"]);
                        offerInfo.note2 = DbUtils.GetString(dtbl.Rows[i]["NOTE2"]);
                        // These checks must match the ones used when building the select. CODE and
                        // LX are only present in the result for GD and HX respectively, so reading
                        // them under another project code would ask for a missing column.
                        if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.GD.ToString()) {
                            offerInfo.special_type = DbUtils.GetString(dtbl.Rows[i]["SPECIAL_TYPE"]);
                            offerInfo.paperCouponCode = DbUtils.GetString(dtbl.Rows[i]["CODE"]);
                        }
                        if (VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.HX.ToString()) {
                            offerInfo.lx = DbUtils.GetString(dtbl.Rows[i]["LX"]);
                        }
                        listInfo.Add(offerInfo);
                    }
                }
                else {
                    // With no rows the method returns null before the code-coupon loop, so callers
                    // must treat null as "nothing found".
                    ErrorMsg.E2001("订单返券信息没有查到", "订单返券信息没有查到!", "");
                    return listInfo;
                }
                // Code coupons are matched to their parent by order number plus INX, with one
                // extra query per coupon. SaveORDER_OfferCoupon numbers coupons 0, 1, 2… in list
                // order and writes each code coupon under its parent's number. For example, the
                // second saved coupon (INX 1) gets back exactly the BMQ rows written under INX 1.
                foreach (var offerCoupon in listInfo) {//编码券
                    sbSql.Length = 0;
                    sbSql.Append("select ID,NAME,CODE,YE,TYPE,YXQ,ORDERNO,INX,NOTE1,NOTE2");
                    if (flag == 1) {
                        sbSql.Append(" from SKTORDER_OFFERCOUPON_BMQ ");
                    } else {
                        sbSql.Append(" from ORDER_OFFERCOUPON_BMQ ");
                    }
                    sbSql.Append(" where ORDERNO =:ORDERNO and INX=:INX");
                    // orderNo binds to :ORDERNO and the coupon's own inx to :INX.
                    objParam = new ClassLibrary.PackClass.ParamObject<string, int>(orderNo, offerCoupon.inx);
                    dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                    if (dtbl != null && dtbl.Rows.Count > 0) {
                        for (int i = 0; i < dtbl.Rows.Count; i++) {
                            CodeCouponPayback codeCouponPayback = new CodeCouponPayback();
                            codeCouponPayback.codeCouponId= DbUtils.GetInt(dtbl.Rows[i]["ID"]);
                            codeCouponPayback.codeCouponName= DbUtils.GetString(dtbl.Rows[i]["NAME"]);
                            codeCouponPayback.couponCode = DbUtils.GetString(dtbl.Rows[i]["CODE"]);
                            // The code coupon's YE goes through GetMoney and MoneyToString, while
                            // the parent's YE used GetDouble and ToString, so the two balances are
                            // formatted differently.
                            codeCouponPayback.balance = CommonUtils.MoneyToString(DbUtils.GetMoney(dtbl.Rows[i]["YE"]));
                            codeCouponPayback.couponType = DbUtils.GetInt(dtbl.Rows[i]["TYPE"]);
                            codeCouponPayback.dateValid = DbUtils.GetString(dtbl.Rows[i]["YXQ"]);
                            codeCouponPayback.note1 = DbUtils.GetString(dtbl.Rows[i]["NOTE1"]);
                            codeCouponPayback.note2 = DbUtils.GetString(dtbl.Rows[i]["NOTE2"]);
                            // The rows are appended to the list the coupon already holds; nothing
                            // in this method creates that list.
                            offerCoupon.codeCoupons.Add(codeCouponPayback);
                        }
                    }
                }
            } catch (Exception ex) {
                // If an exception occurs inside the code-coupon loop, the list built so far is
                // returned, and later coupons have no code coupons attached.
                LogHelper.Error("订单" + orderNo + "订单返券信息查找异常！", ex);
                ErrorMsg.E2001("订单返券信息查找异常", "订单返券信息查找异常!", "");
                return listInfo;
            }
            return listInfo;
        }
        /// <summary>
        /// 获取订单待返券信息
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc> GetOrderWaitOfferCouponList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0) {
            List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc> listInfo = null;
            // Returns only the TYPE 777 rows of the offered-coupon table as
            // SaleMoneyLeftWhenPromCalc entries. It returns null when there are none or the query
            // throws, and msgInfo stays null in every path.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select YE,JE,TYPE,NAME,VALIDDATE,INX,SPECIAL_TYPE");
                if (flag == 1) {
                    sbSql.Append(" from SKTORDER_OFFERCOUPON ");
                }
                else {
                    sbSql.Append(" from ORDER_OFFERCOUPON ");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                // This is the complement of the TYPE<>777 filter in GetOrderOfferCouponList.
                sbSql.Append(" AND TYPE=777");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    listInfo = new List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc>();
                    for (int i = 0; i < dtbl.Rows.Count; i++) {
                        CommonService.CrmData.SaleMoneyLeftWhenPromCalc waitInfo = new CommonService.CrmData.SaleMoneyLeftWhenPromCalc();
                        waitInfo.couponTypeName = DbUtils.GetString(dtbl.Rows[i]["NAME"]);
                        waitInfo.saleMoney=DbUtils.GetString(dtbl.Rows[i]["JE"]);
                        waitInfo.saleMoney = DbUtils.GetString(dtbl.Rows[i]["YE"]);
                        // ruleName receives the VALIDDATE column as text.
                        waitInfo.ruleName= DbUtils.GetString(dtbl.Rows[i]["VALIDDATE"]);
                        waitInfo.special_type= DbUtils.GetString(dtbl.Rows[i]["SPECIAL_TYPE"]);
                        listInfo.Add(waitInfo);
                    }
                }
                else {
                    ErrorMsg.E2001("订单待返券信息没有查到", "订单待返券信息没有查到!", "");
                    return listInfo;
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单待返券信息查找异常！", ex);
                ErrorMsg.E2001("订单待返券信息查找异常", "订单待返券信息查找异常!", "");
                return listInfo;
            }
            return listInfo;
        }
        /// <summary>
        /// 获取订单抽奖信息
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static List<LottoItem> GetOrderLottosList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0) {
            List<LottoItem> listInfo = null;
            // Produces one LottoItem per lottery row of the order, with CJSJ kept as a string. The
            // result is null when there are no rows or the query throws.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select CJSJ,CODE,ID,NAME");
                if (flag == 1) {
                    sbSql.Append(" from SKTORDER_LOTTO ");
                }
                else {
                    sbSql.Append(" from ORDER_LOTTO ");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    listInfo = new List<LottoItem>();
                    for (int i = 0; i < dtbl.Rows.Count; i++) {
                        LottoItem lottoInfo = new LottoItem();
                        lottoInfo.name = DbUtils.GetString(dtbl.Rows[i]["NAME"]);
                        lottoInfo.id = DbUtils.GetInt(dtbl.Rows[i]["ID"]);
                        lottoInfo.code = DbUtils.GetString(dtbl.Rows[i]["CODE"]);
                        lottoInfo.cjsj = DbUtils.GetString(dtbl.Rows[i]["CJSJ"]);
                        listInfo.Add(lottoInfo);
                    }
                }
                else {
                    ErrorMsg.E2001("订单抽奖信息没有查到", "订单抽奖信息没有查到!", "");
                    return listInfo;
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单抽奖信息查找异常！", ex);
                ErrorMsg.E2001("订单抽奖信息查找异常", "订单抽奖信息查找异常!", "");
                return listInfo;
            }
            return listInfo;
        }
        /// <summary>
        /// 订单配送信息
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static OrderDeliveryInfo GetOrderDelivery(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0) {
            OrderDeliveryInfo delivery = null;
            // Maps only the first delivery row of the order into an OrderDeliveryInfo. It returns
            // null when no row exists or an exception occurs, and msgInfo stays null in every
            // path, so null is the only signal of either case.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select ORDERNO,SKTNO,JLBH,USERID,USERNAME,USERPHONE,RECVUSERNAME,RECVPHONE,RECVADDRESS,DISTRICTCODE,REMARK,DELIVERYTYPE,DISTRICTNAME");
                if (flag == 1) {
                    sbSql.Append(" from SKTORDER_DELIVERY");
                }
                else {
                    sbSql.Append(" from ORDER_DELIVERY");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // DELIVERYTYPE is read as an int; all other mapped columns are kept as
                    // strings.
                    delivery = new OrderDeliveryInfo();
                    delivery.userId = DbUtils.GetString(dtbl.Rows[0]["USERID"]);
                    delivery.userName = DbUtils.GetString(dtbl.Rows[0]["USERNAME"]);
                    delivery.userMphone = DbUtils.GetString(dtbl.Rows[0]["USERPHONE"]);
                    delivery.recvUserName = DbUtils.GetString(dtbl.Rows[0]["RECVUSERNAME"]);
                    delivery.recvMphone = DbUtils.GetString(dtbl.Rows[0]["RECVPHONE"]);
                    delivery.recvAddress = DbUtils.GetString(dtbl.Rows[0]["RECVADDRESS"]);
                    delivery.remark = DbUtils.GetString(dtbl.Rows[0]["REMARK"]);
                    delivery.deliveryType = DbUtils.GetInt(dtbl.Rows[0]["DELIVERYTYPE"]);
                    delivery.districtCode = DbUtils.GetString(dtbl.Rows[0]["DISTRICTCODE"]);
                    delivery.districtName = DbUtils.GetString(dtbl.Rows[0]["DISTRICTNAME"]);
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单查找收款员异常！", ex);
                return delivery;
            }
            return delivery;
        }
        /// <summary>
        /// 获取订单A方式可开票金额
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static int GetOrderInvoiceMoney(string storeId, string orderNo, int flag = 0) {
            int invoiceMoney = 0;
            // Sums SKJE over the order's payment rows whose method has KPBJ = 1 in SKFS. For
            // example, 60 paid by a method flagged KPBJ 1 and 40 by one flagged 0 gives 60 before
            // GetMoney's conversion. The result is 0 when no row comes back or the query throws.
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select SUM(A.SKJE) KPJE");
                if (flag == 1)
                {
                    sbSql.Append(" from SKTORDER_PAY A");
                }
                else
                {
                    sbSql.Append(" from ORDER_PAY A");
                }
                // The comma join with "A.SKFS=B.CODE" acts as an inner join, so payment rows whose
                // method code has no SKFS row drop out of the sum.
                sbSql.Append(",SKFS B");
                sbSql.Append(" where A.ORDERNO =:ORDERNO");
                sbSql.Append(" and A.SKFS=B.CODE");
                sbSql.Append(" and B.KPBJ=1");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // GetMoney returns an int here, which becomes the method's result directly.
                    invoiceMoney = DbUtils.GetMoney(dtbl.Rows[0]["KPJE"]);
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单查开票金额异常！", ex);
                return invoiceMoney;
            }
            return invoiceMoney;
        }
        /// <summary>
        /// 获取某一笔订单中某一商品参与销售的数量（需求单 5001276490）
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="spid"></param>
        /// <param name="deptid"></param>
        /// <param name="ckdd"></param>
        /// <returns></returns>
        public static double GetOrderGoodsSaleCount(int storeId, string orderNo, int spid, int deptid, string ckdd = "", int spjx = -1) {
            double xssl = 0;
            // Sums XSSL over ORDER_ITEM rows that match the order, department and goods id. The
            // Oracle NVL default turns "no matching rows" into 0, and 0 is also returned on an
            // exception.
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select " + DbUtils.GetNvl("NVL(SUM(B.XSSL),0) YXSSL") + " from ORDER_ITEM B");
                // A non-empty ckdd adds POS_ORDER_DELIVERY to the FROM list. The same test decides
                // whether its join conditions are added below, so the table and its conditions
                // always appear together.
                if (!string.IsNullOrEmpty(ckdd)) {
                    sbSql.Append(",POS_ORDER_DELIVERY A ");
                }
                sbSql.Append("  where  B.ORDERNO =:ORDERNO AND B.DEPTID =:DEPTID AND B.SP_ID =:SP_ID");
                if (!string.IsNullOrEmpty(ckdd)) {
                    // Item rows must then match a delivery row on original order number and
                    // original FDBH, with CKBM equal to ckdd and SPJX equal to spjx. This SPJX
                    // filter applies whenever ckdd is given, including with the default spjx of
                    // -1.
                    sbSql.Append(" AND B.ORDERNO=A.ORDERNO AND A.ORDERNO_ORIGINAL = B.ORDERNO_ORIGINAL AND A.FDBH_ORIGINAL=B.FDBH_ORIGINAL AND A.CKBM=:CKBM and B.SPJX=:SPJX");
                }
                // All five values are packed in this order even when ckdd is empty and the SQL
                // names only three placeholders.
                objParam = new ClassLibrary.PackClass.ParamObject<string, int, int, string, int> (orderNo, deptid, spid, ckdd, spjx);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    xssl = DbUtils.GetDouble(dtbl.Rows[0]["YXSSL"]);
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                return xssl;
            }
            return xssl;
        }
        /// <summary>
        /// 获取某一笔订单应收款金额减去已收款金额（单位：分）=应补差额，之前判断是否有差额，所以此处个方式都要计算
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static int GetOrderAmountPayable(int storeId, string orderNo) {
            int balance = -1;
            // balance keeps -1 only when an exception is caught; otherwise it becomes XSJE from
            // POS_ORDER minus the summed SKJE from ORDER_PAY. For example, XSJE giving 10000 with
            // payments giving 9000 returns 1000. A fully paid order returns 0 and an overpaid one
            // a negative value.
            int payableBalance = 0;
            int receivableBalance = 0;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Length = 0;
                // Unlike the readers above, there is no flag here, so ORDER_PAY and POS_ORDER are
                // always used.
                sbSql.Append("select SUM(SKJE) SKJE from ORDER_PAY");
                sbSql.Append("  where ORDERNO =:ORDERNO");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // Despite its name, payableBalance holds the amount already paid; it stays 0
                    // if the query returns no row.
                    payableBalance = DbUtils.GetMoney(dtbl.Rows[0]["SKJE"]);
                }
                sbSql.Length = 0;
                sbSql.Append("select XSJE from POS_ORDER");
                sbSql.Append("  where ORDERNO =:ORDERNO");
                objParam = new ClassLibrary.PackClass.ParamObject<string>(orderNo);
                dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                    // receivableBalance holds the order's sale amount XSJE and stays 0 if the
                    // order header is not found.
                    receivableBalance = DbUtils.GetMoney(dtbl.Rows[0]["XSJE"]);
                }
                balance = receivableBalance - payableBalance;
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                return balance;
            }
            return balance;
        }
        /// <summary>
        /// Reads the DBTYPE app setting and falls back to "ORACLE" when it is missing or empty. It
        /// then returns true with msgInfo null for any input.
        /// </summary>
        public static bool CheckOrderData(int storeId, string orderNo, out MsgInfo msgInfo) {
            msgInfo = null;
            string dbType = System.Configuration.ConfigurationManager.AppSettings["DBTYPE"];
            if (string.IsNullOrEmpty(dbType)) {
                dbType = "ORACLE";
            }
            return true;
        }
        public static bool SaveOrder_Item_Pay(DataProvider.IDataProvider dataProvider, int storeId, string orderNo, string sktno,
            long  jlbh,List<OrderService.Data.GoodsPamentData> goodsPaments) {
            // Inserts one ORDER_ITEM_PAY row per entry of goodsPaments through the caller's
            // dataProvider. It returns true only when every insert affects exactly one row.
            int result = -1;
            // A null or empty list returns false before any SQL is built.
            if (goodsPaments == null || goodsPaments.Count == 0) {
                return false;
            }
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                foreach (var goodsPment in goodsPaments) {
                    sbSql.Length = 0;
                    sbSql.Append("insert into ORDER_ITEM_PAY(ORDERNO,SKTNO,JLBH,INX,TCKT_INX,SKFS,SKJE,SP_ID,GUID,DEPTID");
                    // YQBL is added to the column list when CheckVersionBig("1.14") holds. The
                    // identical check before the values list keeps columns and placeholders
                    // aligned, and both pairs must change together.
                    if (CommonUtils.CheckVersionBig("1.14")) {
                        sbSql.Append(",YQBL");
                    }
                    // YHJE and SHARERATE are added for versions above "1.24" or when the project
                    // code is HB. GetProjectCode runs again for the matching check in the values
                    // list, so it is called twice per row.
                    if (CommonUtils.CheckVersionBig("1.24")||VELLAVANProc.GetProjectCode(sktno,"105")==ProjectCode.HB.ToString()) {
                        sbSql.Append(",YHJE,SHARERATE");
                    }
                    sbSql.Append(")");
                    sbSql.Append("values (:ORDERNO,:SKTNO,:JLBH,:INX,:TCKT_INX,:SKFS,:SKJE,:SP_ID,:GUID,:DEPTID");
                    if (CommonUtils.CheckVersionBig("1.14")) {
                        sbSql.Append(",:YQBL");
                    }
                    if (CommonUtils.CheckVersionBig("1.24") || VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.HB.ToString()) {
                        sbSql.Append(",:YHJE,:SHARERATE");
                    }
                    sbSql.Append(")");
                    // All thirteen values are packed for every row, whichever optional columns the
                    // SQL names. jlbh, Yqbl and ShareRare go in as strings via + "", while Skje
                    // and Yhje go through MoneyToString.
                    objParam = new ClassLibrary.PackClass.ParamObject<string, string, string, int, int, int, string,
                        int, string, int, string, string, string>(orderNo,
                        sktno,jlbh+"", goodsPment.Inx, goodsPment.TckInx, goodsPment.Id, CommonUtils.MoneyToString(goodsPment.Skje),
                        goodsPment.GoodsId, goodsPment.GoodsGuid, goodsPment.DeptId, goodsPment.Yqbl+"",CommonUtils.MoneyToString(goodsPment.Yhje), goodsPment.ShareRare+"");
                    // Running on the caller's dataProvider means these inserts share whatever
                    // connection or transaction it carries.
                    result = DbHelper.InsertOrUpdateSql(dataProvider, sbSql.ToString(), objParam, 0);
                    // Any count other than one stops the loop and returns false. Rows already
                    // inserted for earlier entries are not removed here; undoing them is left to
                    // the caller's provider.
                    if (result != 1) {
                        LogHelper.Error("ORDER_ITEM_PAY保存失败！orderNo=" + orderNo, null);
                        return false;
                    }
                }
            } catch (Exception ex) {
                LogHelper.Error("ORDER_ITEM_PAY保存异常！orderNo=" + orderNo, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes the order's ORDER_ITEM_PAY rows, narrowed to one SKTNO when sktno is non-empty.
        /// The result is false when no row was deleted, so an order with nothing to delete reports
        /// false exactly as an exception does.
        /// </summary>
        public static bool DeleteOrder_Item_Pay(DataProvider.IDataProvider dataProvider, int storeId, string orderNo,string sktno) {
            StringBuilder sbSql = new StringBuilder();
            object objParam = null;
            try {
                sbSql.Length = 0;
                sbSql.Append(" delete from ORDER_ITEM_PAY");
                sbSql.Append(" where ORDERNO =:ORDERNO");
                if (!string.IsNullOrEmpty(sktno))
                {
                    sbSql.Append(" AND SKTNO =:SKTNO");
                }
                // Both values are packed even when the SKTNO condition was not appended.
                objParam = new ClassLibrary.PackClass.ParamObject<string, string>(orderNo,sktno);
                int result = DbHelper.DeleteSql(dataProvider, sbSql.ToString(), objParam);
                if (result <= 0) {
                    return false;
                }
            } catch (Exception ex) {
                LogHelper.Error("ORDER_ITEM_PAY删除异常！" + orderNo, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取第三方订单收款方式分摊到商品
        /// </summary>
        /// <param name="storeId">店铺</param>
        /// <param name="orderNo">订单编码</param>
        /// <returns></returns>
        public static List<GoodsPamentData> GetORDER_ITEM_OTHERPAY(string storeId, string orderNo, out MsgInfo msgInfo, int flag = -1) {
            List<GoodsPamentData> goods = null;
            // Reads the per-goods split of third-party payment methods. Each row fills only Id
            // (from SKFS), Yhje (via GetMoney) and GoodsGuid, and other GoodsPamentData fields
            // keep their defaults. The default flag of -1 selects ORDER_ITEM_OTHERPAY, like any
            // value other than 1.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                sbSql.Append("select ORDERNO,SKTNO,JLBH,SKFS,YHJE,GUID");
                if (flag == 1)
                {
                    sbSql.Append(" from SKTORDER_ITEM_OTHERPAY ");
                }
                else {
                    sbSql.Append(" from ORDER_ITEM_OTHERPAY ");
                }
                sbSql.Append(" where ORDERNO =:ORDERNO");
                // storeId is packed as a second value although the SQL names only :ORDERNO.
                objParam = new ClassLibrary.PackClass.ParamObject<string, string>(orderNo, storeId);
                DataTable dtbl = DbHelper.SelectAll(sbSql.ToString(), objParam);
                if (dtbl != null && dtbl.Rows.Count > 0) {
                     goods= new List<GoodsPamentData>();
                    for (int i = 0; i < dtbl.Rows.Count; i++) {
                        GoodsPamentData goodsInfo = new GoodsPamentData();
                        goodsInfo.Id = DbUtils.GetInt(dtbl.Rows[i]["SKFS"]);
                        goodsInfo.Yhje = DbUtils.GetMoney(dtbl.Rows[i]["YHJE"]);
                        goodsInfo.GoodsGuid = DbUtils.GetString(dtbl.Rows[i]["GUID"]);
                        goods.Add(goodsInfo);
                    }
                }
                else {
                    ErrorMsg.E2001("第三方收款方式分摊到商品没有查到", "第三方收款方式分摊到商品信息没有查到!", "");
                    return goods;
                }
            } catch (Exception ex) {
                LogHelper.Error("订单" + orderNo + "第三方收款方式分摊到商品信息查找异常！", ex);
                ErrorMsg.E2001("获取第三方收款方式分摊到商品", "第三方收款方式分摊到商品信息查找异常!", "");
                return goods;
            }
            return goods;
        }
        /// <summary>
        /// vellavan supplies the project code that decides whether LX is written. The caller's
        /// _dataProvider carries every insert.
        /// </summary>
        public static bool SaveORDER_OfferCoupon(CommonService.PubData.VELLAVAN vellavan, DataProvider.IDataProvider _dataProvider, int storeId, string orderNo, List<OfferCoupon> OfferCouponList, out MsgInfo msgInfo) {
            // Inserts each coupon into ORDER_OFFERCOUPON and its code coupons into
            // ORDER_OFFERCOUPON_BMQ, always the non-SKT tables. It returns false with msgInfo set
            // at the first insert that does not affect exactly one row.
            msgInfo = null;
            int result = -1;
            StringBuilder sbSql = new StringBuilder();
            object objParam = new object();
            try {
                // inx numbers coupons 0, 1, 2… in list order. It is written both on the coupon and
                // on each of its code coupons, and it is the key GetOrderOfferCouponList uses to
                // pair them again.
                int inx = 0;
                foreach (var OfferCoupons in OfferCouponList)
                {
                    sbSql.Length = 0;
                    // Only the HX project code writes the LX column; every other code uses the
                    // ten-column insert.
                    if (vellavan.projectCode == ProjectCode.HX.ToString()) {
                        sbSql.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,special_type,NOTE1,NOTE2,LX)");
                        sbSql.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2,:LX)");
                    }
                    else {
                        sbSql.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,special_type,NOTE1,NOTE2)");
                        sbSql.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2)");
                    }
                    // lx is always packed as the eleventh value, even when the statement has no
                    // :LX placeholder.
                    objParam = new ClassLibrary.PackClass.ParamObject<string, int, string,string, int, string,string,string,string,string,string>
                      (orderNo, inx, OfferCoupons.balance + "", OfferCoupons.offerMoney + "", OfferCoupons.couponType, OfferCoupons.couponTypeName, OfferCoupons.validDate,OfferCoupons.special_type,OfferCoupons.note1, OfferCoupons.note2, OfferCoupons.lx);
                    result = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objParam, 0);
                    if (result != 1) {
                        LogHelper.Error("返券明细保存失败！orderNo=" + orderNo, null);
                        msgInfo = ErrorMsg.E2001("返券明细保存", "保存失败！", "");
                        return false;
                    }
                    sbSql.Length = 0;
                    // A coupon whose codeCoupons is null simply writes no BMQ rows.
                    if (OfferCoupons.codeCoupons!=null) {
                        foreach (var codeCoupon in OfferCoupons.codeCoupons) {
                            sbSql.Length = 0;
                            sbSql.Append("insert into ORDER_OFFERCOUPON_BMQ(ID,NAME,CODE,YE,TYPE,YXQ,ORDERNO,INX,NOTE1,NOTE2)");
                            sbSql.Append("values (:ID,:NAME,:CODE,:YE,:TYPE,:YXQ,:ORDERNO,:INX,:NOTE1,:NOTE2)");
                            objParam = new ClassLibrary.PackClass.ParamObject<int, string, string, string, int, string, string, int, string, string>
                              (codeCoupon.codeCouponId, codeCoupon.codeCouponName, codeCoupon.couponCode, codeCoupon.balance, codeCoupon.couponType, codeCoupon.dateValid, orderNo, inx, codeCoupon.note1, codeCoupon.note2);
                            result = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), objParam, 0);
                            if (result != 1) {
                                LogHelper.Error("返券编码券明细保存失败！orderNo=" + orderNo, null);
                                msgInfo = ErrorMsg.E2001("返券编码券明细保存", "保存失败！", "");
                                return false;
                            }
                        }
                    }
                    // inx is incremented after the code coupons are written, so they carry the
                    // same number as their parent coupon.
                    inx++;
                }
            } catch (Exception ex) {
                // Any exception, including one from a null OfferCouponList, comes back as an E1002
                // message and false. Inserts already made stay on the caller's provider.
                msgInfo = ErrorMsg.E1002("返券明细保存", "", ex, "");
                return false;
            }
            return true;
        }
    }
}
