namespace PosProcLibrary.Enums
{
    /// <summary>
    /// 支付处理结果: 0 成功, 1 用户支付中(待确认), -1 失败
    /// </summary>
    public enum ENUM_PAY_METHOD_DETAIL
    {
        DEFEAT = -1,
        SUCCESS = 0,
        USER_PAYING = 1
    }
}
