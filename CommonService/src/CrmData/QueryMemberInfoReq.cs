namespace CommonService.CrmData
{
    /// <summary>
    /// 查询会员、券、储值卡的入参
    /// </summary>
    public class QueryMemberInfoReq
    {
        public string sktno;            //收款台号
        public string storeCode;        //门店编码
        /// <summary>
        /// The int fields (condType, serverBillId, codedCouponType) read 0 when not set, so 0
        /// cannot be told apart from absent.
        /// </summary>
        public int condType;            //查询条件类型
        public string condValue;        //查询条件值
        public string cardCodeToCheck;  //需校验的卡号
        public string verifyCode;       //验证码
        public string password;         //密码
        public int serverBillId;        //CRM 交易号
        public string codedCouponCode;  //编码券券码
        public int codedCouponType;     //编码券类型
        /// <summary>
        /// The amount is carried as text, not a number.
        /// </summary>
        public string couponMoney;      //用券金额
    }

    /// <summary>
    /// 开会员卡的入参
    /// </summary>
    public class OpenMemberCardReq
    {
        public string sktno;            //收款台号
        public string storeCode;        //门店编码
        /// <summary>
        /// Reads 0 when not set.
        /// </summary>
        public int ptlx;                //平台类型
        public string openid;
        public string unionid;
        public string userid;
        public string name;             //姓名
        public string mobile;           //手机号
        public string personId;         //收款员ID
        public string personName;       //收款员姓名
    }
}
