/*
 * Finds the highest and lowest receipt number (JLBH) among a register's orders with STATUS = 1,
 * optionally for one business date. The register's current business date comes from RCL_DB.
 * Earlier dates are read from SKTPOS_ORDER instead of POS_ORDER.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.PubData;
using static CommonService.PubData.LoginData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using BaseService.Common.DB;

namespace BaseService.Jkd.DB
{
    /// <summary>
    /// 交款单扩展
    /// </summary>
    public class JKD_DB_LANVEZO
    {
        /// <summary>
        /// 查询小票最大和最小号
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="sktno"></param>
        /// <param name="jzrq_Input"></param>
        /// <param name="maxJLBH"></param>
        /// <param name="minJLBH"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryMaxJLBHAndMinJLBH(string storeCode, string sktno, string jzrq_Input, out int maxJLBH, out int minJLBH, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            maxJLBH = 0;
            minJLBH = 0;

            try
            {
                bool isHistory = false;
                StringBuilder sbSql = new StringBuilder();

                object _param = new object();

                DateTime jzrq = RCL_DB.GetJZRQByRCL(sktno, storeCode);
                // 历史数据查询
                DateTime jzrq_Input_final;
                if (DateTime.TryParse(jzrq_Input, out jzrq_Input_final))
                {
                    // Only a parsable date strictly earlier than the current business date counts
                    // as history. The current date, a later one, or an unparsable string stays on
                    // POS_ORDER.
                    if (jzrq_Input_final < jzrq)
                    {
                        isHistory = true;
                    }
                }

                sbSql.Length = 0;
                sbSql.Append(" SELECT MAX(JLBH) MAXJLBH,MIN(JLBH) MINJLBH FROM POS_ORDER");
                sbSql.Append(" WHERE STATUS=:STATUS");
                sbSql.Append(" AND SKTNO=:SKTNO");
                if (!string.IsNullOrEmpty(jzrq_Input))
                {
                    if (DateTime.TryParse(jzrq_Input, out jzrq_Input_final))
                    {
                        jzrq = jzrq_Input_final;
                    }
                    // When jzrq_Input is non-empty but unparsable, the JZRQ filter is still added
                    // and binds the current business date. An empty input drops the date filter
                    // and spans all dates.
                    sbSql.Append(" AND JZRQ=:JZRQ");
                }
                _param = new { STATUS = 1, SKTNO = sktno, JZRQ = jzrq };
                if (isHistory)
                {
                    // Replace swaps every occurrence of the table name in the built statement,
                    // which here appears only in the FROM clause.
                    sbSql = sbSql.Replace("POS_ORDER", "SKTPOS_ORDER");
                }
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                if (dt != null && dt.Rows.Count > 0)
                {
                     maxJLBH = DbUtils.GetInt(dt.Rows[0]["MAXJLBH"]);
                     minJLBH = DbUtils.GetInt(dt.Rows[0]["MINJLBH"]);
                }

                // Returns true even when no order matched. The outputs then hold whatever
                // DbUtils.GetInt gives for the null aggregates, or 0 if no table is returned.
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("QueryMaxJLBHAndMinJLBH", "QueryMaxJLBHAndMinJLBH异常", ex, "");
                msgInfo = ErrorMsg.E1002("最大、最小小票号查询失败！", "最大、最小小票号查询异常！", ex, "");
            }

            return result;
        }
    }
}
