// Stand-in for the maker's client library CYInterface_JH_WEB: the interface flags its callers compare against.
namespace CYInterface_JH_WEB
{
    public enum InterfaceFlagEnum
    {
        // 同 CommonService.PubData.CYInterfaceData.CYInterfaceId
        UPAY = 9,
        YHCLXS = 19,
    }
}
