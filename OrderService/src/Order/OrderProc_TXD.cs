/*
 * Provides the invoice-claim lookup for the TXD order flow. GetTradeCertify checks the till
 * number, the order number and the store id in that order. If one is missing or invalid, it
 * returns null with a MsgInfo naming that field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using OrderService.Data;
using PaymentLib;
using PaymentService;
using CommonService;
using CommonService.PubData;

namespace OrderService.Order
{
    public class OrderProc_TXD
    {
        #region 发票认领相关

        public static List<CommonService.PubData.Goods> GetTradeCertify(int storeId, string sktno, string orderNo, out MsgInfo msgInfo)
        {
            List<CommonService.PubData.Goods> resultlist = null;
            msgInfo = null;
            if (string.IsNullOrEmpty(sktno))
            {
                msgInfo = ErrorMsg.E1001("收款台号", "");
                return resultlist;
            }
            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E1001("订单号", "");
                return resultlist;
            }
            // storeId must be positive, so 0 or a negative value fails. Only the first failing
            // check is reported; for example, an empty sktno together with storeId 0 reports only
            // 收款台号.
            if (!(storeId > 0))
            {
                msgInfo = ErrorMsg.E1001("分店号", "");
                return resultlist;
            }
            try
            {
                StringBuilder sbSql = new StringBuilder();
            }
            catch (Exception)
            {
                return resultlist;
            }
            finally
            {
            }
            return resultlist;
        }
        #endregion
    }
}
