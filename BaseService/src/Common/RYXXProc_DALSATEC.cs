/*
 * Declares an empty internal class RYXXProc_DALSATEC in BaseService.Common.
 */
namespace BaseService.Common
{
    internal class RYXXProc_DALSATEC
    {

    }
}
