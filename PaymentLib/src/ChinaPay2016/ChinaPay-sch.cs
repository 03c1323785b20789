/*
 * Queries the status of an earlier ChinaPay order. ChinaPay_Sch signs the query fields with the
 * shared SecssUtil obj and URL-encodes them into a query string. It sends that string to Schuri
 * through GetResponse and passes the reply text to MakeSchCall. MakeSchCall checks respCode,
 * rebuilds the reply as a Hashtable for obj.verify and maps OrderStatus to a CallBackInfo. It
 * reads single fields with GetValueFormStrs.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;

namespace PaymentLib.ChinaPay2016
{
    public class ChinaPaySchInfo
    {
        /// <summary>
        /// Sent as MerOrderNo in the query.
        /// </summary>
        private string _OrderID;
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }

        /// <summary>
        /// Split into TranDate and TranTime of the query, the same way Pay splits TransTime.
        /// </summary>
        private DateTime _transDate;
        /// <summary>
        /// 原交易时间
        /// </summary>
        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }
        private string _Resv;
        /// <summary>
        /// 商户保留域
        /// </summary>
        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }

    }
    public partial class ChinaPay : PayBase
    {
        public CallBackInfo ChinaPay_Sch(ChinaPaySchInfo info)
        {
            // On a signing error only Msg is set before returning; the request-failure path below
            // sets Error.
            CallBackInfo retCallInfo = new CallBackInfo();
            //组装交易查询
            string tDate = info.TransDate.ToString("yyyyMMdd");
            string tTime = info.TransDate.ToString("HHmmss");

            System.Collections.Hashtable hs = new System.Collections.Hashtable();

            // Version and TranType differ from the payment request, while BusiType matches it.
            hs.Add("Version", "20140728");
            hs.Add("BusiType", "0001");
            hs.Add("TranType", "0502");
            hs.Add("MerId", this.baseinfo.Merid);
            hs.Add("MerOrderNo", info.OrderID);
            hs.Add("TranDate", tDate);
            hs.Add("TranTime", tTime);

            obj.sign(hs);
            obj.getSign();
            if (!"00".Equals(obj.getErrCode()))
            {
                retCallInfo.Msg = "chkValue is error." + obj.getErrCode() + "," + obj.getErrMsg();
                return retCallInfo;
            }

            String chkValue = obj.getSign();
            hs.Add("Signature", chkValue);

            StringBuilder HTMLDATA = new StringBuilder();

            int i = 0;
            string encodedValue = "";
            // Values are URL-encoded as UTF-8 and keys are written as they are, joined by "&" in
            // Hashtable enumeration order.
            foreach (System.Collections.DictionaryEntry de in hs)
            {
                if (i != 0) HTMLDATA.Append("&");
                encodedValue = HttpUtility.UrlEncode(de.Value.ToString(), System.Text.Encoding.UTF8);
                HTMLDATA.Append(de.Key + "=" + encodedValue);
                i++;
            }
            string retstr = "";
            // GetResponse fills retstr by reference and reports whether the request went through.
            // A false return becomes Error "request failed".
            if (GetResponse(this.baseinfo.Schuri + "?" + HTMLDATA.ToString(), ref retstr, System.Text.Encoding.UTF8))
            {
                return MakeSchCall(retstr);
            }
            else
            {
                retCallInfo.Type = SuccessType.Error;
                retCallInfo.Msg = "请求失败";
            }
            return retCallInfo;

        }
        /// <summary>
        /// Sch回调
        /// </summary>
        /// <param name="retstr"></param>
        /// <returns></returns>
        private CallBackInfo MakeSchCall(string retstr)
        {
            CallBackInfo retCallInfo = new CallBackInfo();
            // respCode "0000" means the query itself succeeded; any other code puts respCode and
            // respMsg into Msg as Error.
            if (GetValueFormStrs(retstr, "respCode") == "0000")
            {
                Hashtable hashTables = new Hashtable();
                string[] fieldPairs = retstr.Split('&');
                string fieldName = "";
                string fieldValue = "";
                // Every pair must contain "=": without one, IndexOf gives -1 and Substring(0, -1)
                // throws. A repeated field name makes Add throw. Values are kept exactly as
                // received.
                for (int i = 0; i < fieldPairs.Length; i++)
                {
                    int n = fieldPairs[i].IndexOf('=');
                    fieldName = fieldPairs[i].Substring(0, n);
                    fieldValue = fieldPairs[i].Substring(n + 1);
                    hashTables.Add(fieldName, fieldValue);
                } //endfor

                string orderid = GetValueFormStrs(retstr, "MerOrderNo");
                string orderstate = GetValueFormStrs(retstr, "OrderStatus");
                string orderamount = GetValueFormStrs(retstr, "OrderAmt");
                string ordercurry = GetValueFormStrs(retstr, "CurryNo");
                string Reserved = GetValueFormStrs(retstr, "TranReserved");

                string CompleteDate = GetValueFormStrs(retstr, "CompleteDate");
                string CompleteTime = GetValueFormStrs(retstr, "CompleteTime");
                string Qid = GetValueFormStrs(retstr, "AcqSeqId");
                // Verification runs over the whole reply table; the values extracted above are
                // used only after it reports "00".
                obj.verify(hashTables);

                if (!"00".Equals(obj.getErrCode()))
                {
                    retCallInfo.Type = SuccessType.Error;
                    retCallInfo.Msg = GetValueFormStrs(retstr, "respCode") + GetValueFormStrs(retstr, "respMsg");
                }
                else
                {
                    if (orderstate == "0000")
                    {
                        retCallInfo.Type = SuccessType.Success;
                        retCallInfo.OrderNumber = orderid;
                        retCallInfo.OrderAmount = Convert.ToInt32(orderamount);
                        // "CNY" maps to RMB and any other currency code to MB.
                        retCallInfo.OrderCurrency = ordercurry == "CNY" ? CurrencyType.RMB : CurrencyType.MB;
                        retCallInfo.Qid = Qid;
                        // OrderAmt must be integer text for Convert.ToInt32. The completion date
                        // and time are joined and parsed as yyyyMMddHHmmss.
                        retCallInfo.RespTime = DateTime.ParseExact(CompleteDate + CompleteTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                        retCallInfo.CupReserved = Reserved;
                    }
                    else
                    {
                        retCallInfo.Type = SuccessType.Fail;
                        retCallInfo.Msg = "订单状态:" + orderstate;
                    }
                }
            }
            else
            {
                retCallInfo.Type = SuccessType.Error;
                retCallInfo.Msg = GetValueFormStrs(retstr, "respCode") + GetValueFormStrs(retstr, "respMsg");
            }
            retCallInfo.BankType = BankType.ChinaPay2016;
          

            // Only replies that did not succeed are logged, with the full reply text.
            if(retCallInfo.Type != SuccessType.Success){
                log.Info("查询返回数据", retstr);
            }
            return retCallInfo;
        }

        /// <summary>
        /// 根据Key获取值 （username=ABC）则KEY 为 username
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetValueFormStrs(string str, string key)
        {
            // Matching is a case-insensitive prefix test on the whole pair, so with key "OrderAmt"
            // a pair such as "OrderAmtX=5" would also match if it came first. The first match
            // wins, and its text after the first "=" is returned.
            foreach (string x in str.Split('&'))
            {
                if (x.ToLower().StartsWith(key.ToLower()))
                {
                    return x.Substring(x.IndexOf('=') + 1);
                }
            }
            // No pair starts with the key.
            return null;
        }
    }
}
