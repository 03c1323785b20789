/*
 * Six fixed codes numbered 901 through 906, one per named case.
 */
namespace CommonService.Utils.Common
{
    public enum CUSTOMSPORT
    {
        ZJLX = 901,
        FZJGSZD = 902,
        LDKA = 903,
        ZGHG = 904,
        KAHG = 905,
        HKGS = 906
    }
}
