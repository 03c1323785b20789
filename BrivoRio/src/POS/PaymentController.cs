/*
 * Serves four POS payment endpoints that share one shape: parse the body with GetParamObject,
 * track success in b, and map either errorModel or data into a ResultInfo whose Code is "0" on
 * success and "2002" when an exception is caught. Consume and Consume_CRM first record a payment
 * through BasePayment, then build one order pay line per distinct pay code from the card lists
 * that match the request type. They write those lines with OrderProc.OrderAddPay and call
 * CancelPayment to reverse the payment when a later step fails. Cancel reverses the payment first
 * and then writes amount "0" for the affected codes. Query only reads.
 */
using System;
using System.Collections.Generic;
using CommonService.PubData;
using System.Web.Http;
using CommonService;
using System.Web;
using System.Diagnostics;
using PaymentService;
using OrderService;
using OrderService.Order;
using BaseService.Common;
using CommonService.Utils.Common;
using static OrderService.Data.OrderCommReqAndRes;

namespace BrivoRio.Controllers.POS
{
    [RoutePrefix("cyapi/pos/payment")]
    public class PaymentController : BaseController
    {
        /// <summary>
        /// 消费支付合集接口(线下消费)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Consume")]
        public ResultInfo<object> Consume()
        {
            string action = HttpContext.Current.Request.Url.LocalPath;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            ResultInfo<object> resultModel = new ResultInfo<object>();
            MsgInfo errorModel = null;
            // CancelPayment reports into cancelError rather than errorModel, so the error of the
            // step that failed stays the one returned to the caller.
            MsgInfo cancelError = null;
            R_Payment_Consume data = null;
            bool b = false;

            try
            {
                P_Payment_Consume paramModel = GetParamObject<P_Payment_Consume>(action, false, out errorModel);
                if (errorModel == null)
                {
                    // SavePayment sits outside the inner try, so an exception it throws reaches
                    // the outer catch without any reversal; only steps after a saved payment reach
                    // the inner catch, which cancels it. When it returns false, every block below
                    // is skipped and its errorModel is reported.
                    b = BasePayment.SavePayment(paramModel, out data, out errorModel);
                    try
                    {
                        if (b)
                        {
                            List<OrderPayitem> payitemInfo = new List<OrderPayitem>();
                            P_OrderAddPay paramPayItem = new P_OrderAddPay();
                            #region 添加支付记录到
                            // For type 4, GetSKFSCode must succeed over yhqCard before any coupon
                            // line is built; when it fails, the payment is cancelled and b stays
                            // false, which skips every later block so its errorModel is reported.
                            if (paramModel.type == 4 && paramModel.yhqCard != null)
                            {
                                b = SkfsProc.GetSKFSCode(paramModel.yhqCard, out errorModel);
                                if (b)
                                {
                                    for (int i = 0; i < paramModel.yhqCard.Count; i++)
                                    {
                                        OrderPayitem payItem = new OrderPayitem();
                                        payItem.pay_code = paramModel.yhqCard[i].payCode;
                                        // Coupon lines take usedMoney as their amount, while
                                        // bmqCard and czkCard lines take amount and yhkCard lines
                                        // take Amount.
                                        payItem.pay_amount = paramModel.yhqCard[i].usedMoney;
                                        payItem.bfind = false;
                                        payitemInfo.Add(payItem);
                                    }
                                }
                                else
                                {
                                    BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                    b = false;
                                }
                            }
                            // Checking b keeps bmqCard lines out once the yhqCard step has failed;
                            // bmqCard is still read when yhqCard is null.
                            if (b && paramModel.type == 4 && paramModel.bmqCard != null)
                            {
                                for (int i = 0; i < paramModel.bmqCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.bmqCard[i].payCode;
                                    payItem.pay_amount = paramModel.bmqCard[i].amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }

                            // type 1 reads Skfs and Amount from yhkCard, and type 2 reads payCode
                            // and amount from czkCard; a type other than 1, 2 or 4 adds no lines,
                            // yet the order write below still runs.
                            if (b && paramModel.type == 1 && paramModel.yhkCard != null)
                            {
                                for (int i = 0; i < paramModel.yhkCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.yhkCard[i].Skfs;
                                    payItem.pay_amount = paramModel.yhkCard[i].Amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }
                            if (b && paramModel.type == 2 && paramModel.czkCard != null)
                            {
                                for (int i = 0; i < paramModel.czkCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.czkCard[i].payCode;
                                    payItem.pay_amount = paramModel.czkCard[i].amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }
                            #endregion
                            //将相同支付方式金额合并
                            for (int i = 0; i < payitemInfo.Count; i++)
                            {
                                // bfind marks lines already folded into an earlier line with the
                                // same code, so each code is sent once. Example: A 10, B 5, A 2.5:
                                // pass 0 adds the third into the first giving A 12.5 and marks
                                // index 2; pass 1 sends B 5; pass 2 is skipped, leaving two
                                // PayItems.
                                if (payitemInfo[i].bfind)
                                { continue; }
                                // Scanning from j = 0 counts nothing twice: any earlier line
                                // sharing this code would already have marked this one as found,
                                // so it would have been skipped.
                                for (int j = 0; j < payitemInfo.Count; j++)
                                {
                                    if (i != j)
                                    {
                                        if (payitemInfo[i].pay_code == payitemInfo[j].pay_code)
                                        {
                                            // Amounts are held as strings, so each sum goes
                                            // through StringToMoney and back through
                                            // MoneyToString, and the merged value takes
                                            // MoneyToString's format.
                                            payitemInfo[i].pay_amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(payitemInfo[i].pay_amount) + CommonUtils.StringToMoney(payitemInfo[j].pay_amount));
                                            payitemInfo[j].bfind = true;
                                        }
                                    }
                                }
                                PayItem commPayItem = new PayItem();
                                commPayItem.payCode = payitemInfo[i].pay_code;
                                commPayItem.payAmount = payitemInfo[i].pay_amount;
                                // Every merged line carries the request guid as payguid, tying the
                                // order's pay lines to this payment.
                                commPayItem.payguid = paramModel.guid;
                                paramPayItem.payList.Add(commPayItem);
                            }

                            if (b)
                            {
                                // These header fields are set only once every line has been built
                                // and GetSKFSCode, where it ran, has succeeded.
                                paramPayItem.sktno = paramModel.sktno;
                                paramPayItem.jlbh = paramModel.jlbh;
                                paramPayItem.orderNo = paramModel.orderno;
                                paramPayItem.storeCode = paramModel.storeCode;

                                R_OrderAddPay retData = null;
                                // data is replaced by a fresh object, so on success the response
                                // carries only the order's amountPayable and decMoney, not what
                                // SavePayment returned.
                                data = new R_Payment_Consume();
                                // If the order write fails, the payment is reversed but b stays
                                // false. The error reported to the caller is the order error in
                                // errorModel; if the reversal fails too, its message is added to
                                // it, as the payment is then not undone.
                                b = OrderProc.OrderAddPay("", paramPayItem, out retData, out errorModel);

                                if (b)
                                {
                                    data.amountPayable = retData.amountPayable;
                                    data.decMoney = retData.decMoney;
                                }
                                else
                                {
                                    if (!BasePayment.CancelPayment(paramModel, out data, out cancelError))//撤销支付
                                    {
                                        errorModel.msg += cancelError.msg;
                                    }
                                }
                            }
                            else
                            {
                                BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                b = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(action, this.RequestId, "支付-异常" + ex.Message);
                        // Any exception after the payment was saved, including one from
                        // OrderAddPay, reverses the payment here and forces the failure branch
                        // below.
                        BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                        b = false;
                        resultModel.Code = "2002";
                        resultModel.Msg = "支付发生异常";
                    }
                }

                // errorModel holds the error of the step that last failed: parsing, SavePayment,
                // GetSKFSCode or OrderAddPay; reversal errors stay in cancelError except when the
                // order write failed.
                if (!b)
                {
                    resultModel.Code = errorModel.code;
                    resultModel.Msg = errorModel.msg;
                    resultModel.Tips = errorModel.tips;
                }
                else
                {
                    resultModel.Code = "0";
                    // MakeResponseData is applied only on success, so failed responses carry Code,
                    // Msg and Tips but no Data.
                    resultModel.Data = data;
                    resultModel.Data = MakeResponseData(resultModel.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(action, this.RequestId, "支付-异常" + ex.Message);
                resultModel.Code = "2002";
                resultModel.Msg = "支付发生异常";
            }
            sw.Stop();
            string time = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(action + "_response]_processTime[" + time + "]_", this.RequestId, resultModel);
            return resultModel;
        }

        /// <summary>
        /// 消费支付合集接口(线下消费)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Consume_CRM")]
        public ResultInfo<object> Consume_CRM()
        {
            string action = HttpContext.Current.Request.Url.LocalPath;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            ResultInfo<object> resultModel = new ResultInfo<object>();
            MsgInfo errorModel = null;
            MsgInfo cancelError = null;
            R_Payment_Consume data = null;
            bool b = false;

            try
            {
                P_Payment_Consume paramModel = GetParamObject<P_Payment_Consume>(action, false, out errorModel);
                if (errorModel == null)
                {
                    // This call is the only difference from Consume. The coupon, card, merging,
                    // order-write and reversal steps below repeat it line for line, so a change to
                    // pay-line building in one method has to be made in both to keep the two
                    // endpoints alike.
                    b = BasePayment.SavePayment_new(paramModel, out data, out errorModel);
                    try
                    {
                        if (b)
                        {
                            List<OrderPayitem> payitemInfo = new List<OrderPayitem>();
                            P_OrderAddPay paramPayItem = new P_OrderAddPay();
                            #region 添加支付记录到
                            // As in Consume, a GetSKFSCode failure reverses the payment and clears
                            // b, so every later block is skipped and that error is reported.
                            if (paramModel.type == 4 && paramModel.yhqCard != null)
                            {
                                b = SkfsProc.GetSKFSCode(paramModel.yhqCard, out errorModel);
                                if (b)
                                {
                                    for (int i = 0; i < paramModel.yhqCard.Count; i++)
                                    {
                                        OrderPayitem payItem = new OrderPayitem();
                                        payItem.pay_code = paramModel.yhqCard[i].payCode;
                                        payItem.pay_amount = paramModel.yhqCard[i].usedMoney;
                                        payItem.bfind = false;
                                        payitemInfo.Add(payItem);
                                    }
                                }
                                else
                                {
                                    BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                    b = false;
                                }
                            }
                            if (b && paramModel.type == 4 && paramModel.bmqCard != null)
                            {
                                for (int i = 0; i < paramModel.bmqCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.bmqCard[i].payCode;
                                    payItem.pay_amount = paramModel.bmqCard[i].amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }

                            if (b && paramModel.type == 1 && paramModel.yhkCard != null)
                            {
                                for (int i = 0; i < paramModel.yhkCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.yhkCard[i].Skfs;
                                    payItem.pay_amount = paramModel.yhkCard[i].Amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }
                            if (b && paramModel.type == 2 && paramModel.czkCard != null)
                            {
                                for (int i = 0; i < paramModel.czkCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.czkCard[i].payCode;
                                    payItem.pay_amount = paramModel.czkCard[i].amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }
                            #endregion
                            //将相同支付方式金额合并
                            for (int i = 0; i < payitemInfo.Count; i++)
                            {
                                if (payitemInfo[i].bfind)
                                { continue; }
                                for (int j = 0; j < payitemInfo.Count; j++)
                                {
                                    if (i != j)
                                    {
                                        if (payitemInfo[i].pay_code == payitemInfo[j].pay_code)
                                        {
                                            // Same merge as in Consume: the amounts of equal codes
                                            // are summed as money and stored back as a string on
                                            // the first line holding that code.
                                            payitemInfo[i].pay_amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(payitemInfo[i].pay_amount) + CommonUtils.StringToMoney(payitemInfo[j].pay_amount));
                                            payitemInfo[j].bfind = true;
                                        }
                                    }
                                }
                                PayItem commPayItem = new PayItem();
                                commPayItem.payCode = payitemInfo[i].pay_code;
                                commPayItem.payAmount = payitemInfo[i].pay_amount;
                                commPayItem.payguid = paramModel.guid;
                                paramPayItem.payList.Add(commPayItem);
                            }

                            if (b)
                            {
                                paramPayItem.sktno = paramModel.sktno;
                                paramPayItem.jlbh = paramModel.jlbh;
                                paramPayItem.orderNo = paramModel.orderno;
                                paramPayItem.storeCode = paramModel.storeCode;

                                R_OrderAddPay retData = null;
                                data = new R_Payment_Consume();
                                // On a failed order write the payment is reversed; if that
                                // reversal also fails, its message is appended to the order error
                                // the caller receives.
                                b = OrderProc.OrderAddPay("", paramPayItem, out retData, out errorModel);

                                if (b)
                                {
                                    data.amountPayable = retData.amountPayable;
                                    data.decMoney = retData.decMoney;
                                }
                                else
                                {
                                    if (!BasePayment.CancelPayment(paramModel, out data, out cancelError))//撤销支付
                                    {
                                        errorModel.msg += cancelError.msg;
                                    }
                                }
                            }
                            else
                            {
                                BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                b = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(action, this.RequestId, "支付-异常" + ex.Message);
                        // Reverses the saved payment whenever a later step throws, so b is false
                        // and the failure branch below builds the response.
                        BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                        b = false;
                        resultModel.Code = "2002";
                        resultModel.Msg = "支付发生异常";
                    }
                }
                if (!b)
                {
                    resultModel.Code = errorModel.code;
                    resultModel.Msg = errorModel.msg;
                    resultModel.Tips = errorModel.tips;
                }
                else
                {
                    resultModel.Code = "0";
                    resultModel.Data = data;
                    resultModel.Data = MakeResponseData(resultModel.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(action, this.RequestId, "支付-异常" + ex.Message);
                resultModel.Code = "2002";
                resultModel.Msg = "支付发生异常";
            }
            sw.Stop();
            string time = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(action + "_response]_processTime[" + time + "]_", this.RequestId, resultModel);
            return resultModel;
        }

        /// <summary>
        /// 取消支付接口(线下消费)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Cancel")]
        public ResultInfo<object> Cancel()
        {
            string action = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ResultInfo<object> resultModel = new ResultInfo<object>();
            MsgInfo errorModel = null;
            MsgInfo cancelError = null;
            R_Payment_Consume data = null;
            bool b = false;

            try
            {
                // The second argument is true here and in Query, but false in both Consume
                // methods.
                P_Payment_Consume paramModel = GetParamObject<P_Payment_Consume>(action, true, out errorModel);

                if (errorModel == null)
                {

                    // The payment is reversed before anything else; order lines are updated only
                    // after the reversal succeeds, and a failed reversal reports its own
                    // errorModel.
                    b = BasePayment.CancelPayment(paramModel, out data, out errorModel);

                    if (b)
                    {
                        //2019-09-19 新增支付金额修改逻辑
                        int proAmount = 0;
                        List<OrderPayitem> payitemInfo = new List<OrderPayitem>();
                        if (paramModel.type == 4)
                        {
                            #region 优惠券支付方式修改
                            // For type 4, coupon codes come from GetSKFSCode exactly as in
                            // Consume, and bmqCard lines are added only if that step succeeded.
                            b = SkfsProc.GetSKFSCode(paramModel.yhqCard, out errorModel);
                            if (b)
                            {
                                for (int i = 0; i < paramModel.yhqCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.yhqCard[i].payCode;
                                    payItem.pay_amount = paramModel.yhqCard[i].usedMoney;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }
                            else
                            {
                                BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                b = false;
                            }
                            if (b && paramModel.bmqCard != null)
                            {
                                for (int i = 0; i < paramModel.bmqCard.Count; i++)
                                {
                                    OrderPayitem payItem = new OrderPayitem();
                                    payItem.pay_code = paramModel.bmqCard[i].payCode;
                                    payItem.pay_amount = paramModel.bmqCard[i].amount;
                                    payItem.bfind = false;
                                    payitemInfo.Add(payItem);
                                }
                            }

                            //将相同支付方式金额合并
                            for (int i = 0; i < payitemInfo.Count; i++)
                            {
                                // The merge sums amounts by code as in Consume, but the sums are
                                // not sent: each distinct code is written to the order with amount
                                // "0".
                                if (payitemInfo[i].bfind)
                                { continue; }
                                for (int j = 0; j < payitemInfo.Count; j++)
                                {
                                    if (i != j)
                                    {
                                        if (payitemInfo[i].pay_code == payitemInfo[j].pay_code)
                                        {
                                            payitemInfo[i].pay_amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(payitemInfo[i].pay_amount) + CommonUtils.StringToMoney(payitemInfo[j].pay_amount));
                                            payitemInfo[j].bfind = true;
                                        }
                                    }
                                }
                                // A new request and a separate OrderAddPay call are made for each
                                // distinct code, so with codes A, B, A the order is written twice,
                                // for A and then B. The response's amounts come from the last
                                // call. Only orderNo and storeCode are set, unlike Consume, which
                                // also sets sktno and jlbh.
                                P_OrderAddPay paramPayItem = new P_OrderAddPay();
                                PayItem commPayItem = new PayItem();
                                commPayItem.payCode = payitemInfo[i].pay_code;
                                commPayItem.payAmount = "0";
                                commPayItem.payguid = paramModel.guid;
                                paramPayItem.payList.Add(commPayItem);
                                paramPayItem.orderNo = paramModel.orderno;
                                paramPayItem.storeCode = paramModel.storeCode;
                                R_OrderAddPay retData = null;
                                data = new R_Payment_Consume();
                                // b is reassigned on each pass, so after the loop it reflects the
                                // write for the last distinct code.
                                b = OrderProc.OrderAddPay("", paramPayItem, out retData, out errorModel);
                                if (b)
                                {
                                    data.amountPayable = retData.amountPayable;
                                    data.decMoney = retData.decMoney;
                                }
                                else
                                {
                                    BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                                    b = false;
                                }
                            }

                            #endregion
                        }
                        else
                        {
                            #region 现在那个支付方式修改
                            // Every type other than 4 writes a single line for the request's code,
                            // with the amount taken from proAmount.
                            P_OrderAddPay paramPayItem = new P_OrderAddPay();
                            PayItem commPayItem = new PayItem();
                            commPayItem.payCode = paramModel.code;
                            // proAmount is never changed from 0, so this line always sets the
                            // code's amount to MoneyToString(0).
                            commPayItem.payAmount = CommonUtils.MoneyToString(proAmount);
                            commPayItem.payguid = paramModel.guid;
                            paramPayItem.payList.Add(commPayItem);
                            paramPayItem.orderNo = paramModel.orderno;
                            paramPayItem.storeCode = paramModel.storeCode;

                            R_OrderAddPay retData = null;
                            data = new R_Payment_Consume();
                            b = OrderProc.OrderAddPay("", paramPayItem, out retData, out errorModel);
                            if (b)
                            {
                                data.amountPayable = retData.amountPayable;
                                data.decMoney = retData.decMoney;
                            }
                            else
                            {
                                BasePayment.CancelPayment(paramModel, out data, out cancelError);//撤销支付
                            }
                            #endregion
                        }
                    }
                    // data is wrapped in BaseResponseData only when both the reversal and the
                    // order writes succeeded.
                    if (b)
                    {
                        // Cancel wraps data in BaseResponseData<> before MakeResponseData, while Consume passes
                        // data directly.
                        resultModel.Data = new BaseResponseData<R_Payment_Consume>(data);
                        resultModel.Data = MakeResponseData(resultModel.Data);
                    }
                }

                if (!b)
                {
                    resultModel.Code = errorModel.code;
                    resultModel.Msg = errorModel.msg;
                    resultModel.Tips = errorModel.tips;
                }
                else
                {
                    // Data was already set above, so success only needs the code here.
                    resultModel.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(action, this.RequestId, "取消支付-异常" + ex.Message);
                resultModel.Code = "2002";
                resultModel.Msg = "取消支付发生异常";
            }
            sw.Stop();
            string time = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(action + "_response]_processTime[" + time + "]_", this.RequestId, resultModel);
            return resultModel;
        }

        /// <summary>
        /// 查询支付接口(线下消费)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Query")]
        public ResultInfo<object> Query()
        {
            string action = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ResultInfo<object> resultModel = new ResultInfo<object>();
            MsgInfo errorModel = null;
            R_Payment_Query data = null;
            bool b = false;

            try
            {
                // Only reads payment state, so no reversal is involved; a false result or a parse
                // error goes straight to the failure branch.
                P_Payment_Query paramModel = GetParamObject<P_Payment_Query>(action, true, out errorModel);

                if (errorModel == null)
                {
                    b = BasePayment.QueryPayment(paramModel, out data, out errorModel);

                    if (b)
                    {
                        // Data is set only when QueryPayment succeeds, so a failed query returns
                        // the error fields with no Data.
                        resultModel.Data = data;
                        resultModel.Data = MakeResponseData(resultModel.Data);
                    }
                }

                if (!b)
                {
                    resultModel.Code = errorModel.code;
                    resultModel.Msg = errorModel.msg;
                    resultModel.Tips = errorModel.tips;
                }
                else
                {
                    resultModel.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(action, this.RequestId, "查询支付-异常" + ex.Message);
                resultModel.Code = "2002";
                resultModel.Msg = "查询支付发生异常";
            }
            sw.Stop();
            string time = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(action + "_response]_processTime[" + time + "]_", this.RequestId, resultModel);
            return resultModel;
        }
    }
}
