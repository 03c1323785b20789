// Stand-in for the maker's client library CYInterface_MBYZ: the channel flag its callers send.
namespace CYInterface_MBYZ.Proc
{
    public enum InterfaceFlagEnum
    {
        // 同 CommonService.PubData.CYInterfaceData.CYInterfaceId.MoBoYunZhou
        MBYZ = 16,
    }
}
