/*
 * Sends POS payment requests to the PrivoLix channel and records their outcomes in
 * ORDER_PAYMENT_DETAIL. Each operation method copies the caller's P_PosO2OPay and optional
 * BasePrivoLixCFG into a PosO2ORequest through reqTransform. It then hands that request to the O2O
 * processing library and maps the PosO2OResponse back into an R_PosO2OPay with respTransform.
 * PreSave writes a pending STATUS 0 row from request data, and Save writes a finished STATUS 1 row
 * from response data; both number rows within an order by the next INX. Request logging goes
 * through ToLogJson, which masks the merchant key while it serializes, and the class keeps no
 * state between calls besides its constants.
 */
using System;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.Utils.Common;
using PosProcLibrary.Proc;
using CommonService.PubData;
using PosProcLibrary.Data;
using PosProcLibrary;
using CommonService.Utils.Db;
using System.Data;
using CommonService.Utils;

namespace ThirdPartyInterface.PrivoLix
{
    public class PrivoLixProc : BaseInterface
    {
        /// <summary>
        /// PRIVOLIX
        /// </summary>
        private const string THIRDPARTY = "PrivoLix";
        private const string appSale = "PrivoLix Sale";
        private const string appQuery = "PrivoLix Query";
        private const string appRefund = "PrivoLix Refund";
        private const string appCancel = "PrivoLix Cancel";
        private const string appInit = "PrivoLix Init";
        private const string appInitFace = "PrivoLix InitFace";

        /// <summary>
        /// 撤销
        /// </summary>
        public int Cancel(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_Cancel]";
            // PosId is read before the try block, so a null request throws to the caller instead
            // of producing a failure response; the other operation methods behave the same way.
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            // Creating response up front keeps the out parameter non-null on every return path,
            // including the exception path, which only fills returnMsg.
            response = new R_PosO2OPay();
            try
            {
                // reqTransform returns true on every path, so in practice failures in building the
                // request arrive as exceptions caught below.
                if (!this.reqTransform(request, basePrivoLix, out req))
                {
                    LogHelper.Info(logCateogory + deviceId, "取消付款失败:传给privolix入参拼接失败", "O2O");
                    response.returnMsg = "取消付款失败：传给privolix入参拼接失败";
                    return -1;
                }
                // Cancel goes through O2OSaleProc_PrivoLix. Every other operation in this class
                // goes through O2OSaleProc.
                iResult = PosProcLibrary.Proc.O2OSaleProc_PrivoLix.PosPay_o2o_PrivoLix(req, out res);
                // A null library response forces -1 even if the library returned a success code;
                // here response keeps the empty object with no returnMsg, whereas Consume explains
                // the empty reply.
                if (res == null) { iResult = -1; }
                else
                {
                    // respTransform builds a new object, so anything set on the initial response
                    // is replaced, not merged.
                    response = this.respTransform(res);
                }
                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "取消付款失败：" + ex.Message, "O2O");
                response.returnMsg = "取消付款失败：" + ex.Message;
                return -1;
            }

        }

        /// <summary>
        /// 消费
        /// </summary>
        public int Consume(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_Consume]";
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            response = new R_PosO2OPay();
            try
            {
                if (!this.reqTransform(request, basePrivoLix, out req))
                {
                    LogHelper.Info(logCateogory + deviceId, "消费失败：入参失败", "O2O");
                    response = new R_PosO2OPay();
                    response.returnMsg = "消费失败：入参失败";
                    return -1;
                }
                // ToLogJson masks a non-empty MchKey only while serializing and then restores it,
                // so the same req can be sent to the library on the next line.
                LogHelper.Info(logCateogory + deviceId, "消费请求：", ToLogJson(req));
                // When a response arrives, the library's return code is passed back to the caller
                // unchanged.
                iResult = O2OSaleProc.PosPay_o2o(req, out res);
                if (res == null)
                {
                    iResult = -1;
                    response.returnMsg = "消费失败：接口返回为空";
                }
                else
                {
                    response = this.respTransform(res);
                }
                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "消费失败：" + ex.Message, "O2O");
                // A fresh response discards any partly mapped fields and leaves only the error
                // text.
                response = new R_PosO2OPay();
                response.returnMsg = "消费失败：" + ex.Message;
                return -1;
            }

        }

        /// <summary>
        /// 查询
        /// </summary>
        public int Query(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_Query]";
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            response = new R_PosO2OPay();
            try
            {
                // AppType is upper-cased, so "query" and "Query" both match QUERY; a null AppType
                // throws inside the try and returns -1 with the exception message.
                switch (request.AppType.ToUpper())
                {
                    // QUERY and SALEQUERY run identical steps: build the request, log it masked,
                    // call PosPay_o2o and map the result.
                    case "QUERY":
                        if (!this.reqTransform(request, basePrivoLix, out req))
                        {
                            LogHelper.Info(logCateogory + deviceId, "查询失败：入参失败", "O2O");
                            response = new R_PosO2OPay();
                            response.returnMsg = "查询失败：入参失败";
                            return -1;
                        }
                        string json = ToLogJson(req);
                        LogHelper.Info(logCateogory +"  "+ deviceId, " [时间:2021.05.07_1] 输入数据:" + json, "O2O");
                        iResult = O2OSaleProc.PosPay_o2o(req, out res);
                        if (res == null) { iResult = -1; }
                        else
                        {
                            response = this.respTransform(res);
                        }
                        break;
                    case "SALEQUERY":
                        if (!this.reqTransform(request, basePrivoLix, out req))
                        {
                            LogHelper.Info(logCateogory + deviceId, "查询失败：入参失败", "O2O");
                            response = new R_PosO2OPay();
                            response.returnMsg = "查询失败：入参失败";
                            return -1;
                        }
                        string json1 = ToLogJson(req);
                        LogHelper.Info(logCateogory +"  "+ deviceId, " [时间:2021.05.07_1] 输入数据:" + json1, "O2O");
                        iResult = O2OSaleProc.PosPay_o2o(req, out res);
                        if (res == null) { iResult = -1; }
                        else
                        {
                            response = this.respTransform(res);
                        }
                        break;
                    // REFUNDQUERY takes the same path but sends the request without logging it
                    // first.
                    case "REFUNDQUERY":
                        if (!this.reqTransform(request, basePrivoLix, out req))
                        {
                            LogHelper.Info(logCateogory + deviceId, "查询失败：入参失败", "O2O");
                            response = new R_PosO2OPay();
                            response.returnMsg = "查询失败：入参失败";
                            return -1;
                        }
                        iResult = O2OSaleProc.PosPay_o2o(req, out res);
                        if (res == null) { iResult = -1; }
                        else
                        {
                            response = this.respTransform(res);
                        }
                        break;
                    // Any other AppType makes no library call and returns -1 with a type error
                    // message.
                    default:
                        iResult = -1;
                        response = new R_PosO2OPay();
                        response.returnMsg = "交易类型[AppType]错误";
                        break;
                }

                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "查询失败：" + ex.Message, "O2O");
                response = new R_PosO2OPay();
                response.returnMsg = "查询失败：" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 退款
        /// </summary>
        public int Refund(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_Refund]";
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            response = new R_PosO2OPay();
            try
            {
                if (!this.reqTransform(request, basePrivoLix, out req))
                {
                    LogHelper.Info(logCateogory + deviceId, "退款失败：入参失败", "O2O");
                    response = new R_PosO2OPay();
                    response.returnMsg = "退款失败：入参失败";
                    return -1;
                }
                // The library call is the same PosPay_o2o entry point as Consume and Query, so
                // only the fields copied into req, such as AppType, distinguish the operation.
                iResult = O2OSaleProc.PosPay_o2o(req, out res);
                if (res == null) { iResult = -1; }
                else
                {
                    response = this.respTransform(res);
                }
                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "退款失败：" + ex.Message, "O2O");
                response = new R_PosO2OPay();
                response.returnMsg = "退款失败：" + ex.Message;
                return -1;
            }

        }

        /// <summary>
        /// 终端信息采集
        /// </summary>
        public int GetTerminalInfo(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_GetTerminalInfo]";
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            response = new R_PosO2OPay();
            try
            {
                if (!this.reqTransform(request, basePrivoLix, out req))
                {
                    LogHelper.Info(logCateogory + deviceId, "终端信息采集失败：入参失败", "O2O");
                    response = new R_PosO2OPay();
                    response.returnMsg = "终端信息采集失败：入参失败";
                    return -1;
                }
                // Same flow as Refund; only the log category and message texts differ.
                iResult = O2OSaleProc.PosPay_o2o(req, out res);
                if (res == null) { iResult = -1; }
                else
                {
                    response = this.respTransform(res);
                }
                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "终端信息采集失败：" + ex.Message, "O2O");
                response = new R_PosO2OPay();
                response.returnMsg = "终端信息采集失败：" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 终端信息采集查询
        /// </summary>
        public int TerminalInfoQuery(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response)
        {
            int iResult = -1;
            string logCateogory = "[石基_PRIVOLIX_TerminalInfoQuery]";
            string deviceId = request.PosId;
            PosO2ORequest req = null;
            PosO2OResponse res = null;
            response = new R_PosO2OPay();
            try
            {
                if (!this.reqTransform(request, basePrivoLix, out req))
                {
                    LogHelper.Info(logCateogory + deviceId, "终端信息采集查询失败：入参失败", "O2O");
                    response = new R_PosO2OPay();
                    response.returnMsg = "终端信息采集查询失败：入参失败";
                    return -1;
                }
                // Same flow as GetTerminalInfo, with its own log category and messages.
                iResult = O2OSaleProc.PosPay_o2o(req, out res);
                if (res == null) { iResult = -1; }
                else
                {
                    response = this.respTransform(res);
                }
                return iResult;
            }
            catch (Exception ex)
            {
                LogHelper.Info(logCateogory + deviceId, "终端信息采集查询失败：" + ex.Message, "O2O");
                response = new R_PosO2OPay();
                response.returnMsg = "终端信息采集查询失败：" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public bool Save(P_PosO2OPay request, R_PosO2OPay response, out MsgInfo msgInfo)
        {
            // A missing PayType defaults to the numeric WxPay code, and the default is written
            // back onto the caller's request object.
            if (string.IsNullOrEmpty(request.PayType))
            {
                request.PayType = ((int)enumPayType.WxPay).ToString();
            }

            int iReturn = -1;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            int iJylx = 0;
            string wbddh = "";
            // Maps AppType to the LX code stored with the row and picks the external order number:
            // REFUND takes the response's outRefundNo, the other listed types take outTradeNo. An
            // unlisted AppType leaves LX 0 and wbddh empty. This switch sits outside the try, so a
            // null AppType throws to the caller.
            switch (request.AppType.ToUpper())
            {
                case "SALE": iJylx = 0; wbddh = response.outTradeNo; break;
                case "SALEQUERY": iJylx = 3; wbddh = response.outTradeNo; break;
                case "QUERY": iJylx = 3; wbddh = response.outTradeNo; break;
                case "REFUND": iJylx = 2; wbddh = response.outRefundNo; break;
                case "REFUNDQUERY": iJylx = 4; wbddh = response.outTradeNo; break;
                case "CANCEL": iJylx = 1; wbddh = response.outTradeNo; break;
            }

            //保存
            try
            {
                object o = new object();
                // For query results (LX 3 or 4), if a STATUS 1 row already exists for the order
                // with WBDDH equal to wbddh or SHDDH equal to the transaction id, Save returns
                // true without inserting. Repeated queries of one trade therefore add a single
                // row, while sale, refund and cancel results are inserted on every call.
                if (iJylx == 3 || iJylx == 4)
                {
                    int iCount = 0;
                    sbSql.Length = 0;
                    sbSql.Append("SELECT COUNT(*) COUNT FROM ORDER_PAYMENT_DETAIL");
                    sbSql.Append(" WHERE ORDERNO=:ORDERNO AND STATUS=1");
                    sbSql.Append(" AND (WBDDH=:WBDDH OR SHDDH=:SHDDH)");
                    o = new { ORDERNO = request.Orderno, WBDDH = wbddh, SHDDH = response.transactionId };
                    DataTable dt = DbHelper.SelectAll(sbSql.ToString(), o);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // With no rows returned, iCount stays 0 and the insert goes ahead.
                        iCount = DbUtils.GetInt(dt.Rows[0]["COUNT"]);
                    }

                    if (iCount > 0)
                    {
                        return true;
                    }
                }

                int iInx = 0;
                sbSql.Length = 0;
                // The NVL(MAX(INX),0)+1 expression gives the next number within the order. For
                // example, rows with INX 1 and 2 yield 3, and an order with no rows yields 1. If
                // no result row comes back, iInx stays 0.
                sbSql.Append("SELECT " + DbUtils.GetNvl("NVL(MAX(INX),0)+1") + " MAXINX FROM ORDER_PAYMENT_DETAIL");
                sbSql.Append(" WHERE ORDERNO=:ORDERNO1");
                o = new { ORDERNO1 = request.Orderno };
                DataTable dt2 = DbHelper.SelectAll(sbSql.ToString(), o);
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    iInx = DbUtils.GetInt(dt2.Rows[0]["MAXINX"]);
                }

                //按PrivoLix扫码结果返回，更新收款方式
                if (request.PayCodeByResult)
                {
                    // Runs only when PayCodeByResult is set, so the recorded payment method comes
                    // from what the channel reported in memo rather than from what the POS sent.
                    if (!string.IsNullOrEmpty(response.memo))
                    {
                        sbSql.Length = 0;
                        sbSql.Append("SELECT A.CODE,A.NAME,A.TYPE FROM SKFS A");
                        sbSql.Append(" WHERE A.TYPE=:TYPE");

                        // Memo text is matched by substring in a fixed order, WeChatPay text
                        // first, then AliPay, then YLCode, and anything else maps to UPlanPay, so
                        // a memo containing both of the first two texts selects WeChatPay.
                        if (response.memo.IndexOf("微信") >= 0)
                        {
                            o = new { TYPE = (int)enumPayType.WeChatPay };
                        }
                        else if (response.memo.IndexOf("支付宝") >= 0)
                        {
                            o = new { TYPE = (int)enumPayType.AliPay };
                        }
                        else if (response.memo.IndexOf("银联二维码") >= 0)
                        {
                            o = new { TYPE = (int)enumPayType.YLCode };
                        }
                        else
                        {
                            o = new { TYPE = (int)enumPayType.UPlanPay };
                        }

                        // The first SKFS row of the chosen TYPE supplies both PayCode and PayType;
                        // when no row matches, the request keeps its own values.
                        DataTable dt1 = DbHelper.SelectAll(sbSql.ToString(), o);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            request.PayCode = DbUtils.GetInt(dt1.Rows[0]["CODE"]).ToString();
                            request.PayType = DbUtils.GetInt(dt1.Rows[0]["TYPE"]).ToString();
                        }
                    }

                    // This is set whenever PayCodeByResult is on, even with an empty memo, in
                    // which case it echoes the request's PayCode.
                    response.payCode = request.PayCode;
                }

                sbSql.Length = 0;
                sbSql.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,SHDDH,WBDDH,SCANCODE,STATUS,GUID,ISREPEAT)");
                sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:SHDDH,:WBDDH,:SCANCODE,:STATUS,:GUID,:ISREPEAT)");
                // Amounts and the transaction id come from the response, so Save needs the result
                // of a channel call; each amount passes through CommonUtils.MoneyToString. Orderno
                // fills both ORDERNO and JLBH.
                o = new
                {
                    ORDERNO = request.Orderno,
                    JLBH = request.Orderno,
                    INX = iInx,
                    SKFS = request.PayCode,
                    SKTNO = request.PosId,
                    SKTSYSNO = request.ReceiptNo,
                    JYSJ = DateTime.Now,
                    JYTYPE = request.PayType,
                    LX = iJylx,
                    SKJE = CommonUtils.MoneyToString(response.actTotalFee),
                    YHJE = CommonUtils.MoneyToString(response.couponFee),
                    YHJE_SHOP = CommonUtils.MoneyToString(response.couponFee_Shop),
                    SHDDH = response.transactionId,
                    WBDDH = wbddh,
                    SCANCODE = request.BuyerCode,
                    STATUS = 1,
                    GUID = request.Guid,
                    REPEAT = 0,
                    ISREPEAT = request.IsRepeat
                };
                // Exactly one affected row counts as success; any other count returns false with
                // an E2001 message.
                iReturn = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), o);
                if (iReturn != 1) 
                {
                    msgInfo = ErrorMsg.E2001("Save", "Save保存失败！", "");
                    return false; 
                }
            }
            catch (Exception ex) 
            {
                // Database and conversion errors are reported through msgInfo as E1002 instead of
                // being thrown; msgInfo stays null on success.
                msgInfo = ErrorMsg.E1002("Save", "", ex, "");
                return false; 
            }
            return true;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public bool PreSave(P_PosO2OPay request, out MsgInfo msgInfo)
        {
            // Unlike Save, this records the attempt from request data alone, so it can run before
            // any channel response exists and writes STATUS 0 with empty coupon amounts.
            if (string.IsNullOrEmpty(request.PayType))
            {
                request.PayType = ((int)enumPayType.WxPay).ToString();
            }

            int iReturn = -1;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            int iJylx = 0;
            // Here REFUNDQUERY maps to LX 3, while Save maps it to 4. QUERY is not listed, so it
            // falls to LX 0 like any other unlisted type. A null AppType throws before the try.
            switch (request.AppType.ToUpper())
            {
                case "SALE": iJylx = 0; break;
                case "SALEQUERY": iJylx = 3; break;
                case "REFUND": iJylx = 2; break;
                case "REFUNDQUERY": iJylx = 3; break;
                case "CANCEL": iJylx = 1; break;
            }

            //保存
            try
            {
                // An empty TotalFee becomes "0" on the caller's request, so the int.Parse below
                // yields 0. A non-numeric or out-of-range value throws and is reported as E1002.
                if (string.IsNullOrEmpty(request.TotalFee))
                {
                    request.TotalFee = "0";
                }
                object o = new object();
               

                int iInx = 0;
                sbSql.Length = 0;
                // Uses the same next-INX rule as Save, so every row inserted for an order, pending
                // or final, takes the next number in sequence.
                sbSql.Append("SELECT " + DbUtils.GetNvl("NVL(MAX(INX),0)+1") + " MAXINX FROM ORDER_PAYMENT_DETAIL");
                sbSql.Append(" WHERE ORDERNO=:ORDERNO1");
                o = new { ORDERNO1 = request.Orderno };
                DataTable dt2 = DbHelper.SelectAll(sbSql.ToString(), o);
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    iInx = DbUtils.GetInt(dt2.Rows[0]["MAXINX"]);
                }

             

                sbSql.Length = 0;
                sbSql.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,SHDDH,WBDDH,SCANCODE,STATUS,GUID)");
                sbSql.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:SHDDH,:WBDDH,:SCANCODE,:STATUS,:GUID)");
                // No duplicate check is made here, so each call adds a row. SKJE is TotalFee
                // parsed as an int and formatted by MoneyToString, and SHDDH and WBDDH come from
                // the request's own ids.
                o = new
                {
                    ORDERNO = request.Orderno,
                    JLBH = request.Orderno,
                    INX = iInx,
                    SKFS = request.PayCode,
                    SKTNO = request.PosId,
                    SKTSYSNO = request.ReceiptNo,
                    JYSJ = DateTime.Now,
                    JYTYPE = request.PayType,
                    LX = iJylx,
                    SKJE = CommonUtils.MoneyToString(int.Parse(request.TotalFee)),
                    YHJE = "",
                    YHJE_SHOP = "",
                    SHDDH = request.TransactionId,
                    WBDDH = request.OutTradeNo,
                    SCANCODE = request.BuyerCode,
                    STATUS = 0,
                    GUID = request.Guid,
                    ISREPEAT = 0
                };
                // Success requires exactly one affected row, as in Save.
                iReturn = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), o);
                if (iReturn != 1)
                {
                    msgInfo = ErrorMsg.E2001("PreSave", "PreSave保存失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("PreSave", "", ex, "");
                return false;
            }
            return true;
        }

        #region 数据转换成所需类型

        /// <summary>
        /// Copies a P_PosO2OPay field by field into a new PosO2ORequest: merchant id and log path
        /// go into Req_Base, business fields into Req_Work, and channel settings into
        /// ReqPrivolixBase. An exception during the copy propagates to the calling operation's
        /// catch block.
        /// </summary>
        private bool reqTransform(P_PosO2OPay req, BasePrivoLixCFG basePrivoLix, out PosO2ORequest res)
        {
            res = new PosO2ORequest();
            PosO2ORequest o = new PosO2ORequest();

            o.Req_Base.Mch_Id = req.Mch_Id;
            // The default log path comes from O2OSaleProc_PrivoLix. A configured logPath below
            // replaces it.
            o.Req_Base.LogPath = O2OSaleProc_PrivoLix.GetPrivolixLogpath();

            o.Req_Work.AppCode = req.AppCode;
            o.Req_Work.AppType = req.AppType;
            o.Req_Work.Attach = req.Attach;
            o.Req_Work.BuyerCode = req.BuyerCode;

            //退款交易，通道默认送原交易的通道
            if (!string.IsNullOrEmpty(req.Orderno) &&
                req.AppType == "REFUND")
            {
                o.Req_Work.Channel = req.Channel;
            }
            else
            {
                o.Req_Work.Channel = req.Channel;
            }

            o.Req_Work.ClientIp = req.ClientIp;
            o.Req_Work.Desc = req.Desc;
            o.Req_Work.OldPosId = req.OldPosId;
            o.Req_Work.OutTradeNo = req.OutTradeNo;
            o.Req_Work.OrderTime_Old = req.OrderTime_Old;
            o.Req_Work.OutTradeNo_Old = req.OutTradeNo_Old;
            o.Req_Work.PersonId = req.PersonId;
            o.Req_Work.PosId = req.PosId;
            o.Req_Work.ReceiptNo = req.ReceiptNo;
            o.Req_Work.ShopId = req.ShopId;
            o.Req_Work.Terminal_Params = req.Terminal_Params;
            o.Req_Work.TotalFee = req.TotalFee;
            o.Req_Work.TotalFee_Old = req.TotalFee_Old;
            o.Req_Work.TransactionId = req.TransactionId;
            o.Req_Work.TransactionId_Old = req.TransactionId_Old;
            o.Req_Work.Param1 = req.Param1;
            o.Req_Work.Param2 = req.Param2;
            o.Req_Work.Param3 = req.Param3;

            // Connection and merchant settings are applied only when a config with a non-empty ip
            // is supplied. Otherwise ReqPrivolixBase keeps the defaults of PosO2ORequest.
            if (basePrivoLix != null && !string.IsNullOrEmpty(basePrivoLix.ip))
            {
                // The default log path set above is copied here first, so ReqPrivolixBase gets it
                // unless a configured logPath overrides both below.
                o.ReqPrivolixBase.LogPath = o.Req_Base.LogPath;
                o.ReqPrivolixBase.Ip = basePrivoLix.ip;
                o.ReqPrivolixBase.Port = basePrivoLix.port;
                o.ReqPrivolixBase.ErpCode = basePrivoLix.erpCode;
                o.ReqPrivolixBase.IsCloud = basePrivoLix.isCloud;

                o.ReqPrivolixBase.MchId = basePrivoLix.mchid;
                o.ReqPrivolixBase.MchKey = basePrivoLix.mchKey;
                o.ReqPrivolixBase.PicWidthHeight = basePrivoLix.picWidthHeight;
                o.ReqPrivolixBase.IsUploadSp = basePrivoLix.isUploadProductToPlatform;
                o.ReqPrivolixBase.IsSPquantity = basePrivoLix.isSPquantity;
                o.ReqPrivolixBase.IsWxZfb = basePrivoLix.isWxZfb;
                o.ReqPrivolixBase.IsQueryPos = basePrivoLix.isQueryPos;
                o.ReqPrivolixBase.SelfposType = basePrivoLix.selfposType;
                o.ReqPrivolixBase.IsWechatRefundShareCoupon = basePrivoLix.isWechatRefundShareCoupon;
                o.ReqPrivolixBase.IsZFBRefundPayList = basePrivoLix.isZFBRefundPayList;
                o.ReqPrivolixBase.AlipayStoreId = basePrivoLix.alipayStoreId;
                o.ReqPrivolixBase.IsNeedTransformation = basePrivoLix.IsNeedTransformation;

                // Only when Param1 is exactly "SPDZF" is the caller's Param2 replaced by the
                // configured parm2; otherwise Param2 keeps the value copied above.
                if (!string.IsNullOrEmpty(req.Param1) && req.Param1.Equals("SPDZF"))
                {
                    o.Req_Work.Param2 = basePrivoLix.parm2;
                }

                // A configured logPath overrides both copies, so Req_Base and ReqPrivolixBase
                // always end with the same path.
                if (!string.IsNullOrEmpty(basePrivoLix.logPath))
                {
                    o.ReqPrivolixBase.LogPath = basePrivoLix.logPath;
                    o.Req_Base.LogPath = basePrivoLix.logPath;
                }
            }

            res = o;
            return true;
        }

        /// <summary>
        /// Builds a fresh R_PosO2OPay by copying each response field one to one. It does not
        /// null-check its argument, so callers test for a null response first. payCode is not set
        /// here; Save fills it when PayCodeByResult is on.
        /// </summary>
        private R_PosO2OPay respTransform(PosO2OResponse response)
        {
            R_PosO2OPay res = new R_PosO2OPay();
            res.actTotalFee = response.ActTotalFee;
            res.couponFee = response.CouponFee;
            res.couponFee_Shop = response.CouponFee_Shop;
            res.memo = response.Memo;
            res.merchantId = response.MerchantId;
            res.merchantName = response.MerchantName;
            res.orderTime = response.OrderTime;
            res.outRefundNo = response.OutRefundNo;
            res.outTradeNo = response.OutTradeNo;
            res.qrString = response.QrString;
            res.rBytes = response.RBytes;
            res.refundId = response.RefundId;
            res.returnMsg = response.ReturnMsg;
            res.tradeState = response.TradeState;
            res.transactionId = response.TransactionId;
            res.userId = response.UserId;

            return res;
        }

        /// <summary>
        /// Serializes a request for logging with the merchant key masked, leaving the request as it
        /// was once the method returns.
        /// </summary>
        private static string ToLogJson(PosO2ORequest req)
        {
            // Without ReqPrivolixBase there is no key to mask, so the request is serialized as it
            // is.
            if (req == null || req.ReqPrivolixBase == null)
            {
                return JsonHelper.ToJson(req);
            }
            string mchKey = req.ReqPrivolixBase.MchKey;
            // A non-empty key is shown as asterisks, while a null or empty key is left as it is,
            // so the log still shows whether a key was configured.
            req.ReqPrivolixBase.MchKey = string.IsNullOrEmpty(mchKey) ? mchKey : "******";
            try
            {
                return JsonHelper.ToJson(req);
            }
            finally
            {
                // The finally block restores the real key even if serialization throws, because
                // callers send this same request object to the library right after logging it and
                // would otherwise pass the masked value.
                req.ReqPrivolixBase.MchKey = mchKey;
            }
        }

        #endregion
    }
}
