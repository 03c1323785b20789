namespace OrderService.Data
{
    /// <summary>
    /// One row of a tax-free purchase limit rule. MS_SL holds the cap as a string and must be
    /// parsed before any comparison.
    /// </summary>
    public class FreeTaxLimitItem
    {
        public int MS_SPXLID; //年龄限制
        public string MS_SPDL;
        public string MS_SPXL;
        public string MS_LBMC;
        public string MS_UNIT;           //1-单笔限定金额 2-每年限定金额
        public string MS_WSJG; //1-单笔系统提醒 2-系统屏蔽，不让销售
        public string MS_SL;//限定最大金额

    }
    /// <summary>
    /// Global tax-free purchase limits. For both purchase-count fields, 0 means unlimited, so check
    /// for 0 before comparing against a count.
    /// </summary>
    public class FreeTaxLimitConfig
    {
        public int gmjexz;//如果 ms_wsjg = '1' 单笔限额金额
        public int age; //限制年龄
        public int sqzxe; //授权超出限额金额
        public int bsgmcs;//甭税购买次数（0：表示无限制）
        public int wsgmcs; //完税购买次数（0：表示无限制）
        public int kmsje;     //如果 ms_wsjg = '2' 年度购买比例
        public int gmts; //年度购买件数      
    }
}
