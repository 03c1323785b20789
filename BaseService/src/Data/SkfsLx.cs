namespace BaseService.Data
{
    /// <summary>
    /// 收款方式类型（SKFS.TYPE）
    /// 电子券: 订金单类收款，子付款在 DJDPayInfoList 里（同 PayItemType.DJD）。
    /// 节能补贴: 下单时移除、不上传CRM的补贴付款；代码里看不出它的类型号，此处取 7572。
    /// </summary>
    public enum SkfsLx
    {
        电子券 = 7571,
        节能补贴 = 7572
    }
}
