/*
 * Looks up one POS order, keyed by store, till and order number, that has no successful print
 * record. SMG_PRINT is checked through NOT EXISTS. Each row is mapped to R_GetOrderInfoPrint_CRM
 * with the DbUtils converters. A database error is reported through msgInfo instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Db;
using OrderService.Data;

namespace OrderService.BackGround
{
    /// <summary>
    /// 订单自动打印
    /// </summary>
    public class AutoPrintOrder
    {
        /// <summary>
        /// 取还没有打印成功（SMG_PRINT.PRINTSTATUS=30）的订单
        /// </summary>
        public static List<R_GetOrderInfoPrint_CRM> GetPosOrderNoPrint_CRM(string storeId, string orderNo, string sktno, out MsgInfo msgInfo)
        {
            msgInfo = null;
            List<R_GetOrderInfoPrint_CRM> list = new List<R_GetOrderInfoPrint_CRM>();
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("select A.FDBH,A.SKTNO,A.JLBH,A.ORDERNO,A.XSJE from POS_ORDER A");
                sb.Append(" where A.FDBH=:FDBH and A.ORDERNO=:ORDERNO and A.SKTNO=:SKTNO");
                // A single print row with status 30 excludes the order for good; print rows with
                // other statuses do not exclude it.
                sb.Append(" and not exists (select 1 from SMG_PRINT B where B.ORDERNO=A.ORDERNO and B.PRINTSTATUS=30)");
                DataTable dt = DbHelper.SelectAll(sb.ToString(), new { FDBH = storeId, ORDERNO = orderNo, SKTNO = sktno });
                // No rows gives an empty list, not null. Null is returned only on an exception,
                // and then msgInfo is set.
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        list.Add(new R_GetOrderInfoPrint_CRM
                        {
                            storeId = DbUtils.GetString(row["FDBH"]),
                            sktno = DbUtils.GetString(row["SKTNO"]),
                            jlbh = DbUtils.GetInt64(row["JLBH"]),
                            orderNo = DbUtils.GetString(row["ORDERNO"]),
                            xsje = DbUtils.GetInt(row["XSJE"])
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询未打印订单", "", ex);
                return null;
            }
            return list;
        }
    }
}
