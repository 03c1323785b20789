namespace PlatformService.Proc
{
    /// <summary>
    /// 中台接口类型：POS_INTERFACE.ID（接口参数的编号）。
    /// 代码里看不出这两个编号，此处接在中台(99)、接口记录(100)之后取 101、102。
    /// </summary>
    public enum InterfaceType
    {
        /// <summary>
        /// Each value is sent to GetInterfaceParamBase as its decimal string, for example "101".
        /// </summary>
        INTERFACE_TYPE_CX = 101,     //促销接口
        INTERFACE_TYPE_JDERP = 102   //家电ERP接口
    }
}
