namespace CommonService.CrmData
{
    /// <summary>
    /// 优惠券（CRM 返回的券类型、名称、余额、有效期）
    /// </summary>
    public class Coupon
    {
        public int couponType;          //券类型ID
        public string couponTypeName;   //券类型名称
        public double balance;          //余额
        /// <summary>
        /// Kept as a string, and no date parsing happens here.
        /// </summary>
        public string validDate;        //有效期
    }

    /// <summary>
    /// 优惠券可付款限额
    /// </summary>
    public class CouponPayLimit
    {
        public int couponType;          //券类型ID
        public string couponName;       //券名称
        /// <summary>
        /// A string here, while CodeCouponPayLimit.limitMoney is a double, so converting code must
        /// handle both.
        /// </summary>
        public string limitMoney;       //可付金额
    }

    /// <summary>
    /// 编码券
    /// </summary>
    public class CodeCoupon
    {
        public int vipId;               //VIP ID
        public int couponType;          //券类型ID
        public int codeCouponId;        //编码券ID
        public string couponCode;       //券码
        public string codeCouponName;   //编码券名称
        public string validDate;        //有效期
        /// <summary>
        /// balance and limitMoney are strings while usedMoney is an int in 分. Convert them before
        /// comparing.
        /// </summary>
        public string balance;          //余额
        public string limitMoney;       //可付金额
        public int limitNumber;         //限用张数
        public int usedMoney;           //已用金额（分）
    }

    /// <summary>
    /// 编码券支付方式限制
    /// </summary>
    public class CodeCouponPayLimit
    {
        public int couponType;          //券类型ID
        public int codeCouponId;        //编码券ID
        public string codeCouponName;   //编码券名称
        public double limitMoney;       //可付金额
        public int limitNumber;         //限用张数
    }

    /// <summary>
    /// 促销计算后距离返券还差的销售金额
    /// </summary>
    public class SaleMoneyLeftWhenPromCalc
    {
        public string addupTypeDesc;    //累计方式
        public string couponTypeName;   //券名称
        public string promotionName;    //促销活动
        public string ruleName;         //返券规则
        /// <summary>
        /// The amount is carried as text.
        /// </summary>
        public string saleMoney;        //还差金额
        public string special_type;     //特殊券类型
    }
}
