/*
 * Three static entry points each run one autoService batch: splitting, split-result query, or
 * split return. Each turns the batch's outcome into a bool plus an error text. If an exception
 * escapes the batch, it is logged, its message goes to rmsg and the method returns false.
 * Otherwise the method returns true and leaves rmsg untouched.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Crypto;
using Newtonsoft.Json;
using System;
using System.Web;
using WZFProfitShareService.Data.CommReqAndRes;

namespace WZFProfitShareService.Proc
{
    public class AutoProfitShare
    {
        public static bool S_Auto_ProfitShare(ref string rmsg)
        {
            MsgInfo rsvMsg = null;
            try
            {


                // rsvMsg and the batch's own bool result are both dropped, so only an escaping
                // exception changes what this method reports.
                autoService.BackgroundThreadOrder_PROFITSHARE_XSJL(ref rsvMsg);
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_ProfitShareQuery(ref string rmsg)
        {

            MsgInfo rsvMsg = null;
            try
            {


                autoService.BackgroundThreadOrder_ProfitShareQuery(ref rsvMsg);
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_ProfitSharingReturn(ref string rmsg)
        {

            MsgInfo rsvMsg = null;
            try
            {

                autoService.BackgroundThreadOrder_ProfitSharingReturn(ref rsvMsg);
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

    }
}
