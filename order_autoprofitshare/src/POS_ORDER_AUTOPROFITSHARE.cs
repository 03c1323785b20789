/*
 * Calls autoService.BackgroundThreadOrder_PROFITSHARE, turning any exception into a false return
 * with its message in rmsg instead of letting it propagate.
 */
using System;
using WZFProfitShareService.Proc;
using CommonService;
namespace order_autoprofitshare
{
	public class POS_ORDER_AUTOPROFITSHARE
	{
        public static bool S_Auto_Order_PROFITSHARE( ref string rmsg)
        {
            LogHelper.Info("开始微信支付宝自动分账！", "");
            try
            {
                autoService.BackgroundThreadOrder_PROFITSHARE();
          }
            catch (Exception e)
            {
                // rmsg is written only on failure, so a true result leaves the caller's value
                // unchanged.
                rmsg = e.Message;
                LogHelper.Info("微信支付宝自动分账异常：" + e,"");
                return false;
            }
            return true;
        }
    }
}
