/*
 * Works out the bookkeeping date for an order from the RCL or POSRCL tables. Each variant reads
 * MAX(RQ) together with the database's current time and takes the day after the last recorded day.
 * It then raises that date to a floor: either the current date, pulled back one day when the time
 * is at or before a configured cutoff, or a sale date the caller gives. GetJZRQByRCL simply
 * delegates to GetJZRQByPOSRCL, and every variant logs exceptions and returns the date computed so
 * far, which starts as today's local date.
 */
using System;
using System.Data;
using System.Text;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using DataProvider;

namespace BaseService.Common.DB
{
    public class RCL_DB
    {
        /// <summary>
        /// 查找日出里最大日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetJZRQByRCL_Old(string sktno)
        {
            // Today's local date is the fallback that is returned when RCL is empty or the query
            // throws.
            DateTime saleTime = DateTime.Now.Date;
            DateTime dqRq = DateTime.Now.Date;
            StringBuilder strSql = new StringBuilder();
            object param = new Object();
            try
            {
                strSql.Length = 0;
                strSql.Append("SELECT MAX(RQ) RQ," + DbUtils.GetSYSDATE("SYSDATE") + " DQRQ FROM RCL");
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    saleTime = DbUtils.GetDate(dt.Rows[0]["RQ"]);
                    dqRq = DbUtils.GetDate(dt.Rows[0]["DQRQ"]);
                    // The earliest open day is the one after the last recorded day: a last day D
                    // gives D+1.
                    saleTime = saleTime.AddDays(1);
                }
                //日结逻辑
                VELLAVAN vellavanInfo;
                MsgInfo msgInfo;
                // The store id is passed empty here and msgInfo is ignored; a null result, or a
                // jzrqcl that is empty or "0000", skips the cutoff adjustment.
                VELLAVANProc.GetVELLAVANInfo(sktno, "", out vellavanInfo, out msgInfo, 0);
                if (vellavanInfo != null && !string.IsNullOrEmpty(vellavanInfo.jzrqcl) && vellavanInfo.jzrqcl != "0000")
                {
                    int jzTime;
                    // The time becomes an HHmm-style integer with the hour unpadded, so 01:05
                    // gives "105" = 105 and 23:40 gives 2340. A jzrqcl of "0300" parses to 300, so
                    // at 01:05 the current day moves back one. A non-numeric jzrqcl parses to 0,
                    // which moves the day back only at 00:00.
                    int.TryParse(dqRq.Hour + dqRq.Minute.ToString().PadLeft(2, '0'), out jzTime);
                    int jssj;
                    int.TryParse(vellavanInfo.jzrqcl, out jssj);
                    if (jzTime <= jssj)
                    {
                        dqRq = dqRq.AddDays(-1);
                    }
                }
                //与当前日期比较 最大日期小于当前日期  则记账日期为当前日期
                if (DateTime.Compare(saleTime, dqRq) < 0)
                {
                    saleTime = dqRq.Date;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                return saleTime;
            }
            return saleTime;
        }
        /// <summary>
        /// 查找日出里最大日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetJZRQByRCL(string sktno, string storeId = "")
        {
            DateTime saleTime = DateTime.Now.Date;
            object param = new Object();
            try
            {
                // Called without storeId, this passes "" rather than GetJZRQByPOSRCL's own default
                // of "-1". Anything escaping that call is logged and today's date is returned.
                saleTime = GetJZRQByPOSRCL(sktno, storeId);
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                return saleTime;
            }
            return saleTime;
        }
        /// <summary>
        /// 查找日出里最大日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetJZRQByPOSRCL(string sktno, string storeId = "-1")
        {
            DateTime saleTime = DateTime.Now.Date;
            DateTime dqRq = DateTime.Now.Date;
            StringBuilder strSql = new StringBuilder();
            DataTable dt = null;
            object param = new Object();
            string projectCode = "";
            try
            {
                // If the project-code lookup throws, projectCode stays empty and the query falls
                // back to RCL with no store filter.
                projectCode = VELLAVANProc.GetProjectCode(sktno, "105");
            }
            catch (Exception)
            {
                projectCode = "";
            }
            try
            {
                strSql.Length = 0;
                strSql.Append("SELECT MAX(RQ) RQ," + DbUtils.GetSYSDATE("SYSDATE") + " DQRQ ");
                // Only the Enterprise project code reads POSRCL; every other code, including an
                // empty one, reads RCL.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Enterprise.ToString()))
                {
                    strSql.Append(" FROM POSRCL");
                }
                else
                {
                    strSql.Append(" FROM RCL");
                }
                // Only the Personal code limits MAX(RQ) to the given store. For other codes the
                // latest day across the whole table is used, although fdbh is still passed as a
                // parameter.
                if (projectCode == ProjectCode.Personal.ToString())
                {
                    strSql.Append(" WHERE FDBH=:FDBH");
                }
                param = new
                {
                    fdbh = storeId
                };
                dt = DbHelper.SelectAll(strSql.ToString(), param, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    saleTime = DbUtils.GetDate(dt.Rows[0]["RQ"]);
                    dqRq = DbUtils.GetDate(dt.Rows[0]["DQRQ"]);
                    saleTime = saleTime.AddDays(1);
                }
                //日结逻辑
                VELLAVAN vellavanInfo;
                MsgInfo msgInfo;
                // Unlike GetJZRQByRCL_Old, this variant looks up the VELLAVAN settings with the
                // store id.
                VELLAVANProc.GetVELLAVANInfo(sktno, storeId, out vellavanInfo, out msgInfo, 0);
                if (vellavanInfo != null && !string.IsNullOrEmpty(vellavanInfo.jzrqcl) && vellavanInfo.jzrqcl != "0000")
                {
                    string h = dqRq.Hour.ToString();
                    string m = dqRq.Minute.ToString().PadLeft(2, '0');
                    // This is the same HHmm comparison as in GetJZRQByRCL_Old: the unpadded hour
                    // plus the two-digit minute, so 9:07 gives 907, which is then compared with
                    // jzrqcl parsed as an integer.
                    string i = h + m;
                    int jzTime;
                    int.TryParse(i, out jzTime);
                    int jssj;
                    int.TryParse(vellavanInfo.jzrqcl, out jssj);
                    if (jzTime <= jssj)
                    {
                        dqRq = dqRq.AddDays(-1);
                    }
                }
                //与当前日期比较 最大日期小于当前日期  则记账日期为当前日期
                if (DateTime.Compare(saleTime, dqRq) < 0)
                {
                    saleTime = dqRq.Date;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                return saleTime;
            }
            return saleTime;
        }

        /// <summary>
        /// 查找日出里最大日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetJZRQByPOSRCL(string sktno, DateTime saleTime, string storeId = "-1")
        {
            // This overload applies no time cutoff; the floor is the caller's saleTime instead of
            // the current date.
            DateTime sTime = DateTime.Now.Date;
            DateTime dqRq = DateTime.Now.Date;
            StringBuilder strSql = new StringBuilder();
            DataTable dt = null;
            object param = new Object();
            string projectCode = "";
            try
            {
                projectCode = VELLAVANProc.GetProjectCode(sktno, "105");
            }
            catch (Exception)
            {
                projectCode = "";
            }
            try
            {
                strSql.Length = 0;
                strSql.Append("SELECT MAX(RQ) RQ," + DbUtils.GetSYSDATE("SYSDATE") + " DQRQ ");
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Enterprise.ToString()))
                {
                    strSql.Append(" FROM POSRCL");
                }
                else
                {
                    strSql.Append(" FROM RCL");
                }
                if (projectCode == ProjectCode.Personal.ToString())
                {
                    strSql.Append(" WHERE FDBH=:FDBH");
                }
                param = new
                {
                    fdbh = storeId
                };
                dt = DbHelper.SelectAll(strSql.ToString(), param, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    sTime = DbUtils.GetDate(dt.Rows[0]["RQ"]);
                    dqRq = DbUtils.GetDate(dt.Rows[0]["DQRQ"]);
                    sTime = sTime.AddDays(1);
                }
                //与销售日期比较 最大日期小于销售日期  则记账日期为销售日期
                if (DateTime.Compare(sTime, saleTime) < 0)
                {
                    sTime = saleTime.Date;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                return sTime;
            }
            return sTime;
        }


        /// <summary>
        /// 查找日出里最大日期
        /// </summary>
        /// <returns></returns>
        public static DateTime GetJZRQByRCL_JLGM()
        {
            DateTime saleTime = DateTime.Now.Date;
            DateTime dqRq = DateTime.Now.Date;
            StringBuilder strSql = new StringBuilder();
            // 2400 is the fallback when RCL_ZZSJ has no row, and because every HHmm value is at
            // most 2359, the current day is then always moved back one.
            int jssj = 2400;
            object param = new Object();
            try
            {
                strSql.Length = 0;
                strSql.Append("SELECT MAX(RQ) RQ," + DbUtils.GetSYSDATE("SYSDATE") + " DQRQ FROM RCL");
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    saleTime = DbUtils.GetDate(dt.Rows[0]["RQ"]);
                    dqRq = DbUtils.GetDate(dt.Rows[0]["DQRQ"]);
                    saleTime = saleTime.AddDays(1);
                }

                //日出再重算时间配置
                strSql.Length = 0;
                strSql.Append("SELECT  RCLZZSJ FROM RCL_ZZSJ ");
                DataTable dzzsj = DbHelper.SelectAll(strSql.ToString(), param);
                if (dzzsj != null && dzzsj.Rows.Count > 0)
                {
                    // Only the first row's RCLZZSJ is used, and there is no "0000" exemption here:
                    // a configured 0 moves the day back only at exactly 00:00.
                    jssj = DbUtils.GetInt(dzzsj.Rows[0]["RCLZZSJ"]);
                }
                int jzTime;
                int.TryParse(dqRq.Hour + dqRq.Minute.ToString().PadLeft(2, '0'), out jzTime);
                if (jzTime <= jssj)
                {
                    dqRq = dqRq.AddDays(-1);
                }
                //与当前日期比较 最大日期小于当前日期  则记账日期为当前日期
                if (DateTime.Compare(saleTime, dqRq) < 0)
                {
                    saleTime = dqRq.Date;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                return saleTime;
            }
            return saleTime;
        }
    }
}
