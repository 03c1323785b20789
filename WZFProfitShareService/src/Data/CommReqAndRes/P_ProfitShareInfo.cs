/*
 * Plain request and response classes for the profit-sharing platform; profitSharingDB reads
 * several request fields to build ORDER_PROFITSHARE rows, with out_trade_no as the row key.
 */
namespace WZFProfitShareService.Data.CommReqAndRes
{
    /// <summary>
    /// 分账平台请求参数（序列化为 JSON 发送）
    /// </summary>
    public class P_ProfitShareInfo
    {
        public string mcid { get; set; }
        public string mcname { get; set; }
        public string paytype { get; set; }
        public string shopid { get; set; }
        public string shopname { get; set; }
        public string posid { get; set; }
        public string operatorid { get; set; }
        /// <summary>
        /// profitSharingDB stores this as JLBH through int.Parse, so non-numeric or null text makes
        /// its presave fail.
        /// </summary>
        public string listno { get; set; }
        /// <summary>商户分账单号</summary>
        public string out_order_no { get; set; }
        /// <summary>平台分账单号</summary>
        public string order_id { get; set; }
        public string out_trade_no { get; set; }
        public string transaction_id { get; set; }
        public string trade_date { get; set; }
        /// <summary>金额（分）</summary>
        public int amount { get; set; }
        public string receivers { get; set; }
        public string out_return_no { get; set; }
        public string return_account_type { get; set; }
        public string return_account { get; set; }
        /// <summary>
        /// A string, unlike the int amount field.
        /// </summary>
        public string return_amount { get; set; }
        public string description { get; set; }
        public string sign { get; set; }
        public string sign_type { get; set; }
        public string systemflag { get; set; }
    }

    /// <summary>
    /// 分账平台返回数据
    /// </summary>
    public class R_ProfitShareInfo
    {
        public string returnCode { get; set; }
        public string returnMsg { get; set; }
        /// <summary>
        /// UpdateOrderProfitShareInfo counts a result code as success only when it is exactly
        /// SUCCESS, case-sensitive.
        /// </summary>
        public string resultCode { get; set; }
    }
}
