namespace CommonService.Utils.Common
{
    /// <summary>
    /// DB V_PARAMVALUEDEF表的JLBH
    /// </summary>
    public enum  ConfigJlbh
    {
        /// <summary>
        /// 原始密码
        /// </summary>
        ORIGINALPWD=14,
        /// <summary>
        /// 密码复杂度
        /// </summary>
        PWDComplexity = 15,
        /// <summary>
        /// 整体促销价格范围
        /// </summary>
        ZTCXJG = 1080100002,
        /// <summary>
        /// 体彩刻印方式
        /// </summary>
        TCKINX = 1500001113,
        /// <summary>
        /// 体彩投注条码
        /// </summary>
        TOZT = 1500001114,
        /// <summary>
        /// 标标高获取会员信息
        /// </summary>
        BGHQD = 1500001115,
        /// <summary>
        /// 烟厂库管票扣减方式
        /// </summary>
        KCKZFS = 1500001116,
        /// <summary>
        /// Each value must match the JLBH stored in the table. Changing a number points the member
        /// at a different row.
        /// </summary>
        CXSPCOUNT = 1500001117,
        /// <summary>
        /// 散称商品条码物品号
        /// </summary>
        BulkSP_ZL = 1500001101,
        /// <summary>
        /// The three BulkSP values are consecutive. Keep each as stored rather than renumbering
        /// them.
        /// </summary>
        BulkSP_JE = 1500001102,
        BulkSP_SL = 1500001103,
        /// <summary>
        /// 商品条码位数
        /// </summary>
        PLULENGTH = 1101002005,
        /// <summary>
        /// CRM查询条件
        /// </summary>
        CRMCONTYPE=1500001120,
        /// <summary>
        /// 第三方支付交易超时时间
        /// </summary>
        TIMEOUT=1500001122,
        /// <summary>
        /// 撤销抹零删除数据
        /// </summary>
        DELETEORDERDATA = 1500001123,
        /// <summary>
        /// CRM调用超时时间
        /// </summary>
        CRMTIMEOUT = 1500001124,
        /// <summary>
        /// 扫描条码翻倍
        /// </summary>
        SPBARCODEMULTIPLE= 1500001125,
        /// <summary>
        /// 称重数据传输类型
        /// </summary>
        TOCXZT = 1500001126
    }
}
