/*
 * Static entry points, each of which runs one order-posting routine from OrderService and turns
 * the outcome into a bool plus an error message. Every method follows the same pattern: any
 * exception is caught, its message is copied into rmsg, it is logged through
 * CommonService.LogHelper, and the method returns false. If nothing throws, the method returns
 * true and leaves rmsg as the caller passed it. The IEGO method is the only one that does extra
 * work: it first copies a configuration value into a shared global before posting. The methods
 * share no state in this class and do not call each other.
 */
using OrderService.Proc;
using System;

namespace order_ddhl
{
    public class POS_ORDER_DDHL
    {
        /// <summary>
        /// True only means the posting call returned without throwing. Whatever that call does
        /// internally, such as threads or partial failures it handles itself, is not reflected in
        /// the result.
        /// </summary>
        public static bool S_Auto_Order_DDHL(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrder();
            }
            catch (Exception ex)
            {
                // rmsg is written only on this path, so callers should read it only after a false
                // return.
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }

            return true;
        }

        public static bool S_Auto_Order_DDHL_JD(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrder_JD();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs different text from the plain variants, so log entries show which posting routine
        /// failed.
        /// </summary>
        public static bool S_Auto_Order_DDHL_CX(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrder_CX();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("促销订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_Order_DDHL_TO_XSJL(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrder_TOXSJL();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_OrderList_DDHL_TO_XSJL(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrderList_TOXSJL();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_OrderList_DDHL_TO_SKTDJD(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrderList_TOSKTDJD();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_OrderList_DDHL_TO_XSJL_RECEIVE(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrderList_TOXSJL_Receive();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_Order_DDHL_TO_XSJLC_MOBILE(ref string rmsg)
        {
            try
            {
                OrderCommProc.BackgroundThreadPostOrder_TOXSJLCMOBILE();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }

        public static bool S_Auto_Order_DDHL_IEGO(ref string rmsg)
        {
            try
            {
                //接口授权方的ERP授权码 带入
                string erpid = System.Configuration.ConfigurationManager.AppSettings["m_authid"];
                // A missing or empty m_authid key leaves authidLocal unchanged, so the posting
                // call below runs with whatever value it already held.
                if (!string.IsNullOrEmpty(erpid))
                {
                    // This is set before BackgroundThreadPostOrderToIEGO is called. Moving it
                    // after that call would change the value the posting runs with.
                    CommonService.PubData.GlobalData.authidLocal.Value = erpid;
                }
                OrderService.Order.OrderProc_IEGO.BackgroundThreadPostOrderToIEGO();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("订单回流！", ex);
                return false;
            }
            return true;
        }


        public static bool S_Auto_Order_DDHL_DALSATEC(ref string rmsg)
        {
            try
            {
                // The method name and the class it calls differ in wording, so search by the
                // called name when tracing this path.
                OrderService.Order.OrderProc_TRTZT.BackgroundThreadPostOrderToDALSATEC();
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                CommonService.LogHelper.Error("DALSATEC 积分上传回流！", ex);
                return false;
            }
            return true;
        }
    }
}
