namespace CommonService.PubData
{
    /// <summary>
    /// rate is a string ratio, so callers parse it. The remaining flags are numeric codes with no
    /// defaults.
    /// </summary>
    public class BasePay
    {
        public int payCode;  // 支付币种
        public string payName;   //支付方式名称
        public int payType;      //支付分类
        
        
        public int yhqId;//优惠券ID
        public int changeType; // 找零方式
        public int zlclfs; //找零处理方式
        public int xssx; //显示顺序 
        public int isCoded;  //手机闪付码和本地二维码支付 是否验证二维码
        public string rate; //扫码支付折算比

        public int yedy;//允许透支
        public string writeCashSign;//会员卡盘库加上签名
        public int bj_ys; //支付币种编号 优先渠道
        public string hy_bj; //找零标记 是否可以兑换会员
        public string czk_bj; //找零标记 是否可以兑换储值卡
    }
}
