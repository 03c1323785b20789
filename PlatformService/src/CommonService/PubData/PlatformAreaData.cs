/*
 * Holds the area list query request, a code plus a finalMark string.
 */
namespace CommonService.PubData
{
    /// <summary>
    /// 集成中台区域实体
    /// </summary>
    public class PlatformAreaData
    {
        public class ArealistQueryReq
        {
            public string code;
            public string finalMark;
        }
    }
}
