namespace CommonService.CrmData
{
    /// <summary>
    /// 卡券消费（用券付款上传 CRM）
    /// </summary>
    public class CardCouponConsume
    {
        public int cardId;              //卡ID
        public string cardCode;         //卡号
        public int couponType;          //券类型ID
        /// <summary>
        /// A double here, while CodeCoupon.usedMoney is an int in 分.
        /// </summary>
        public double usedMoney;        //用券金额
    }
}
