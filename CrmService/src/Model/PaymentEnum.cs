namespace CrmService.Model
{
    /// <summary>
    /// 付款明细类型（ORDER_PAYMENT_CRM.LX），取值即类型号
    /// </summary>
    public enum enumPaymentMode
    {
        /// <summary>
        /// Values are stored as the type number in LX, so renumbering a member changes the meaning
        /// of saved rows.
        /// </summary>
        type_00 = 0,    //无需保存明细
        type_01 = 1,    //银行卡（一票通）
        type_02 = 2,    //储值卡
        type_04 = 4,    //优惠券、编码券
        type_05 = 5
    }

    /// <summary>
    /// 付款明细状态（ORDER_PAYMENT_CRM.STATUS）
    /// </summary>
    public enum enumPaymentStatus
    {
        status_00 = 0,  //预保存
        status_01 = 1   //已提交
    }

    /// <summary>
    /// SQL 语句类型
    /// </summary>
    public enum enumSqlTye
    {
        SqlTst_Insert = 0   //新增或修改
    }
}
