/*
 * Starts BestPay payments and queries their status through a BestPayCore held in the manager
 * field, which the callback partial file also uses for signature checks. BestPay_Pay creates the
 * order and then requests payment. It returns the platform data only when both steps report flag
 * true, and an empty string otherwise. BestPay_Search maps the JSON query result to a CallBackInfo
 * and turns every exception into Error.
 */
using System;
using PaymentLib.BestPay;
using PaymentLib.BestPay.Model;
using Newtonsoft.Json;
namespace PaymentLib.BestPay
{
    public partial class BestPay:PayBase
    {
        /// <summary>
        /// Created once per BestPay instance from the merchant settings and shared by payment,
        /// query and callback verification.
        /// </summary>
        BestPayCore manager;
        public BestPay(BestePayBaseInfo info)
        {
            manager = new BestPayCore(info);
        }
        public string BestPay_Pay(CreateOrderParamInfo info,PayOrderParamInfo payParamInfo)
        {
            string back = string.Empty;
            try
            {
                BaseResultInfo retCreateInfo;
                retCreateInfo=this.manager.CreateBestPayOrder(info);
                BaseResultInfo retPayInfo = null;
                // Payment is attempted only after the order is created. A false flag at either
                // step leaves back empty, so callers cannot tell which step failed.
                if (retCreateInfo.flag)
                {
                    retPayInfo = this.manager.PayBestPayOrder(payParamInfo);
                    if (retPayInfo.flag)
                    {
                        back = retPayInfo.data;
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the create-order info and swallowed, so the caller
                // gets the same empty string as for a refused order.
                back = string.Empty;
                log.Error("BestPay_Pay 异常", info,ex);
            }
            return back;
        }

        /// <summary>
        /// 订单查询--返回 交易状态为成功时候退款需要调用接口
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo BestPay_Search(SearchOrderPayParamInfo info)
        {
            CallBackInfo retCallinfo = new CallBackInfo();
            BaseResultInfo retSearchInfo=null;
            retCallinfo.BankType = BankType.BestPay;
            try
            {
                retSearchInfo = this.manager.SreachBestPayOrder(info);
                if (retSearchInfo.flag)
                {
                    // An empty or "null" body gives a null order, which leads to the "no result"
                    // Error below.
                    SearchOrderPayResultInfo order = JsonConvert.DeserializeObject<SearchOrderPayResultInfo>(retSearchInfo.data);

                    if (order != null)
                    {
                        // Status "B", compared without regard to case, counts as success and every
                        // other status as Fail; the order fields below are filled in both cases. A
                        // missing transStatus throws, and the catch block reports it as Error.
                        if (order.transStatus.ToUpper() == "B")
                        {
                            retCallinfo.Type = SuccessType.Success;
                        }
                        else {
                            retCallinfo.Type = SuccessType.Fail;
                        }
                        retCallinfo.OrderNumber = order.orderNo;
                        retCallinfo.Qid = order.ourTransNo;
                        // transAmt goes straight to Convert.ToInt32, so it must already be a whole
                        // amount. CupReserved carries refundFlag.
                        retCallinfo.OrderAmount = Convert.ToInt32(order.transAmt);
                        retCallinfo.OrderCurrency = CurrencyType.RMB;
                        retCallinfo.VoucherNo = order.ourTransNo;
                        retCallinfo.CupReserved = order.refundFlag;
                        retCallinfo.RespTime = System.DateTime.Now;
                    }
                    else { 
                        retCallinfo.Type = SuccessType.Error;
                        retCallinfo.Msg = ErrorMsg.E1003(BankType.BestPay) + "#查询无结果";;
                    }
                }
                else
                {
                    retCallinfo.Type = SuccessType.Error;
                    retCallinfo.Msg = ErrorMsg.E1003(BankType.BestPay) + "#" + retSearchInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                // retSearchInfo is still null here when SreachBestPayOrder itself threw.
                log.Error("BestPay_Search-异常", info, ex, retSearchInfo);
                retCallinfo.Type = SuccessType.Error;
                retCallinfo.Msg = ErrorMsg.E1003(BankType.BestPay) + "#" + ex.Message;
            }
            return retCallinfo;
        }


    }
}
