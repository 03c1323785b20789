/*
 * Reads the payment methods assigned to one terminal into a list of BasePay, in the same way as
 * SkfsProc.GetSKFSList but without its BJ_YS handling, and always selects the HY_BJ and CZK_BJ
 * columns and copies them as strings. The ConfigGroup setting decides whether methods from the
 * terminal's ZFSX group are merged with those in VELLAVAN_SKFS. Rows are sorted by XSSX and then
 * CODE. After the main query, each type-4 method gets its ISCODED value looked up in YHQDEF. The
 * result is false with a message when nothing is found or a query throws.
 */
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using CommonService.PubData;
using System.Configuration;
using System.Text;
namespace BaseService.Common
{
    public class SkfsProc_DALLETIA 
    {
        /// <summary>
        /// 得到收款方式
        /// </summary>
        public static bool GetSKFSList(string posId, out List<BasePay> skfslist, out MsgInfo msgInfo)
        {
            // Created before the try, so the out list is never null; after an exception it keeps
            // the rows that were already added.
            skfslist = new List<BasePay>();
            msgInfo = null;
            StringBuilder strb = new StringBuilder();

            try
            {
                DataTable dt;
                object objParam = new object();
                strb.Length = 0;

                string configgroup = ConfigurationManager.AppSettings["ConfigGroup"];
                // A missing or empty ConfigGroup, or "Y" in any case, unions the ZFSX-group
                // methods with VELLAVAN_SKFS; any other value reads VELLAVAN_SKFS alone.
                if (string.IsNullOrEmpty(configgroup) || configgroup.ToUpper() == "Y")
                {
                    // The derived table B lets a single ORDER BY sort both halves of the union
                    // together.
                    strb.Append("select * from (");
                    // A null YHQID becomes -1 and a null XSSX becomes 99999, so methods with no
                    // display order sort last; for example, XSSX values 3 and null come out as 3,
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

                    // HY_BJ and CZK_BJ are selected without a version check, so every version
                    // needs them in SKFS, and both halves of the union must keep identical column
                    // lists.
                    strb.Append(",A.HY_BJ,A.CZK_BJ");
                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select g.SKFS  from ZFSXDY_SKFS g, VELLAVAN s where s.SKTNO=:SKTNO  and s.ZFSX=g.JLBH)");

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

                    strb.Append(",A.HY_BJ,A.CZK_BJ");
                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select SKFSID from VELLAVAN_SKFS where SKTNO=:SKTNO)");
                    strb.Append(") B");
                    strb.Append(" order by B.XSSX,B.CODE");

                    // One SKTNO property binds both :SKTNO placeholders of the union.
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

                    strb.Append(",A.HY_BJ,A.CZK_BJ");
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
                        // The -1 and 99999 given to GetInt match the nvl defaults in the SQL.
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
                        // Both flags are read directly as strings and are always set, unlike the
                        // version-dependent columns above.
                        tmpPay.hy_bj = DbUtils.GetString(dt.Rows[i]["HY_BJ"]);
                        tmpPay.czk_bj = DbUtils.GetString(dt.Rows[i]["CZK_BJ"]);

                        #endregion
                        skfslist.Add(tmpPay);
                    }
                }

                // Runs after the list is complete and issues one extra YHQDEF query for each
                // type-4 method; isCoded stays unchanged when no YHQDEF row matches.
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

                // An empty list fails with tip 20023, and an exception fails with tip 20024.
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
