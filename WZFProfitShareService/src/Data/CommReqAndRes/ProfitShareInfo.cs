/*
 * Adds the local bookkeeping that profitSharingDB writes to ORDER_PROFITSHARE: split percentage,
 * receiver account, split, shop-retained and fee amounts, order source and department. FZJE,
 * FZJE_SHOP and SXF go to the table through CommonUtils.MoneyToString, while jysj and SXFBL are
 * not among the fields its presave inserts. The receiver classes come in two shapes: name and
 * relation for adding or removing a receiver, and amount and description for a split request.
 */
using System;

namespace WZFProfitShareService.Data.CommReqAndRes
{
    /// <summary>
    /// 待分账（回退）交易
    /// </summary>
    public class ProfitShareInfo : P_ProfitShareInfo
    {
        /// <summary>交易时间</summary>
        public DateTime jysj { get; set; }
        /// <summary>分账比例（百分数）</summary>
        public int FZBL { get; set; }
        /// <summary>手续费比例</summary>
        public double SXFBL { get; set; }
        /// <summary>分账接收方账号</summary>
        public string ACCOUNT { get; set; }
        /// <summary>分账金额</summary>
        public int FZJE { get; set; }
        /// <summary>门店留存金额</summary>
        public int FZJE_SHOP { get; set; }
        /// <summary>手续费</summary>
        public int SXF { get; set; }
        /// <summary>订单来源</summary>
        public int DDLY { get; set; }
        /// <summary>部门</summary>
        public string DEPTID { get; set; }
    }

    /// <summary>
    /// 分账接收方（添加/删除接收方）
    /// </summary>
    public class ReceiverInfo
    {
        public string trans_in_type { get; set; }
        public string trans_in { get; set; }
        public string name { get; set; }
        public string relation { get; set; }
    }

    /// <summary>
    /// 分账接收方（请求分账）
    /// </summary>
    public class ReceiverInfo2
    {
        public string trans_in_type { get; set; }
        public string trans_in { get; set; }
        public int amount { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// 分账接收方（写表 RECEIVERS）
    /// </summary>
    public class ReceiverInfo_profitShare : ReceiverInfo2
    {
    }
}
