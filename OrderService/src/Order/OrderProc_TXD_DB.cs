/*
 * Declares static helpers for the TXD invoice temp table. As written, SaveTXD_TEMP and
 * UpdateTXD_TEMP return false, and UpdateTXD_TEMP sets its out message to an empty string.
 */
using System.Runtime.Remoting;
using CommonService.Utils.Db;

namespace OrderService.Order
{
    public class OrderProc_TXD_DB
    {
        /// <summary>
        /// 发票保存临时表
        /// </summary>
        public static bool SaveTXD_TEMP(int storeId, string sktno, string orderNo,string pos_no, string store_id)
        {
            bool Flag = false;
            try
            {
            }
            finally
            {
            }
            return Flag;

        }
        public static bool UpdateTXD_TEMP(int storeId, string sktno, string orderNo, string userid, out string msg)
        {
            msg = "";
            bool Flag = false;


            return Flag;
        }
    }
}
