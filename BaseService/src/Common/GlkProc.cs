/*
 * Looks up a management card for a store, checks that today falls within its validity dates, and
 * returns its limits as strings. Depending on the card type and the project code resolved from the
 * terminal number, it then loads discount-rate rows and return-department rows. When an order
 * number is given, the card is written onto the matching POS_ORDER row. For types other than "1",
 * a usage record is also appended to GLK_SYJL with the next per-order sequence number. All steps
 * share one StringBuilder that is cleared before each new statement, and any exception becomes an
 * error message with a false result.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;

namespace BaseService.Common
{
    /// <summary>
    /// 管理卡相关过程
    /// </summary>
    public class GlkProc
    {
        /// <summary>
        /// 获取管理卡信息
        /// </summary>
        public static bool GetGLK(P_GLK paramInfo, out R_GLK resultInfo, out MsgInfo msgInfo)
        {
            // Both out values start null, but failures after the card row is read return false
            // with resultInfo already filled, so callers should rely on the return value rather
            // than on resultInfo.
            msgInfo = null;
            resultInfo = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                // An empty type is treated as "0", which is the only type that loads the discount
                // and return-department lists below; the input object itself is modified.
                if (string.IsNullOrEmpty(paramInfo.type))
                {
                    paramInfo.type = "0";
                }

                // Without a terminal number pcode stays empty, so none of the project-specific
                // branches (HFEXP, HF, LLHYL) apply.
                string pcode = "";
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                    pcode = VELLAVANProc.GetProjectCode(paramInfo.sktno, "105");
                }

                object param = new object();
                sql.Append("select NAME,START_TIME,END_TIME,THXE_DB,ZKXE_DB,THXE_LJ,ZKXE_LJ ");
                // An FDBH of -1 matches the card in every store; the query has no ORDER BY, so
                // when several rows match, only the first row the database returns is used.
                sql.Append(" from SKTGLK WHERE KH=:KH  and (FDBH=:FDBH or FDBH=-1)");
                sql.Append(" and TYPE=:TYPE");

                // The STATUS=0 filter is added only when CheckVersionBig("1.09") returns true.
                if (CommonUtils.CheckVersionBig("1.09"))
                {
                    sql.Append(" and STATUS=0 ");
                }
                param = new { KH = paramInfo.cardNo, FDBH = paramInfo.storeCode, TYPE = paramInfo.type };
                DataTable queryDataTable = DbHelper.SelectAll(sql.ToString(), param);
                if (queryDataTable != null && queryDataTable.Rows.Count > 0)
                {
                    // Only the date parts are compared, so both boundary days count as valid: a
                    // card starting today is accepted, one starting tomorrow fails the first
                    // check, and one ending today still passes the second.
                    DateTime START_TIME = DbUtils.GetDateTime(queryDataTable.Rows[0]["START_TIME"]);
                    DateTime END_TIME = DbUtils.GetDateTime(queryDataTable.Rows[0]["END_TIME"]);
                    //开始时间判断
                    if (DateTime.Compare(START_TIME.Date, DateTime.Now.Date) > 0)
                    {
                        msgInfo = ErrorMsg.E2002("GetGLK", "管理卡(" + paramInfo.cardNo + " )未生效！", TipsMsg.GetTipInfo("20001"));
                        return false;
                    }
                    //结束时间判断
                    if (DateTime.Compare(DateTime.Now.Date, END_TIME.Date) > 0)
                    {
                        msgInfo = ErrorMsg.E2002("GetGLK", "管理卡(" + paramInfo.cardNo + " )已失效！", TipsMsg.GetTipInfo("20001"));
                        return false;
                    }

                    // The _One properties take the THXE_DB and ZKXE_DB columns and the _Total
                    // properties take THXE_LJ and ZKXE_LJ, each read as money and converted to a
                    // string.
                    resultInfo = new R_GLK()
                    {
                        cardNo = paramInfo.cardNo,
                        name = DbUtils.GetString(queryDataTable.Rows[0]["NAME"]),
                        returnLimitAmount_One = CommonUtils.MoneyToString(DbUtils.GetMoney(queryDataTable.Rows[0]["THXE_DB"])),
                        returnLimitAmount_Total = CommonUtils.MoneyToString(DbUtils.GetMoney(queryDataTable.Rows[0]["THXE_LJ"])),
                        discountLimitAmount_One = CommonUtils.MoneyToString(DbUtils.GetMoney(queryDataTable.Rows[0]["ZKXE_DB"])),
                        discountLimitAmount_Total = CommonUtils.MoneyToString(DbUtils.GetMoney(queryDataTable.Rows[0]["ZKXE_LJ"])),
                    };
                }
                else
                {
                    // No matching row, including one excluded by the STATUS filter, gives a
                    // not-found error.
                    msgInfo = ErrorMsg.E2002("GetGLK", "没有查到管理卡(" + paramInfo.cardNo + " )", TipsMsg.GetTipInfo("20001"));
                    return false;
                }

                if (paramInfo.type == "0")
                {
                    // Setting Length to zero empties the builder; without it the new statement
                    // would be appended to the previous SQL.
                    sql.Length = 0;
                    sql.Append("select DEPTID,SPFL,ZKL");
                    // HTH is selected only for HFEXP, and the loop reads it under the same
                    // condition; changing one without the other breaks the column read.
                    if (pcode == ProjectCode.HFEXP.ToString())
                    {
                        sql.Append(",HTH ");
                    }
                    sql.Append(" from SKTGLK_ZKL WHERE KH=:KH");
                    sql.Append(" ORDER BY INX");
                    param = new
                    {
                        KH = resultInfo.cardNo
                    };
                    queryDataTable = DbHelper.SelectAll(sql.ToString(), param);

                    if (queryDataTable != null && queryDataTable.Rows.Count > 0)
                    {
                        // The list is created only when rows exist, so a card with no discount
                        // rows returns glkZklList as null rather than as an empty list.
                        resultInfo.glkZklList = new List<GLK_ZKL>();
                        for (int i = 0; i < queryDataTable.Rows.Count; i++)
                        {
                            GLK_ZKL item = new GLK_ZKL();
                            item.deptid = DbUtils.GetInt(queryDataTable.Rows[i]["DEPTID"]);
                            item.spfl = DbUtils.GetString(queryDataTable.Rows[i]["SPFL"]);
                            item.zkl = DbUtils.GetDouble(queryDataTable.Rows[i]["ZKL"]);
                            if (pcode == ProjectCode.HFEXP.ToString())
                            {
                                item.hth = DbUtils.GetInt(queryDataTable.Rows[i]["HTH"]);
                            }
                            resultInfo.glkZklList.Add(item);
                        }
                    }

                    if (pcode == ProjectCode.HF.ToString())
                    {
                        sql.Length = 0;
                        // The inner join with BM drops any return department whose DEPTID has no
                        // BM row, and results keep the INX order.
                        sql.Append("select A.DEPTID,B.BMDM,A.INX from SKTGLK_THBM A,BM B ");
                        sql.Append(" WHERE A.DEPTID=B.DEPTID");                       
                        sql.Append(" AND A.KH=:KH");

                        sql.Append(" ORDER BY INX");
                        param = new
                        {
                            KH = resultInfo.cardNo
                        };
                        queryDataTable = DbHelper.SelectAll(sql.ToString(), param);
                        if (queryDataTable != null && queryDataTable.Rows.Count > 0)
                        {
                            resultInfo.glkTHBMList = new List<GLK_THBM>();
                            for (int i = 0; i < queryDataTable.Rows.Count; i++)
                            {
                                GLK_THBM detailItem = new GLK_THBM()
                                {
                                    deptid = DbUtils.GetInt(queryDataTable.Rows[i]["DEPTID"]),
                                    deptCode = DbUtils.GetString(queryDataTable.Rows[i]["BMDM"]),
                                    inx = DbUtils.GetInt(queryDataTable.Rows[i]["INX"]),
                                };
                                resultInfo.glkTHBMList.Add(detailItem);
                            }
                        }

                    }
                }

                // Order updates run only when an order number is passed; type "1" records the card
                // and its CXDBH on the order, while other types record the card and add a usage
                // log row.
                if (!string.IsNullOrEmpty(paramInfo.orderNo) && resultInfo != null)
                {
                    if (paramInfo.type == "1")
                    {
                        sql.Length = 0;
                        sql.Append("select CXDBH from SKTGLK_CX WHERE KH=:KH");
                        param = new { KH = resultInfo.cardNo, FDBH = paramInfo.storeCode, TYPE = paramInfo.type };
                        queryDataTable = DbHelper.SelectAll(sql.ToString(), param);
                        if (queryDataTable != null && queryDataTable.Rows.Count > 0)
                        {
                            // Only the first CXDBH row is used; if none exists, cxdbh is left
                            // unset and that value is still written to the order.
                            resultInfo.cxdbh = DbUtils.GetString(queryDataTable.Rows[0]["CXDBH"]);
                        }

                        sql.Length = 0;
                        sql.Append(" update POS_ORDER set DYKKH=:DYKKH,DYKCXDBH=:DYKCXDBH ");
                        // Orders with STATUS 1 are excluded here and in the other branch's update.
                        sql.Append(" where ORDERNO=:ORDERNO AND STATUS<>1");
                        param = new { DYKKH = resultInfo.cardNo, DYKCXDBH = resultInfo.cxdbh, ORDERNO = paramInfo.orderNo };
                        int updateRes = DbHelper.InsertOrUpdateSqlWithTran(sql.ToString(), param);
                        // This branch demands exactly one updated row, so zero or several matching
                        // orders both fail, unlike the other branch, which rejects only zero.
                        if (updateRes != 1)
                        {
                            msgInfo = ErrorMsg.E2001("导游卡保存失败！");
                            return false;
                        }
                    }
                    else
                    {
                        // SKY is -1 when no person code is given or when the person lookup returns
                        // no person.
                        int PERSONID = -1;
                        if (!string.IsNullOrEmpty(paramInfo.personCode))
                        {
                            Person personInfo;
                            PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, 0, "1", out personInfo, out msgInfo);
                            if (personInfo != null)
                            {
                                PERSONID = personInfo.PersonId;
                            }
                        }

                        sql.Length = 0;
                        sql.Append(" update POS_ORDER set GLKKH=:GLKKH ");
                        sql.Append(" where ORDERNO=:ORDERNO AND STATUS<>1");
                        param = new { GLKKH = resultInfo.cardNo, ORDERNO = paramInfo.orderNo };
                        // If the card is linked to no order row, the call fails before the usage
                        // log is written.
                        int updateRes = DbHelper.InsertOrUpdateSqlWithTran(sql.ToString(), param);
                        if (updateRes == 0)
                        {
                            msgInfo = ErrorMsg.E2001("保存管理卡", "管理卡保存失败！", "");
                            return false;
                        }

                        int INX = 1;
                        sql.Length = 0;
                        // The expression yields max(inx)+1 for the order, or 1 when the order has
                        // no usage rows yet: with rows 1 and 2 present, the new row gets INX 3.
                        sql.Append("select " + DbUtils.GetNvl("nvl(max(inx), 0) + 1") + " as INX");
                        sql.Append(" from GLK_SYJL ");
                        sql.Append(" WHERE ORDERNO=:ORDERNO");
                        param = new { ORDERNO = paramInfo.orderNo };
                        queryDataTable = DbHelper.SelectAll(sql.ToString(), param);
                        if (queryDataTable != null && queryDataTable.Rows.Count > 0)
                        {
                            INX = DbUtils.GetInt(queryDataTable.Rows[0]["INX"]);
                        }

                        sql.Length = 0;
                        sql.Append("insert into GLK_SYJL(ORDERNO,KH,JYSJ,INX,CZLX,STATUS");
                        // SKTNO and SKY are added when CheckVersionBig("1.39") is true or the
                        // project is LLHYL; the values clause repeats the same condition so the
                        // column and value lists match.
                        if (CommonUtils.CheckVersionBig("1.39") || !string.IsNullOrEmpty(pcode) && pcode.Equals(ProjectCode.LLHYL.ToString()))
                        {
                            sql.Append(",SKTNO,SKY)");
                        }
                        else
                        {
                            sql.Append(")");
                        }
                        sql.Append("values (:ORDERNO,:KH,:JYSJ,:INX,:CZLX,:STATUS");
                        if (CommonUtils.CheckVersionBig("1.39") || !string.IsNullOrEmpty(pcode) && pcode.Equals(ProjectCode.LLHYL.ToString()))
                        {
                            sql.Append(",:SKTNO,:SKY)");
                        }
                        else
                        {
                            sql.Append(")");
                        }
                        // STATUS is fixed at 1, JYSJ is the server's local time at insert, and
                        // CZLX comes straight from the caller.
                        param = new
                        {
                            ORDERNO = paramInfo.orderNo,
                            KH = resultInfo.cardNo,
                            JYSJ = DateTime.Now,
                            INX = INX,
                            CZLX = paramInfo.czlx,
                            STATUS = 1,
                            SKTNO = paramInfo.sktno,
                            SKY = PERSONID
                        };
                        // As with the order update, only a zero row count counts as failure.
                        updateRes = DbHelper.InsertOrUpdateSqlWithTran(sql.ToString(), param);
                        if (updateRes == 0)
                        {
                            msgInfo = ErrorMsg.E2001("保存管理卡明细", "管理卡保存失败！", "");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the queries or lookups ends here with false, and resultInfo
                // keeps whatever was assigned before the failure.
                msgInfo = ErrorMsg.E1002("GetGLK", "", ex, TipsMsg.GetTipInfo("20001"));
                return false;
            }
            // True means the card was valid. When an order number was given, it also means the
            // order update succeeded, and for types other than "1", that the usage-log insert did
            // too.
            return true;
        }
    }
}
