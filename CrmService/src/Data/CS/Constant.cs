/*
 * Holds the gift-exchange record states: 0 while pre-exchanged and pending, 1 once exchanged.
 */
namespace CrmService.Data.CS
{
    public class Constant
    {
        /// <summary>
        /// 礼品兑换记录（EXCHANGEGIFT_CRM.TYPE）的使用状态
        /// </summary>
        public enum Status
        {
            Status_Wait_Used = 0,   //待确认（预兑换）
            Status_Used = 1         //已兑换
        }
    }
}
