namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 日志级别 (WriteVELLAVANLog 的第一个参数)
    /// </summary>
    public enum ELogLevel
    {
        DETAIL = 1
    }
}
