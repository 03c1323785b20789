namespace CommonService.PubData
{
    /// <summary>
    /// 特殊收款方式的类型（SKFS.TYPE），同 PayItemType 的取值。
    /// </summary>
    public enum PayCodes
    {
        MBDY = 16,      //满抵
        YDYUE = 7571    //预定余额（订金单）
    }
}
