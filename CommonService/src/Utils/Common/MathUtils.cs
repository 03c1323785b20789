/*
 * Forwards money conversion in both directions to CommonUtils, so both classes always give
 * identical results.
 */
namespace CommonService.Utils.Common
{
    /// <summary>
    /// 金额换算（分与元），规则同 CommonUtils
    /// </summary>
    public class MathUtils
    {
        public static int StringToMoney(string str)
        {
            return CommonUtils.StringToMoney(str);
        }

        public static double MoneyToDouble(int money)
        {
            return CommonUtils.MoneyToDouble(money);
        }
    }
}
