/*
 * Builds a signed ChinaPay payment request and returns it as an HTML form that submits itself to
 * the configured pay address. The SecssUtil field obj is initialised from ConfigDir in the
 * constructor and shared with the callback and query partial files. Each use calls sign or verify
 * and then reads getErrCode, where "00" means the call worked.
 */
using System;
using System.Text;
using System.Web;
using chinapaysecure;

namespace PaymentLib.ChinaPay2016
{
    public partial class ChinaPay : PayBase
    {
        /// <summary>
        /// Keeps state between calls: getErrCode, getErrMsg and getSign report on the most recent
        /// sign or verify.
        /// </summary>
        SecssUtil obj = new SecssUtil();

        private ChinaBaseInfo baseinfo;
        
        public ChinaPay(ChinaBaseInfo info)
        {
            this.baseinfo = info;

            obj.init(baseinfo.ConfigDir);
        }

        /// <summary>
        /// 支付请求
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Pay(ChinaPayInfo info)
        {
            System.Collections.Hashtable hs = new System.Collections.Hashtable();

            hs.Add("Version", "20140608");

            hs.Add("AccessType", "0");
            hs.Add("MerId", this.baseinfo.Merid);
            hs.Add("MerOrderNo", info.Orderid);
            hs.Add("RemoteAddr", info.RemoteAddr);

            string tDate = info.TransTime.ToString("yyyyMMdd");
            string tTime = info.TransTime.ToString("HHmmss");
            hs.Add("TranDate", tDate);
            hs.Add("TranTime", tTime);
            hs.Add("OrderAmt", info.Je);
            hs.Add("BusiType", "0001");
            hs.Add("MerPageUrl", this.baseinfo.Fountbackuri);
            hs.Add("MerBgUrl", this.baseinfo.Backuri);
            // Both branches of the condition send "CNY".
            hs.Add("CurryNo", info.Currtype == CurrencyType.RMB ? "CNY" : "CNY");

           

            //增加两个属性
            hs.Add("PayTimeOut", info.TimeOut.TotalMinutes);
            if (String.IsNullOrEmpty(info.CommodityMsg)) info.CommodityMsg = "商品";
            // Descriptions over 20 characters are cut to 17 characters plus "...", exactly 20 in
            // all. This cut and the default above are written back into the caller's info.
            if (info.CommodityMsg.Length > 20)
                info.CommodityMsg = info.CommodityMsg.Substring(0, 17) + "...";
            hs.Add("CommodityMsg", info.CommodityMsg);
            hs.Add("MerResv", String.IsNullOrEmpty(info.Priv) ? "" : info.Priv);

            obj.sign(hs);

            // When signing fails, the method returns an error text instead of a form, so callers
            // must tell the two apart.
            if (!"00".Equals(obj.getErrCode()))
            {
                return "chkValue is error." + obj.getErrCode() + "," + obj.getErrMsg();
            }

            String chkValue = obj.getSign();
            // Signature is added after signing, so it is not one of the signed fields.
            hs.Add("Signature", chkValue);
            return BuildRequest(hs, "POST", "提交");
        }
        /// <summary>
        /// 处理模拟HTML表单提交
        /// </summary>
        /// <param name="hs">信息集</param>
        /// <param name="strMethod">提交方式。两个值可选：post、get</param>
        /// <param name="strButtonValue">按钮显示文字</param>
        /// <returns>提交表单HTML文本</returns>
        public string BuildRequest(System.Collections.Hashtable hs, string strMethod, string strButtonValue)
        {
            StringBuilder sbHtml = new StringBuilder();

            sbHtml.Append("<form id='chinapaysubmit' name='chinapaysubmit' action='" + this.baseinfo.Payuri + "' method='" + strMethod.ToLower().Trim() + "'>");

            // Hashtable enumeration order is not defined, so the hidden fields appear in no fixed
            // order; names and values are HTML-encoded.
            foreach (System.Collections.DictionaryEntry de in hs)
            {
                sbHtml.Append("<input type='hidden' name='" + HttpUtility.HtmlEncode(Convert.ToString(de.Key)) + "' value='" + HttpUtility.HtmlEncode(Convert.ToString(de.Value)) + "'/>");
            }

            sbHtml.Append("<input type='submit' value='" + strButtonValue + "' style='display:none;'></form>");

            // The script posts the form as soon as the page loads; the hidden button only gives
            // the form a submit control.
            sbHtml.Append("<script>document.forms['chinapaysubmit'].submit();</script>");

            return sbHtml.ToString();
        }
    }
}
