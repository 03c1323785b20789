// Stand-in for CYInterface_IEGO's interface kinds (the IEGO 平台 connector).
namespace CYInterface_IEGO.Proc.Enum
{
    public enum WebServicesType
    {
        DataDown = 1
    }
}
