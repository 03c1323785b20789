using System;

namespace CommonService.CrmData
{
    /// <summary>
    /// 查询礼品卡的入参
    /// </summary>
    public class QueryGiftCard
    {
        public string sktno;            //收款台号
        public string req_data;         //卡号或卡码
        /// <summary>
        /// The amount is passed as text.
        /// </summary>
        public string total_amount;     //金额
    }

    /// <summary>
    /// 礼品卡
    /// </summary>
    public class R_QueryGiftCard
    {
        public int iMemberID;           //卡ID
        public string sMemberCode;      //卡号
        public int iHYKTYPE;            //卡类型
        public string mAmount;          //金额
        public string mBalance;         //余额
        /// <summary>
        /// A DateTime here, while the other CRM classes hold validity as a string. It is
        /// DateTime.MinValue when not set.
        /// </summary>
        public DateTime dateValid;      //有效期
    }
}
