namespace PosProcLibrary.Db
{
    /// <summary>
    /// 用于获取参数配置
    /// </summary>
    public class getBaseConfig
    {
    }
}
