/*
 * Handles payment slips (JKD headers with JKDITEM lines, one line per payment method) for a POS
 * register. SaveJKD resolves the register's current business date from RCL_DB and refuses to save
 * once that date is reconciled (CheckDZJL). For a new slip it also refuses when the cashier
 * already has one that day. Otherwise it writes the header and lines in one transaction, replacing
 * the old ones on update. Slip numbers come from the caller: GetJKDjlbh derives the next daily
 * sequence from existing slips, while GetJKDjlbh_BHZT takes one from a counter through DbUtils.
 * QueryJKD reads slips with their lines and, for one project code, the receipt number range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DataProvider;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using BaseService.Common;
using BaseService.Common.DB;

namespace BaseService.Jkd.DB
{
    /// <summary>
    /// 缴款单操作
    /// </summary>
    public class JKD_DB
    {
        /// <summary>
        /// 校验是否对账
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="jzrq"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckDZJL(P_JKD paramInfo, DateTime jzrq, out MsgInfo msgInfo)
        {
            // Returns true only when a DZJL row with WCBJ = 1 matches the date, store, register
            // and cashier. No row, or an exception, gives false.
            bool result = false;
            msgInfo = null;

            try
            {
                StringBuilder sbSql = new StringBuilder();

                object _param = new object();
                sbSql.Length = 0;
                sbSql.Append(" SELECT 1 FROM DZJL");
                sbSql.Append(" WHERE WCBJ=:WCBJ AND RQ=:RQ AND FDBH=:FDBH AND SKTNO=:SKTNO AND SKY =:SKY ");
                _param = new { SKTNO = paramInfo.sktno, WCBJ = 1, RQ = jzrq, FDBH = paramInfo.storeCode, SKY = paramInfo.personId };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // On an exception the result stays false, so SaveJKD, which only tests the return
                // value, proceeds as if the day were not reconciled.
                LogHelper.Error("CheckDZJL", "CheckDZJL异常", ex, "");
                msgInfo = ErrorMsg.E1002("缴款单保存失败！", "校验是否对账异常！", ex, "");
            }

            return result;
        }

        /// <summary>
        /// 缴款单单号
        /// </summary>
        /// <returns></returns>
        public static bool GetJKDjlbh(string sktno, DateTime jzrq, out string orderNo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // The number starts as the business date in yyMMdd form, giving six leading digits,
            // and a three-digit sequence is appended below.
            orderNo = jzrq.ToString("yyMMdd");
            try
            {
                // 执行SQL，返回结果集
                StringBuilder sbSql = new StringBuilder();

                object _param = new object();
                sbSql.Length = 0;
                // MAX is an aggregate, so this returns one row even when the register has no slips
                // that day. In that case JLBH is null and is handled below, and the 001 branch
                // further down runs only if no table comes back.
                sbSql.Append(" SELECT MAX(JLBH) JLBH");
                sbSql.Append(" from JKD");
                sbSql.Append(" WHERE SKTNO=:SKTNO AND JZRQ=:JZRQ AND DJLX = 1");
                _param = new { SKTNO = sktno, JZRQ = jzrq };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string jlbh = DbUtils.GetString(dt.Rows[0]["JLBH"]);
                    if (!string.IsNullOrEmpty(jlbh))
                    {
                        // Drops the six date digits and keeps the sequence: a stored maximum of
                        // yyMMdd followed by 007 leaves "007", which parses as 7 and becomes 008.
                        // A remainder that is not a number makes int.Parse throw, which ends in
                        // the catch and returns false.
                        jlbh = jlbh.Remove(0, 6);
                    }
                    else
                    {
                        jlbh = "0";
                    }
                    // 单号9位表示  6+3
                    orderNo = orderNo + (int.Parse(jlbh) + 1).ToString().PadLeft(3, '0');
                }
                else
                {
                    orderNo = orderNo + "001";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetOtherInfo", "取OtherInfo异常", ex, "");

                msgInfo = ErrorMsg.E1002("缴款单单号获取！", "单号获取失败！", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 缴款单单号(并发)
        /// </summary>
        /// <returns></returns>
        public static string GetJKDjlbh_BHZT(string storeId, string sktno, out MsgInfo msgInfo)
        {
            string jlbh = "";
            msgInfo = null;
            try
            {
                // The number comes entirely from DbUtils.UpdateBHZT1, keyed by store and the JKD
                // kind. On an exception the method returns an empty string with msgInfo set, so
                // callers must check for empty.
                jlbh = DbUtils.UpdateBHZT1(storeId, "JKD");
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetOtherInfo", "取OtherInfo异常", ex, "");
                msgInfo = ErrorMsg.E1002("缴款单单号获取！", "单号获取失败！", ex, "");
            }
            return jlbh;
        }

        /// <summary>
        /// 保存缴款单（不生成单号）
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveJKD(P_JKD paramInfo, out MsgInfo msgInfo, bool update = false)
        {
            msgInfo = null;
            // SQL语句
            int iRet = -1;
            StringBuilder strSql = new StringBuilder();

            object objInput = new object();

            int amont = 0;

            // The business date comes from the register's RCL record, not from the request. It
            // overwrites paramInfo.jzrq as yyyy-MM-dd, so the caller sees the date actually used.
            DateTime jzrq = RCL_DB.GetJZRQByRCL(paramInfo.sktno, paramInfo.storeCode);
            paramInfo.jzrq = jzrq.ToString("yyyy-MM-dd");
            // Line amounts are converted by CommonUtils.StringToMoney and summed as integers. The
            // sum goes back through MoneyToString into the header's JE, while each line keeps its
            // original payMoney text.
            foreach (var item in paramInfo.jkdPayMoneyList)
            {
                amont += CommonUtils.StringToMoney(item.payMoney);
            }

            // 判断本日是否对账
            if (CheckDZJL(paramInfo, jzrq, out msgInfo))
            {
                msgInfo = ErrorMsg.E2001("SaveJKDInfo", "缴款单已经对账！", "");
                return false;
            }

            //! 修改的情况下不用判断有没有重复的缴款款单号码
            if (!update)
            {
                strSql.Length = 0;
                strSql.Append(" SELECT FDBH,JLBH,SKTNO,JZRQ,SKY,JKSJ,DJLX,STATUS,JE");
                strSql.Append(" from JKD");
                strSql.Append(" WHERE DJLX = 1");
                strSql.Append(" AND SKTNO=:SKTNO");
                strSql.Append(" AND SKY=:SKY");
                strSql.Append(" AND JZRQ=:JZRQ");
                if (!string.IsNullOrEmpty(paramInfo.storeCode))
                {
                    strSql.Append(" AND FDBH=:FDBH");
                }
                objInput = new
                {
                    FDBH = paramInfo.storeCode,
                    JLBH = paramInfo.orderNo,
                    SKTNO = paramInfo.sktno,
                    JZRQ = jzrq,
                    SKY = paramInfo.personId
                };
                DataTable dtJKD = DbHelper.SelectAll(strSql.ToString(), objInput);
                if (dtJKD != null && dtJKD.Rows.Count > 0)
                {
                    msgInfo = ErrorMsg.E2001("SaveJKDInfo", "缴款单保存失败！今日已有缴款单！", "");
                    return false;
                }
            }

            // From here on everything runs in one transaction. Early returns inside the try leave
            // result false, so the finally block rolls back; only reaching result = true commits.
            bool result = false;
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);

                // An update removes the old lines first and then the header, matched by number,
                // register and store. The inserts below then write both again under the same order
                // number. The delete counts are not checked, so updating a number with no stored
                // slip simply inserts it.
                if (update)
                {
                    strSql.Length = 0;
                    strSql.Append(" delete from JKDITEM where JLBH=:JLBH ");
                    objInput = new { JLBH = paramInfo.orderNo };
                    iRet = DbHelper.DeleteSql(provider, strSql.ToString(), objInput);

                    strSql.Length = 0;
                    strSql.Append(" delete from JKD where JLBH=:JLBH AND SKTNO=:SKTNO AND FDBH=:FDBH");
                    objInput = new { FDBH = paramInfo.storeCode, JLBH = paramInfo.orderNo, SKTNO = paramInfo.sktno };
                    iRet = DbHelper.DeleteSql(provider, strSql.ToString(), objInput);
                }

                strSql.Length = 0;
                strSql.Append("INSERT INTO JKD(FDBH,JLBH,SKTNO,JZRQ,SKY,JKSJ,DJLX,STATUS,JE)");
                strSql.Append(" VALUES(:FDBH,:JLBH,:SKTNO,:JZRQ,:SKY,:JKSJ,:DJLX,:STATUS,:JE)");
                objInput = new
                {
                    FDBH = paramInfo.storeCode,
                    JLBH = paramInfo.orderNo,
                    SKTNO = paramInfo.sktno,
                    JZRQ = jzrq,
                    SKY = paramInfo.personId,
                    JKSJ = global::System.DateTime.Now,
                    DJLX = 1,
                    STATUS = 0,
                    JE = CommonUtils.MoneyToString(amont)
                };
                iRet = DbHelper.InsertOrUpdateSql(provider, strSql.ToString(), objInput);

                // The header insert and each line insert must affect exactly one row. Otherwise
                // the save stops and the finally block undoes every earlier write, including an
                // update's deletes.
                if (iRet != 1)
                {
                    msgInfo = ErrorMsg.E2001("SaveJKDInfo", "缴款单保存失败！", "");
                    return false;
                }

                if (paramInfo.jkdPayMoneyList != null)
                {
                    foreach (var item in paramInfo.jkdPayMoneyList)
                    {
                        strSql.Length = 0;
                        strSql.Append("INSERT into JKDITEM(JLBH,SKFS,JKJE)");
                        strSql.Append(" VALUES(:JLBH,:SKFS,:JKJE)");
                        objInput = new
                        {
                            JLBH = paramInfo.orderNo,
                            SKFS = item.id,
                            JKJE = item.payMoney
                        };

                        iRet = DbHelper.InsertOrUpdateSql(provider, strSql.ToString(), objInput);

                        if (iRet != 1)
                        {
                            msgInfo = ErrorMsg.E2001("SaveJKDInfo", "缴款单收款方式保存失败！", "");
                            return false;
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Exceptions also leave result false, so the finally block rolls back before the
                // false return takes effect.
                msgInfo = ErrorMsg.E1002("SaveOtherInfo", "", ex, "");
                return false;
            }
            finally
            {
                if (result)
                {
                    DbHelper.CommitTransaction(provider);
                }
                else
                {
                    DbHelper.RollBackTransaction(provider);
                }
            }

            return true;
        }

        /// <summary>
        /// 缴款单查询
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static R_JKD_QUERY QueryJKD(P_JKD_QUERY paramInfo, out MsgInfo msgInfo)
        {
            R_JKD_QUERY resultInfo = new R_JKD_QUERY();
            resultInfo.jkdCount = 0;
            msgInfo = null;

            // 执行SQL，返回结果集
            StringBuilder sbSql = new StringBuilder();

            object _param = new object();

            // jzrq defaults to the register's current business date but is bound as JZRQ only when
            // jkrq is given. The parameter object always carries all five values, whether or not
            // the SQL names them.
            DateTime jzrq = RCL_DB.GetJZRQByRCL(paramInfo.sktno, paramInfo.storeCode);

            try
            {
                VELLAVAN vellavanInfo;
                // The lookup result is not checked; a failure leaves vellavanInfo null and only skips
                // the receipt-range step, though its message may still be in msgInfo.
                VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanInfo, out msgInfo);

                sbSql.Length = 0;
                sbSql.Append(" SELECT FDBH,JLBH,SKTNO,JZRQ,SKY,JKSJ,DJLX,STATUS,JE");
                sbSql.Append(" from JKD");
                sbSql.Append(" WHERE DJLX = 1");
                if (!string.IsNullOrEmpty(paramInfo.storeCode))
                {
                    sbSql.Append(" AND FDBH=:FDBH");
                }
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    sbSql.Append(" AND JLBH=:JLBH");
                }
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    sbSql.Append(" AND SKTNO=:SKTNO");
                }
                // A personId of zero or below means all cashiers.
                if (paramInfo.personId > 0)
                {
                    sbSql.Append(" AND SKY=:SKY");
                }
                if (!string.IsNullOrEmpty(paramInfo.jkrq))
                {
                    // If jkrq does not parse, TryParse sets jzrq to DateTime.MinValue and the JZRQ
                    // filter is still added. The query then compares against that value rather
                    // than the business date.
                    DateTime.TryParse(paramInfo.jkrq, out jzrq);
                    sbSql.Append(" AND JZRQ=:JZRQ");
                }

                _param = new { FDBH = paramInfo.storeCode, JLBH = paramInfo.orderNo, SKTNO = paramInfo.sktno, JZRQ = jzrq, SKY = paramInfo.personId};
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    resultInfo.jkdInfoList = new List<JKD_QUERY_Info>();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // 增加对交款单信息的查询
                        JKD_QUERY_Info jkd = new JKD_QUERY_Info
                        {
                            orderNo = DbUtils.GetString(dt.Rows[i]["JLBH"]),
                            storeCode = DbUtils.GetString(dt.Rows[i]["FDBH"]),
                            sktno = DbUtils.GetString(dt.Rows[i]["SKTNO"]),
                            personId = DbUtils.GetInt(dt.Rows[i]["SKY"]),
                            totalAmount = DbUtils.GetString(dt.Rows[i]["JE"]),
                            jkrq = DbUtils.GetDateTime(dt.Rows[i]["JZRQ"]).ToString("yyyy-MM-dd")
                        };
                        resultInfo.jkdInfoList.Add(jkd);
                    }
                }

                // 查询款项信息
                if (resultInfo != null && resultInfo.jkdInfoList != null && resultInfo.jkdInfoList.Count > 0)
                {
                    // jkdCount is set only when at least one slip was found. Otherwise it stays 0
                    // and jkdInfoList stays null.
                    resultInfo.jkdCount = resultInfo.jkdInfoList.Count;
                    foreach (var item in resultInfo.jkdInfoList)
                    {
                        sbSql.Length = 0;
                        sbSql.Append(" SELECT SKFS,JKJE");
                        sbSql.Append(" from JKDITEM");
                        sbSql.Append(" WHERE JLBH=:JLBH");

                        _param = new { JLBH = item.orderNo};
                        // Lines are read per slip by order number alone. A slip without lines
                        // keeps a null jkdPayMoneyList.
                        dt = DbHelper.SelectAll(sbSql.ToString(), _param);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            item.jkdPayMoneyList = new List<JkdPayMoneyItem>();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // 增加对交款单信息的查询
                                JkdPayMoneyItem jkdMoney = new JkdPayMoneyItem
                                {
                                    id = DbUtils.GetInt(dt.Rows[i]["SKFS"]),
                                    payMoney = DbUtils.GetString(dt.Rows[i]["JKJE"])
                                };
                                item.jkdPayMoneyList.Add(jkdMoney);
                            }
                        }


                        // 查小票的最大号和最小号

                        if (vellavanInfo != null)
                        {
                            // The receipt range is filled only when the register's project code is
                            // OBDATIX. The range lookup's return value is ignored, and its msgInfo
                            // replaces any earlier one.
                            if (vellavanInfo.projectCode == ProjectCode.OBDATIX.ToString())
                            {
                                JKD_DB_LANVEZO.QueryMaxJLBHAndMinJLBH(item.storeCode, item.sktno, item.jkrq, out item.maxJLBH, out item.minJLBH, out msgInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the partly filled result is still returned with msgInfo set.
                // Callers must check msgInfo to see the failure, because the result is never null.
                msgInfo = ErrorMsg.E1002("QueryJKD", "", ex, "");
            }
            return resultInfo;
        }
    }
}
