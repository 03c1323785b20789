/*
 * Turns a BestPay asynchronous notification into a CallBackInfo and writes the acknowledgement
 * text back to the platform. BestPay_GetPost copies every named query-string or form field into a
 * sorted dictionary and then handles one of two payload shapes. A payload carrying resultCode is
 * reported as pending. The upper-case field set is verified through the manager field, which the
 * constructor in the other partial file creates, and mapped to success, failure or error, with
 * amounts converted from yuan text to whole fen. BestPay_ResponeBankPayAsyncResult then takes that
 * CallBackInfo, echoes UPTRANSEQ_ plus the transaction id and ends the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PaymentLib.BestPay;
using PaymentLib.BestPay.Model;
namespace PaymentLib.BestPay
{
    public partial class BestPay:PayBase
    {
        /// <summary>
        /// 翼支付回调数据
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo BestPay_GetPost(HttpContext context)
        {
            // Each branch below fills Type, Msg and whichever order fields its payload provides;
            // only BankType is common to all outcomes.
            CallBackInfo retCallinfo = new CallBackInfo();
            // The default string comparer is case-sensitive, so "resultCode" and the upper-case
            // names used further down are matched exactly as written.
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            bool isGetReqeust = false;
            retCallinfo.BankType = BankType.BestPay;
            // Any method other than GET, such as POST, is read from the form collection instead of
            // the query string.
            if (context.Request.RequestType.ToLower() == "get"){
                isGetReqeust = true;
            }
            string[] keys=null;
            if (isGetReqeust)
            {
               keys = context.Request.QueryString.AllKeys;
            }
            else {
                keys = context.Request.Form.AllKeys;
            }
            log.Info("BestPay_Call",isGetReqeust, keys);
            
            for(int i=0;i<keys.Length;i++)
            {
                // AllKeys can hold a null entry for values sent without a name, and those are
                // skipped; AllKeys lists each name once.
                if (!string.IsNullOrEmpty(keys[i]))
                {
                    if (isGetReqeust)
                    {
                        dic.Add(keys[i], context.Request.QueryString[keys[i]] == null ? "" : context.Request.QueryString[keys[i]].ToString());
                    }
                    else
                    {
                        dic.Add(keys[i], context.Request.Form[keys[i]] == null ? "" : context.Request.Form[keys[i]].ToString());
                    }
                }
            }
            log.Info("BestPay_Call", dic);
            // A request with no named fields yields Error with the "no message" text.
            if (dic.Count > 0)
            {

                //业务扣款接口 是用 UPTRANSEQ 字段进行签名校验
                    decimal am;/* 100*money*/;
                    int iam = 0;
                // The presence of resultCode selects the pending shape: only orderSeq and orderAmt
                // are read, the result is Wait rather than Success, and VerifyPayResultData is not
                // called for this shape.
                if (dic.Keys.Contains("resultCode"))
                {
                    string OrderID = GetDicValue(dic, "orderSeq");
                    if (decimal.TryParse(GetDicValue(dic, "orderAmt"), out am))
                    {
                        // Yuan to fen with the fraction dropped: "12.34" becomes 1234.00, formats
                        // as "1234.00", and the part before the point gives 1234; "12.345" gives
                        // 1234.50 and also 1234. Text that does not parse gives 0.
                        am =am * 100;
                        iam = int.Parse(am.ToString("F2").Split('.')[0]);
                    }
                    else
                    {
                        iam = 0;
                    }
                    retCallinfo.Type = SuccessType.Wait;
                    retCallinfo.OrderNumber = OrderID;
                    retCallinfo.OrderAmount = iam;
                    retCallinfo.Msg = "翼支付:正在处理";
                         
                }
                else { 
                    // The upper-case field names form the notification layout whose SIGN the
                    // manager verifies; per the note above, the signature check relies on
                    // UPTRANSEQ.
                    OrderPayAsyncResultInfo info = new OrderPayAsyncResultInfo();
                    info.UPTRANSEQ = GetDicValue(dic, "UPTRANSEQ");
                    info.MERCHANTID = GetDicValue(dic, "MERCHANTID");
                    info.TRANDATE = GetDicValue(dic, "TRANDATE");
                    info.RETNCODE = GetDicValue(dic, "RETNCODE");
                    info.RETNINFO = GetDicValue(dic, "RETNINFO");
                    info.ORDERREQTRANSEQ = GetDicValue(dic, "ORDERREQTRANSEQ");
                    info.ORDERSEQ = GetDicValue(dic, "ORDERSEQ");
                    info.ORDERAMOUNT = GetDicValue(dic, "ORDERAMOUNT");
                    info.PRODUCTAMOUNT = GetDicValue(dic, "PRODUCTAMOUNT");
                    info.ATTACHAMOUNT = GetDicValue(dic, "ATTACHAMOUNT");
                    info.CURTYPE = GetDicValue(dic, "CURTYPE");
                    info.ENCODETYPE = GetDicValue(dic, "ENCODETYPE");
                    info.BANKID = GetDicValue(dic, "BANKID");
                    info.ATTACH = GetDicValue(dic, "ATTACH");
                    info.UPREQTRANSEQ = GetDicValue(dic, "UPREQTRANSEQ");
                    info.UPBANKTRANSEQ = GetDicValue(dic, "UPBANKTRANSEQ");
                    info.PRODUCTNO = GetDicValue(dic, "PRODUCTNO");
                    info.SIGN = GetDicValue(dic, "SIGN");
                    if (this.manager.VerifyPayResultData(info))
                    {
                        // RETNCODE "0000" is the only success code; any other code is reported as
                        // Fail with Msg built as "code#info".
                        if (info.RETNCODE == "0000")
                        {
                            if (decimal.TryParse(info.ORDERAMOUNT, out am))
                            {
                                am = am * 100;
                                iam = int.Parse(am.ToString("F2").Split('.')[0]);
                            }
                            else
                            {
                                iam = 0;
                            }
                            retCallinfo.Type = SuccessType.Success;
                            retCallinfo.OrderNumber = info.ORDERSEQ;
                            retCallinfo.Qid = info.UPTRANSEQ;
                            retCallinfo.OrderAmount = iam;
                            retCallinfo.OrderCurrency = CurrencyType.RMB;
                            // VoucherNo and Qid both hold UPTRANSEQ, which the acknowledgement
                            // method echoes back. RespTime is the local time of receipt, not a
                            // time sent by the platform.
                            retCallinfo.VoucherNo = info.UPTRANSEQ;
                            retCallinfo.RespTime = System.DateTime.Now;
                        }
                        else
                        {
                            retCallinfo.Type = SuccessType.Fail;
                            retCallinfo.Msg = info.RETNCODE + "#" + info.RETNINFO;
                        }
                    }
                    else
                    {
                        // A rejected signature gives Error with the shared E1003 message, and no
                        // order fields are filled.
                        retCallinfo.Type = SuccessType.Error;
                        retCallinfo.Msg = ErrorMsg.E1003(BankType.BestPay);
                    } 
                }
                    
            }
            else
            {
                retCallinfo.Type = SuccessType.Error;
                retCallinfo.Msg = "翼支付:没有报文";
            }
            return retCallinfo;
        }

        /// <summary>
        /// 翼支付平台响应返回方法
        /// </summary>
        /// <param name="successFlag">处理是否成功</param>
        /// <param name="rMsg">返回给ChinaPayment的响应消息(UPTRANSEQ_ 加 UPTRSEQ ;即 "UPTRANSEQ_123123123") </param>
        public void BestPay_ResponeBankPayAsyncResult(bool successFlag, string rMsg,CallBackInfo call)
        {
            Dictionary<string, string> responeDic = new Dictionary<string, string>();
            // Nothing is written when processing failed, so the platform receives no
            // acknowledgement for this notification.
            if (successFlag == false)
            {
                return;
            }
            string data = "UPTRANSEQ_";
            // The id is appended only when VoucherNo is set. With a null call or an empty
            // VoucherNo, the body is just "UPTRANSEQ_". On the success path of BestPay_GetPost
            // both VoucherNo and Qid hold UPTRANSEQ, so the body reads, for example,
            // "UPTRANSEQ_123123123".
            if (call != null && !string.IsNullOrEmpty(call.VoucherNo))
            {
                data += call.Qid;
            }
            HttpContext.Current.Response.Write(data);
            // Response.End stops the page, so nothing placed after this call in the handler runs;
            // it has to be the last step.
            HttpContext.Current.Response.End();
        }
    }
}
