/*
 * Builds a terminal's BasePay payment list in the same way as SkfsProc.GetSKFSList, without its
 * BJ_YS handling, and always selects the BJ_JXJ column and stores it in writeCashSign. The
 * ConfigGroup setting chooses between a union of ZFSX-group and VELLAVAN_SKFS methods and the
 * VELLAVAN_SKFS methods alone. Rows are sorted by XSSX and then CODE. A second pass looks up
 * ISCODED for each type-4 method. Finding nothing, or an exception, returns false with a MsgInfo.
 */
using System.Collections.Generic;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CommonService.PubData;
using System.Configuration;
using System.Data;
using System.Text;
using System;
using CommonService;

namespace BaseService.Common
{
    /// <summary>
    /// Holds a single static query method and keeps no state between calls.
    /// </summary>
    public class SkfsProc_GALLEVIA
    {
       
        public static bool GetSKFSList(string posId, out List<BasePay> skfslist, out MsgInfo msgInfo)
        {
            // Assigned before the try, so callers get a non-null list even on failure; after an
            // exception it holds the rows read so far.
            skfslist = new List<BasePay>();
            msgInfo = null;
            StringBuilder strb = new StringBuilder();

            try
            {
                DataTable dt;
                object objParam = new object();
                strb.Length = 0;

                string configgroup = ConfigurationManager.AppSettings["ConfigGroup"];
                // A missing or empty ConfigGroup, or "Y" in any case, takes the union branch; any
                // other value reads VELLAVAN_SKFS alone.
                if (string.IsNullOrEmpty(configgroup) || configgroup.ToUpper() == "Y")
                {
                    // The derived table B lets one ORDER BY sort the union's combined rows.
                    strb.Append("select * from (");
                    // nvl gives a null YHQID the value -1 and a null XSSX the value 99999, which
                    // puts unordered methods at the end; for example, XSSX 5 and null sort as 5,
                    // 99999.
                    strb.Append("select A.CODE,A.NAME,A.TYPE," + DbUtils.GetNvl("nvl(A.YHQID,-1)") + " YHQID,A.ZLCLFS," + DbUtils.GetNvl("nvl(A.XSSX,99999)") + " XSSX");

                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        strb.Append(",A.HL");
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        strb.Append(",A.YEDY");
                    }

                    // BJ_JXJ has no version check, so SKFS needs this column in every version, and
                    // both union halves must list it in the same position.
                    strb.Append(",A.BJ_JXJ");
                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select g.SKFS  from ZFSXDY_SKFS g, VELLAVAN s where s.SKTNO = :SKTNO  and s.ZFSX = g.JLBH)");

                    // UNION also removes duplicate rows, so a method reached both through the
                    // terminal's ZFSX group and through VELLAVAN_SKFS appears once.
                    strb.Append(" UNION ");
                    strb.Append(" select A.CODE,A.NAME,A.TYPE," + DbUtils.GetNvl("nvl(A.YHQID,-1)") + " YHQID,A.ZLCLFS," + DbUtils.GetNvl("nvl(A.XSSX,99999)") + " XSSX");
                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        strb.Append(",A.HL");
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        strb.Append(",A.YEDY");
                    }

                    strb.Append(",A.BJ_JXJ");
                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select SKFSID from VELLAVAN_SKFS where SKTNO=:SKTNO)");
                    strb.Append(") B");
                    strb.Append(" order by B.XSSX,B.CODE");

                    // A single SKTNO value fills both :SKTNO placeholders.
                    objParam = new
                    {
                        SKTNO = posId
                    };
                }
                else
                {
                    strb.Append("select A.CODE,A.NAME,A.TYPE," + DbUtils.GetNvl("nvl(A.YHQID,-1)") + " YHQID,A.ZLCLFS," + DbUtils.GetNvl("nvl(A.XSSX,99999)") + " XSSX");

                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        strb.Append(",A.HL");
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        strb.Append(",A.YEDY");
                    }

                    strb.Append(",A.BJ_JXJ");
                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select SKFSID from VELLAVAN_SKFS where SKTNO=:SKTNO)order by A.XSSX,CODE");

                    objParam = new
                    {
                        SKTNO = posId
                    };
                }

                dt = DbHelper.SelectAll(strb.ToString(), objParam);

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        #region 数据库到结构赋值
                        BasePay tmpPay = new BasePay();
                        tmpPay.payCode = DbUtils.GetInt(dt.Rows[i]["CODE"]);
                        tmpPay.payName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        tmpPay.payType = DbUtils.GetInt(dt.Rows[i]["TYPE"]);
                        // The -1 and 99999 given to GetInt are the same defaults that nvl applies
                        // in the SQL.
                        tmpPay.yhqId = DbUtils.GetInt(dt.Rows[i]["YHQID"],-1);
                        tmpPay.changeType = DbUtils.GetInt(dt.Rows[i]["ZLCLFS"]);
                        tmpPay.zlclfs = tmpPay.changeType;
                        tmpPay.xssx = DbUtils.GetInt(dt.Rows[i]["XSSX"],99999);

                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            tmpPay.yedy = DbUtils.GetInt(dt.Rows[i]["YEDY"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.05"))
                        {
                            tmpPay.rate = DbUtils.GetDouble(dt.Rows[i]["HL"]).ToString();
                        }
                        #endregion

                        // BJ_JXJ goes through GetInt before ToString, so writeCashSign holds the
                        // digits of an integer, such as "1" for a column value of 1. This line is
                        // outside the version checks and runs for every row.
                        tmpPay.writeCashSign = DbUtils.GetInt(dt.Rows[i]["BJ_JXJ"]).ToString();
                        skfslist.Add(tmpPay);
                   }
                 }

                // After the list is complete, each type-4 method gets one YHQDEF query by its
                // yhqId; isCoded is left as it was when no row matches.
                for (int j = 0; j < skfslist.Count; j++)
                {
                    if (skfslist[j].payType == 4)
                    {
                        objParam = new object();
                        strb.Length = 0;
                        strb.Append("select ISCODED from YHQDEF ");
                        strb.Append(" where YHQID=:YHQID  ");
                        objParam = new
                        {
                            YHQID = skfslist[j].yhqId
                        };
                        dt = DbHelper.SelectAll(strb.ToString(), objParam);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                             skfslist[j].isCoded = DbUtils.GetInt(dt.Rows[0]["ISCODED"]);
                        }
                    }
                }

                // No method found fails with tip 20023, while an exception fails with tip 20024.
                if (skfslist.Count == 0)
                {
                    msgInfo = ErrorMsg.E2002("GetSKFSList", "没有取到收款方式", TipsMsg.GetTipInfo("20023"));
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("GetSKFSList", "", e, TipsMsg.GetTipInfo("20024"));
                return false;
            }
            return true;
        }
    }
}
