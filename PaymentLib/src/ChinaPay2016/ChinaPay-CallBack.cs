/*
 * Handles ChinaPay's background notification. The posted form is decoded into a Hashtable and
 * verified with the SecssUtil field obj, which the ChinaPay constructor initialises. The result is
 * then mapped to a CallBackInfo by OrderStatus. A failed verification returns Error before any
 * order field is read.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using chinapaysecure;

namespace PaymentLib.ChinaPay2016
{
    public partial class ChinaPay : PayBase
    {
        public CallBackInfo ChinaPay2016_GetPost(HttpContext context)
        {
            CallBackInfo retCallinfo;

            //1.　获取服务端返回信息
            Hashtable hs = new Hashtable();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < context.Request.Form.Count; i++)
            {
                string parameter = context.Request.Form.Keys[i].ToString();
                string val = context.Request.Form[i].ToString();
                // Values are URL-decoded twice, so "%2520" becomes "%20" and then a space. The
                // verified table holds the decoded values, while the log line keeps the raw ones.
                string decodedValue = HttpUtility.UrlDecode(HttpUtility.UrlDecode(val, Encoding.UTF8), Encoding.UTF8); //解02工具返回的UTF８码　
                hs.Add(parameter, decodedValue);
                sb.Append(parameter + "=" + val + "&");
            }


            log.Info("银联返回数据", context.Request.RequestType + "#" + sb.ToString());

            //2.　服务端信息验签 
            obj.verify(hs);

            //3　验签结果返回　
            if (!"00".Equals(obj.getErrCode()))
            {
                retCallinfo = new CallBackInfo()
                {
                    Type = SuccessType.Error,
                    Msg = ErrorMsg.E1003(BankType.ChinaPay2016) + obj.getErrCode() + obj.getErrMsg()
                };
                retCallinfo.BankType = BankType.ChinaPay2016;
                return retCallinfo;
            }

            // OrderStatus must be present, because its absence makes ToString throw. Only "0000"
            // means paid; any other status becomes the Fail message.
            string orderstate = hs["OrderStatus"].ToString();
            if (orderstate == "0000")
            {
                retCallinfo = new CallBackInfo()
                {
                    CupReserved = hs.ContainsKey("MerResv") ? hs["MerResv"].ToString() : "",
                    OrderAmount = Convert.ToInt32(hs["OrderAmt"].ToString()),//单位！
                    OrderCurrency = CurrencyType.RMB,
                    OrderNumber = hs["MerOrderNo"].ToString(),
                    Qid = hs["AcqSeqId"].ToString(),
                    RespTime = DateTime.ParseExact(hs["CompleteDate"].ToString() + hs["CompleteTime"].ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture),
                    Type = SuccessType.Success
                };
            }
            else
            {
                retCallinfo = new CallBackInfo()
                {
                    Type = SuccessType.Fail,
                    Msg = orderstate
                };
            }
            retCallinfo.BankType = BankType.ChinaPay2016;
            return retCallinfo;
        }


    }
}
