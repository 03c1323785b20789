/*
 * Reads payment methods from the SKFS table and shapes them for callers: the full BasePay list for
 * one terminal, the SKFS code that belongs to a coupon id, the first code of a given type, and a
 * TicketPayItem for a single code. Each query is built in a StringBuilder and run with
 * DbHelper.SelectAll, with values bound through an anonymous object whose property names match the
 * :NAME placeholders. Columns that exist only in later data versions are added to the select list
 * and read from the rows under the same CheckVersionBig tests. Exceptions inside the query code
 * are caught, and the caller gets false or a default value plus a MsgInfo built by ErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;

namespace BaseService.Common
{
    /// <summary>
    /// 已检查
    /// 收款方式与本地化请求相关内容
    /// </summary>
    public class SkfsProc
    {
        /// <summary>
        /// 得到收款方式（本地化）
        /// </summary>
        /// <param name="posId">posId</param>
        /// <param name="skfslist">skfslist</param>
        /// <param name="msgInfo">msgInfo</param>
        /// <returns>bool</returns>
        public static bool GetSKFSList(string fdbh, string posId, out List<BasePay> skfslist, out MsgInfo msgInfo)
        {
            // The list is created before the try, so the out value is never null, even when false
            // is returned; after an exception it holds only the rows added before the failure.
            skfslist = new List<BasePay>();
            msgInfo = null;
            StringBuilder strb = new StringBuilder();

            try
            {
                DataTable dt;
                object objParam = new object();
                strb.Length = 0;

                string configgroup = ConfigurationManager.AppSettings["ConfigGroup"];
                // A missing or empty ConfigGroup setting is treated as "Y": methods come from the
                // terminal's ZFSX payment group plus VELLAVAN_SKFS. Any other value uses VELLAVAN_SKFS only.
                if (string.IsNullOrEmpty(configgroup) || configgroup.ToUpper() == "Y")
                {
                    // Wrapping the UNION in the derived table B lets a single ORDER BY sort the
                    // combined rows by XSSX and then CODE.
                    strb.Append("select * from (");
                    // nvl turns a null YHQID into -1 and a null XSSX into 99999, so methods with
                    // no display order sort after all ordered ones: XSSX values 2, null and 1 come
                    // out in the order 1, 2, 99999, and ties are broken by CODE.
                    strb.Append("select A.CODE,A.NAME,A.TYPE," + DbUtils.GetNvl("nvl(A.YHQID,-1)") + " YHQID,A.ZLCLFS," + DbUtils.GetNvl("nvl(A.XSSX,99999)") + " XSSX");

                    // Each optional column must be added under the same condition as in the second
                    // SELECT of the UNION and in the row-reading loop. Both halves need equal
                    // column lists, and reading a column that was not selected makes the DataRow
                    // indexer throw, which ends in the E1002 catch.
                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        strb.Append(",A.HL");
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        strb.Append(",A.YEDY");
                    }

                    // BJ_YS is also selected below 1.28 when the project code for this terminal
                    // and "105" equals SZGX. The same two-part test is repeated at every BJ_YS
                    // use.
                    if (CommonUtils.CheckVersionBig("1.28") ||
                        VELLAVANProc.GetProjectCode(posId, "105") == ProjectCode.SZGX.ToString())
                    {
                        strb.Append(",A.BJ_YS");
                    }

                    strb.Append(" from SKFS A  ");
                    // First half of the union: methods linked to the terminal's ZFSX value through
                    // ZFSXDY_SKFS.JLBH.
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

                    if (CommonUtils.CheckVersionBig("1.28") ||
                        VELLAVANProc.GetProjectCode(posId, "105") == ProjectCode.SZGX.ToString())
                    {
                        strb.Append(",A.BJ_YS");
                    }

                    strb.Append(" from SKFS A  ");
                    // Second half of the union: methods assigned to the terminal directly in
                    // VELLAVAN_SKFS.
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
                    // Uses the same columns, defaults and ordering as the union branch, but reads
                    // only the direct VELLAVAN_SKFS assignment.
                    strb.Append("select A.CODE,A.NAME,A.TYPE," + DbUtils.GetNvl("nvl(A.YHQID,-1)") + " YHQID,A.ZLCLFS," + DbUtils.GetNvl("nvl(A.XSSX,99999)") + " XSSX");

                    if (CommonUtils.CheckVersionBig("1.05"))
                    {
                        strb.Append(",A.HL");
                    }

                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        strb.Append(",A.YEDY");
                    }

                    if (CommonUtils.CheckVersionBig("1.28") ||
                        VELLAVANProc.GetProjectCode(posId, "105") == ProjectCode.SZGX.ToString())
                    {
                        strb.Append(",A.BJ_YS");
                    }

                    strb.Append(" from SKFS A  ");
                    strb.Append(" where A.CODE in (select SKFSID from VELLAVAN_SKFS where SKTNO=:SKTNO)order by A.XSSX,CODE");

                    objParam = new
                    {
                        SKTNO = posId
                    };
                }

                dt = DbHelper.SelectAll(strb.ToString(), objParam);

                // With no rows the list stays empty, and the check after the type-4 loop turns
                // that into a false result.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        #region 数据库到结构赋值
                        BasePay tmpPay = new BasePay();
                        tmpPay.payCode = DbUtils.GetInt(dt.Rows[i]["CODE"]);
                        tmpPay.payName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        tmpPay.payType = DbUtils.GetInt(dt.Rows[i]["TYPE"]);
                        // The -1 and 99999 given to GetInt here are the same values that nvl
                        // substitutes in the SQL.
                        tmpPay.yhqId = DbUtils.GetInt(dt.Rows[i]["YHQID"], -1);
                        tmpPay.changeType = DbUtils.GetInt(dt.Rows[i]["ZLCLFS"]);
                        // zlclfs and changeType both carry the ZLCLFS value.
                        tmpPay.zlclfs = tmpPay.changeType;
                        tmpPay.xssx = DbUtils.GetInt(dt.Rows[i]["XSSX"], 99999);

                        if (CommonUtils.CheckVersionBig("1.07"))
                        {
                            tmpPay.yedy = DbUtils.GetInt(dt.Rows[i]["YEDY"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.05"))
                        {
                            // HL is read as a double and stored as its string form in rate.
                            tmpPay.rate =DbUtils.GetDouble(dt.Rows[i]["HL"]).ToString();
                        }

                        if (CommonUtils.CheckVersionBig("1.28") ||
                           VELLAVANProc.GetProjectCode(posId, "105") == ProjectCode.SZGX.ToString())
                        {
                            tmpPay.bj_ys = DbUtils.GetInt(dt.Rows[i]["BJ_YS"]);
                        }
                        #endregion

                        skfslist.Add(tmpPay);
                    }
                }

                // Runs only after every row is in the list, and reuses strb, objParam and dt. Each
                // method with type 4 costs one extra YHQDEF query by its yhqId, so three such
                // methods mean three more queries. isCoded stays unchanged when no YHQDEF row
                // matches.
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

                // Finding no method at all fails with tip 20023; an exception fails with tip 20024
                // instead.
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

        /// <summary>
        /// 设置consume的收款方法
        /// </summary>
        /// <param name="reqData">reqData</param>
        /// <param name="msgInfo">msgInfo</param>
        /// <returns>bool</returns>
        public static bool GetSKFSCode(List<CardCoupon> reqData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder strb = new StringBuilder();
            try
            {
                // Walks the coupons in order and writes into each one's payCode, as a string, the
                // CODE of the first SKFS row whose YHQID equals its couponType. The first coupon
                // without a match stops the walk with false, so earlier items are already updated
                // and later ones are left untouched. An empty list returns true without any query,
                // and a null list throws inside the try and lands in the catch.
                for (int i = 0; i < reqData.Count; i++)
                {
                    object objParam = new object();
                    strb.Length = 0;
                    strb.Append("select CODE FROM SKFS ");
                    strb.Append(" where YHQID=:YHQID");
                    objParam = new
                    {
                        YHQID = reqData[i].couponType
                    };
                    DataTable dt = DbHelper.SelectAll(strb.ToString(), objParam);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Only the first row is used when several SKFS rows share this YHQID.
                        reqData[i].payCode = DbUtils.GetString(dt.Rows[0]["CODE"]);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2002("GetSKFSCode", "没有查询到收款方式(" + reqData[i].couponType + " )", TipsMsg.GetTipInfo("20031"));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("GetSKFSCode", "", e, TipsMsg.GetTipInfo("20031"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 优惠券转skfs，取得code，type
        /// </summary>
        /// <param name="yhqid"></param>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetSKFSInfo(int yhqid, out string code,out int type, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // The "-1" code and -1 type are what callers get back when no row matches or the query
            // throws.
            code = "-1";
            type = -1;
            StringBuilder strb = new StringBuilder();
            try
            {
                object objParam = new object();
                strb.Length = 0;
                strb.Append("select CODE,TYPE FROM SKFS ");
                strb.Append(" where YHQID=:YHQID");
                objParam = new
                {
                    YHQID = yhqid
                };
                DataTable dt = DbHelper.SelectAll(strb.ToString(), objParam);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row is read.
                    code = DbUtils.GetString(dt.Rows[0]["CODE"]);
                    type = DbUtils.GetInt(dt.Rows[0]["TYPE"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("GetSKFSInfo", "没有查询到收款方式yhqid=(" + yhqid + " )", TipsMsg.GetTipInfo("20031"));
                    return false;
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("GetSKFSInfo", "", e, TipsMsg.GetTipInfo("20031"));
                return false;
            }
            return true;
        }


        /// <summary>
        /// 通过类型查询收款方式编号
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static string GetSKFSCode(int type, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // payCode keeps this initial value both when no SKFS row has the TYPE and when the
            // query fails. Only the failure sets msgInfo, so callers tell the two cases apart by
            // checking msgInfo.
            string payCode = "";
            try
            {
                StringBuilder strb = new StringBuilder();
                object objParam = new object();
                strb.Length = 0;

                strb.Append("SELECT CODE from SKFS WHERE TYPE=:TYPE");

                objParam = new
                             {
                                 TYPE = type
                             };

                DataTable dt = DbHelper.SelectAll(strb.ToString(), objParam);

                if (dt != null && dt.Rows.Count > 0)
                {
                    payCode = DbUtils.GetString(dt.Rows[0]["CODE"]);
                }
            }
            catch (Exception e)
            {
                // The exception is written to the log here because the E2001 message built next is
                // not given it.
                LogHelper.Error("GetSKFSCode", "取SKFSCODE失败", e, "");
                msgInfo = ErrorMsg.E2001("GetSKFSCode", "取SKFSCODE失败", "");
                return payCode;
            }
            return payCode;
        }

        /// <summary>
        /// 取得收款方式的信息
        /// </summary>
        /// <param name="payCode">收款方式</param>
        /// <param name="msgInfo">错误信息</param>
        /// <returns></returns>
        public static TicketPayItem GetSKFSInfo(int storeId, int payCode, bool checkMBDY, out MsgInfo msgInfo)
        {
            TicketPayItem tpi = null;
            msgInfo = null;
            StringBuilder strb = new StringBuilder();
            object objParam = new object();

            // The YDYUE code is answered without a database query. It returns a fixed item with
            // change type 1, Yhqid -1 and zero amounts, plus Rate 1 and Iscoded 0 when the 1.05
            // check holds. storeId and checkMBDY have no effect on this path.
            if (payCode == (int)PayCodes.YDYUE)
            {
                //预定余额条件下的特殊处理
                tpi = new TicketPayItem();
                tpi.PayName = "订金单";
                tpi.PayCode = (int)PayCodes.YDYUE;
                tpi.PayType = (int)PayCodes.YDYUE;
                tpi.Yhbj = 0;
                tpi.Yhqid = -1;
                tpi.ChangeType = 1;
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    tpi.Rate = 1;
                    tpi.Iscoded = 0;
                }
                tpi.PayAmount = 0;
                tpi.OverflowAmount = 0;
                tpi.PayAmount_tax_share = 0;

                return tpi;
            }

            try
            {
                strb.Append("select B.NAME,B.CODE,B.TYPE,B.BJ_YH,B.YHQID,B.ZLCLFS");

                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    strb.Append(",C.ISCODED");
                    strb.Append(",B.HL");
                }

                strb.Append(" from SKFS B");

                // ISCODED and the YHQDEF join it comes from are both added only from 1.05.
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    // The left join keeps payment methods that have no YHQDEF row; their ISCODED
                    // comes back null.
                    strb.Append(" left join YHQDEF C on B.YHQID=C.YHQID");
                }

                // With checkMBDY the row is chosen by the code of the SKFS row whose type is MBDY,
                // and payCode is not used in the SQL. The subquery is compared with =, so it needs
                // at most one such row, and more would make the query fail into the catch. Without
                // checkMBDY the row is chosen by payCode.
                if (checkMBDY)
                {
                    strb.Append(" where B.CODE=(select code from skfs where type = " + (int)PayCodes.MBDY + ")");
                }
                else
                {
                    strb.Append(" where B.CODE =:CODE");
                }

                // CODE is bound in both cases, although the MBDY form of the query has no :CODE
                // placeholder.
                objParam = new
                             {
                                 CODE = payCode
                             };

                DataTable dt = DbHelper.SelectAll(strb.ToString(), objParam);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A new item is built for each row and only the last one is returned, so if
                    // several rows come back the last one wins.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        tpi = new TicketPayItem();

                        tpi.PayName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        tpi.PayCode = DbUtils.GetInt(dt.Rows[i]["CODE"]);
                        tpi.PayType = DbUtils.GetInt(dt.Rows[i]["TYPE"]);
                        tpi.Yhbj = DbUtils.GetInt(dt.Rows[i]["BJ_YH"]);
                        tpi.Yhqid = DbUtils.GetInt(dt.Rows[i]["YHQID"],-1);
                        tpi.ChangeType = DbUtils.GetInt(dt.Rows[i]["ZLCLFS"]);
                        if (CommonUtils.CheckVersionBig("1.05"))
                        {
                            tpi.Rate = DbUtils.GetDouble(dt.Rows[i]["HL"]);
                            tpi.Iscoded = DbUtils.GetInt(dt.Rows[i]["ISCODED"]);
                        }
                        // The amounts start at zero; only the method definition comes from the
                        // database.
                        tpi.PayAmount = 0;
                        tpi.OverflowAmount = 0;
                        tpi.PayAmount_tax_share = 0;
                    }

                    return tpi;
                }
                else
                {
                    // When no row is found, null is returned with a message that names the code,
                    // so callers have to check for null.
                    msgInfo = ErrorMsg.E2001("未找到（" + payCode + "）收款方式！");
                    return tpi;
                }
            }
            catch (Exception)
            {
                // tpi is returned as it stood when the exception was thrown, which is null unless
                // a row had already been read, and the message does not include the exception.
                msgInfo = ErrorMsg.E2001("订单收款方式查找异常", "订单收款方式查找异常!", "");
                return tpi;
            }
        }
    }
}
