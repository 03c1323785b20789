/*
 * Builds one store's sales report. It can be narrowed to a till (sktno), a cashier, an order
 * source (ddly) and an order function (ddgn). GetReport checks the store and date, then takes
 * totals and counts from Report_GZ (grouped by department) or Report_GWZX (grouped by the
 * cashier's shop). It then takes per-method payment sums from Report_Payments, and adds the DJD,
 * CZKSAVEMONEY, per-cashier and project-specific results when the request asks for them. Each
 * helper parses jzrq the same way, and the order-table helpers read the SKTPOS_* tables only when
 * BJ is 1 and the date is earlier than the RCL date. Helpers report through a bool and a MsgInfo
 * out parameter, and GetReport returns false only when the grouping, main payment or per-cashier
 * step fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Timers;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Config;
using CommonService.Utils.Common;
using DbType = CommonService.Utils.Db.DbType;

namespace BaseService.Report
{
    /// <summary>
    /// Has no fields and only static methods, so every call gets all of its inputs as parameters
    /// and calls share no state.
    /// </summary>
    public class ReportProc
    {


        /// <summary>
        /// 获取公共报表
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetReport(P_Report paramInfo, out R_Report resultInfo, out MsgInfo msgInfo)
        {
            // Both outputs start as null. The two validation exits below return false with
            // resultInfo still null, but a failure after the R_Report is created returns false
            // with a partly filled result.
            msgInfo = null;
            resultInfo = null;
            // A missing store code ends the call before any query runs, because every query below
            // filters on FDBH.
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("GetReport", "分店无效", TipsMsg.GetTipInfo("20036"));
                return false;
            }
            // An empty date is filled in only when BJ is 1. It takes the RCL date for the till and
            // store and turns it into text with DateTime.ToString(), which uses the current
            // culture. The helpers later parse that text back with Convert.ToDateTime. For any
            // other BJ, an empty jzrq fails the next check.
            if (string.IsNullOrEmpty(paramInfo.jzrq))
            {
                if (paramInfo.bj == 1)
                {
                    paramInfo.jzrq = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(paramInfo.sktno, paramInfo.storeCode).ToString();
                }
            }
            if (string.IsNullOrEmpty(paramInfo.jzrq))
            {
                msgInfo = ErrorMsg.E2001("GetReport", "日期无效", TipsMsg.GetTipInfo("20036"));
                return false;
            }
            // The accumulators get their values only through the out parameters of Report_GZ or
            // Report_GWZX. Amounts are the integers that CommonUtils.StringToMoney produces and
            // become strings again through MoneyToString when copied into resultInfo. Counts are
            // copied as numbers.
            int total_sale = 0, count_sale = 0, total_back = 0, count_back = 0, total_sale_DJD = 0, count_sale_DJD = 0,
                total_back_DJD = 0, count_back_DJD = 0, total_sale_PreSale = 0, count_sale_PreSale = 0, total_back_PreSale = 0, count_back_PreSale = 0, total_sale_DJD_No_Used = 0;
            var ReportGuzuList = new List<ReportGroup>();
            var ReportGWZXList = new List<ReportGWZX>();
            List<ReportPay> reportPayList = new List<ReportPay>();
            List<ReportPay> reportPayList_czkSaveMoney = new List<ReportPay>();
            List<Repor_Casher> reportCashersList = new List<Repor_Casher>();
            bool result = false;
            // A non-empty shopId switches the grouping from departments to shops. Report_GWZX
            // fills ReportGWZXList and leaves ReportGuzuList as the empty list created above, and
            // Report_GZ does the reverse, so at most one of the two result lists has rows.
            if (!string.IsNullOrEmpty(paramInfo.shopId))
            {
                result = Report_GWZX(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction, paramInfo.shopId,
                                                      out total_sale, out count_sale, out total_back, out count_back, out total_sale_DJD, out count_sale_DJD, out total_back_DJD, out count_back_DJD, out total_sale_PreSale, out count_sale_PreSale, out total_back_PreSale, out count_back_PreSale,
                                                      out total_sale_DJD_No_Used, out ReportGWZXList, out msgInfo);
            }
            else
            {
                result = Report_GZ(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction, paramInfo.shopId,
                                                      out total_sale, out count_sale, out total_back, out count_back, out total_sale_DJD, out count_sale_DJD, out total_back_DJD, out count_back_DJD, out total_sale_PreSale, out count_sale_PreSale, out total_back_PreSale, out count_back_PreSale,
                                                      out total_sale_DJD_No_Used, out ReportGuzuList, out msgInfo);
            }
            // The result object is created before the success check, so when the grouping step
            // returns false the caller still gets an R_Report that holds only sktno.
            resultInfo = new R_Report();
            resultInfo.sktno = paramInfo.sktno;
            if (result)
            {
                resultInfo.reportGroupList = ReportGuzuList;
                resultInfo.reportGWZXList = ReportGWZXList;

                // The DJD and PreSale figures come from the same lines and orders as the main
                // figures, selected again by order function 1 and 4, so they are not additional
                // sales.
                resultInfo.total_sale = CommonUtils.MoneyToString(total_sale);
                resultInfo.total_back = CommonUtils.MoneyToString(total_back);
                resultInfo.count_sale = count_sale;
                resultInfo.count_back = count_back;

                resultInfo.total_sale_DJD = CommonUtils.MoneyToString(total_sale_DJD);
                resultInfo.total_back_DJD = CommonUtils.MoneyToString(total_back_DJD);
                resultInfo.count_sale_DJD = count_sale_DJD;
                resultInfo.count_back_DJD = count_back_DJD;

                resultInfo.total_sale_PreSale = CommonUtils.MoneyToString(total_sale_PreSale);
                resultInfo.total_back_PreSale = CommonUtils.MoneyToString(total_back_PreSale);
                resultInfo.count_sale_PreSale = count_sale_PreSale;
                resultInfo.count_back_PreSale = count_back_PreSale;

                // reportType is 1 when no cashier code was given and 0 otherwise. personId plays
                // no part, so a call that gives only personId 12 and no personCode still gets type
                // 1.
                resultInfo.reportType = 0;
                if (string.IsNullOrEmpty(paramInfo.personCode))
                {
                    resultInfo.reportType = 1;
                }
            }
            else
            {
                return false;
            }
            // jylx -1 leaves the payment query without a JYLX filter and limits DJDSTATUS to 0 and
            // 2 whatever splitDJD is. This main list therefore covers sales and returns together.
            result = Report_Payments(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction,
                                            paramInfo.splitDJD, out reportPayList, out msgInfo, -1);
            if (result)
            {
                // Report_Payments returns true with a null list when no payment rows match, so
                // this guard handles the empty case. The DJD split and the copy into
                // resultInfo.reportPayList are then skipped.
                if (reportPayList != null)
                {
                    // With splitDJD 1, DJD payment amounts are moved out of the per-method rows
                    // into one extra row. Each DJD row is subtracted from the payment row with the
                    // same code, and the four running totals collect what was subtracted.
                    if (paramInfo.splitDJD == 1)
                    {
                        // Running totals of every DJD row's amount, amount_yy, amount_bb and
                        // changeAmount, kept as the integers StringToMoney returns.
                        int amount = 0;
                        int amount_yy = 0;
                        int amount_bb = 0;
                        int changeAmount = 0;
                        List<ReportPay> reportDJD = new List<ReportPay>();
                        // The boolean from this call is overwritten by the next Report_Payments
                        // call without being checked. A null reportDJD, which means no DJD rows
                        // matched, skips both the subtraction and the extra row.
                        result = Report_Payments_djd(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction, out reportDJD, out msgInfo);

                        if (reportPayList != null && reportDJD != null)
                        {
                            foreach (ReportPay reportDJDItem in reportDJD)
                            {
                                // Rows are matched by payment code, and the inner loop goes on
                                // past a match, so every row with that code is reduced. Example:
                                // if StringToMoney gives 10000 for the cash row and 3000 for the
                                // DJD cash row, the cash row is rewritten from 7000 and amount
                                // grows by 3000.
                                foreach (ReportPay reportItem in reportPayList)
                                {
                                    if (reportItem.code == reportDJDItem.code)
                                    {
                                        reportItem.amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(reportItem.amount) - CommonUtils.StringToMoney(reportDJDItem.amount));
                                        reportItem.amount_yy = CommonUtils.MoneyToString(CommonUtils.StringToMoney(reportItem.amount_yy) -
                                            CommonUtils.StringToMoney(reportDJDItem.amount_yy));
                                        reportItem.amount_bb = CommonUtils.MoneyToString(CommonUtils.StringToMoney(reportItem.amount_bb) - CommonUtils.StringToMoney(reportDJDItem.amount_bb));
                                        reportItem.changeAmount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(reportItem.changeAmount) - CommonUtils.StringToMoney(reportDJDItem.changeAmount));
                                    }
                                }

                                // These sums run for each DJD row whether or not a payment row
                                // with its code was found. A DJD method with no counterpart in
                                // reportPayList still counts in the extra row.
                                amount = amount + CommonUtils.StringToMoney(reportDJDItem.amount);
                                amount_yy = amount_yy + CommonUtils.StringToMoney(reportDJDItem.amount_yy);
                                amount_bb = amount_bb + CommonUtils.StringToMoney(reportDJDItem.amount_bb);
                                changeAmount = changeAmount + CommonUtils.StringToMoney(reportDJDItem.changeAmount);
                            }
                        }

                        if (reportDJD != null)
                        {
                            // The extra row holds the summed DJD amounts under a fixed code, type
                            // and name. It is appended to reportPayList, so it goes through the
                            // same zero test below as the ordinary rows.
                            ReportPay reportPayItem = new ReportPay();
                            reportPayItem.amount = CommonUtils.MoneyToString(amount);
                            reportPayItem.amount_yy = CommonUtils.MoneyToString(amount_yy);
                            reportPayItem.amount_bb = CommonUtils.MoneyToString(amount_bb);
                            reportPayItem.changeAmount = CommonUtils.MoneyToString(changeAmount);
                            reportPayItem.code = "7571";
                            reportPayItem.type = "7571";
                            reportPayItem.name = "订金单";
                            reportPayList.Add(reportPayItem);
                        }

                        // The per-method DJD list is exposed as it came back, and is null when no
                        // DJD rows matched.
                        resultInfo.reportPayList_DJD = reportDJD;

                        // The next two calls fix the order function to "1" and pass jylx 0 and
                        // then 1. With splitDJD 1, that makes Report_Payments accept DJDSTATUS 0,
                        // 1 and 2 and filter on JYLX, which gives separate sale and return payment
                        // lists for order function 1.
                        List<ReportPay> reportDJDCreate = new List<ReportPay>();
                        result = Report_Payments(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, "1",
                                            paramInfo.splitDJD, out reportDJDCreate, out msgInfo, 0);
                        // Only a non-null list is assigned, so when the query finds nothing the
                        // field on R_Report is left as it was.
                        if (reportDJDCreate != null)
                        {
                            resultInfo.reportPayList_DJDCreate = reportDJDCreate;
                        }

                        List<ReportPay> reportDJDCancel = new List<ReportPay>();
                        result = Report_Payments(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, "1",
                                            paramInfo.splitDJD, out reportDJDCancel, out msgInfo, 1);
                        if (reportDJDCancel != null)
                        {
                            resultInfo.reportPayList_DJDCancel = reportDJDCancel;
                        }
                    }


                    // Rows reach the result only when amount or amount_yy differs from the literal
                    // string "0". A zero written in another form, such as with decimals, is kept.
                    // The Add needs resultInfo.reportPayList to be non-null once R_Report is
                    // constructed.
                    foreach (ReportPay item in reportPayList)
                    {
                        if (item.amount != "0" || item.amount_yy != "0")
                            resultInfo.reportPayList.Add(item);
                    }

                }

                // CZKSAVEMONEY payments are read only when czkSaveMoney is the string "1" and the
                // main payment query succeeded. The call's boolean is not checked, and a null list
                // (no rows) leaves the field unchanged.
                if (paramInfo.czkSaveMoney == "1")
                {
                    result = Report_Payments_CZKSaveMoney(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction, out reportPayList_czkSaveMoney, out msgInfo);
                    if (reportPayList_czkSaveMoney != null)
                    {
                        resultInfo.reportPayList_czkSaveMoney = reportPayList_czkSaveMoney;
                    }
                }
            }
            else
            {
                return false;
            }

            // personId -1 asks for the per-cashier breakdown, and a failure here ends GetReport
            // with false, unlike the DJD and CZK calls. A personId of 0, or a negative value other
            // than -1, takes neither this block nor the cashier lookup below.
            if (paramInfo.personId == -1)
            {
                result = GetReport_SKY(paramInfo.sktno, paramInfo.storeCode, paramInfo.jzrq, paramInfo.bj, paramInfo.orderFunction, out reportCashersList, out msgInfo);
                if (result)
                {
                    resultInfo.reportCashersList = reportCashersList;
                }
                else
                {
                    return false;
                }
            }

            // A positive personId looks up the cashier's code, id and name. GetPerson's own result
            // is ignored, the fields are set only when a person comes back, and its msgInfo
            // replaces any earlier message.
            if (paramInfo.personId > 0)
            {
                Person person = null;
                BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personId, "1", out person, out msgInfo);
                if (person != null)
                {
                    resultInfo.cashierCode = person.PersonCode;
                    resultInfo.cashierId = person.PersonId;
                    resultInfo.cashierName = person.PersonName;
                }
             }
            // GetProjectCode is asked again for each project check, and its string is compared
            // with the enum member's name. For DALLETIA two extra objects are attached, each only
            // when it is non-null, and their failures do not stop the report.
            if (BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.DALLETIA.ToString())
            {
                object objPosbbrbxpt;
                Report_DALLETIA_posbbrbxpt(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction,
                                               out objPosbbrbxpt, out msgInfo);
                if (objPosbbrbxpt != null)
                {
                    resultInfo.posbbrbxpt = objPosbbrbxpt;
                }
                object objPosbbrbnr;
                Report_DALLETIA_posbbrbnr(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction,
                                                      out objPosbbrbnr, out msgInfo);
                if (objPosbbrbnr != null)
                {
                    resultInfo.posbbrbnr = objPosbbrbnr;
                }
            }

            // For FENRAVIA the item sales summary is attached the same way. Under this project
            // code the order queries also leave out orders whose function is
            // OrderFunction.DJDCreate2.
            if (BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.FENRAVIA.ToString())
            {
                object objSPXSJL;
                Report_SPXSJL(paramInfo.sktno, paramInfo.storeCode, paramInfo.personId, paramInfo.bj, paramInfo.jzrq, paramInfo.ddly, paramInfo.personCode, paramInfo.orderFunction,
                                               out objSPXSJL, out msgInfo);
                if (objSPXSJL != null)
                {
                    resultInfo.spxsjl = objSPXSJL;
                }
            }

            // An empty department list replaces null, so the returned reportGroupList is not null.
            // reportGWZXList gets no such default.
            if (resultInfo.reportGroupList == null)
            {
                resultInfo.reportGroupList = new List<ReportGroup>();
            }



            // When every value tested here is empty or zero, resultInfo is set to null while the
            // method still returns true. Callers must treat true with a null resultInfo as an
            // empty report.
            if (ReportGuzuList == null &&
                reportPayList_czkSaveMoney == null &&
                total_sale == 0 &&
                total_back == 0 &&
                count_sale == 0 &&
                count_back == 0 &&
                resultInfo.reportPayList.Count == 0)
            {
                resultInfo = null;
            }

            return true;
        }

        /// <summary>
        /// Computes department totals and order counts with two queries over the same filters. The
        /// first joins order lines to departments and sums net line amounts (XSJE minus ZKJE) into
        /// totals and per-department rows. The second reads order headers alone and counts them by
        /// JYLX and DDGN. Only a caught exception gives false, and an empty query sets msgInfo but
        /// still returns true.
        /// </summary>
        public static bool Report_GZ(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn, string shopId,
                          out int total_sale, out int count_sale, out int total_back, out int count_back,
                          out int total_sale_DJD, out int count_sale_DJD, out int total_back_DJD, out int count_back_DJD,
                          out int total_sale_PreSale, out int count_sale_PreSale, out int total_back_PreSale, out int count_back_PreSale,
                          out int total_sale_DJD_No_Used, out List<ReportGroup> ReportGuzuList, out MsgInfo msgInfo)
        {
            // Every out parameter is set first, so a false return from the catch block still
            // leaves defined values.
            ReportGuzuList = new List<ReportGroup>();
            msgInfo = null;
            total_sale = 0;
            count_sale = 0;
            total_back = 0;
            count_back = 0;

            total_sale_DJD = 0;
            count_sale_DJD = 0;
            total_back_DJD = 0;
            count_back_DJD = 0;

            total_sale_PreSale = 0;
            count_sale_PreSale = 0;
            total_back_PreSale = 0;
            count_back_PreSale = 0;

            total_sale_DJD_No_Used = 0;

            int i;
            DateTime dtbj;
            // jzrq is parsed with a format provider whose short date pattern is yyyy/MM/dd. The
            // parse comes before the try block, so text that Convert.ToDateTime rejects throws to
            // the caller instead of becoming a MsgInfo.
            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            // The RCL date decides, together with BJ, whether the VELLAVAN tables or the live tables
            // are read.
            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                strSql.Length = 0;

                strSql.Append("select B.DDGN,A.DEPTID,C.BMDM,C.DEPT_NAME,B.JYLX,A.XSJE-A.ZKJE as XSJE,B.DJDSTATUS ");
                // BJ 1 with a date earlier than the RCL date reads SKTPOS_ORDER and SKTORDER_ITEM.
                // A date on or after it, or any other BJ, reads POS_ORDER and ORDER_ITEM. The
                // count query below applies the same rule.
                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append("from SKTPOS_ORDER B,SKTORDER_ITEM A,BM C ");
                }
                else
                {
                    strSql.Append("from POS_ORDER B,ORDER_ITEM A,BM C ");
                }

                // Only orders with STATUS 1 and DJDSTATUS 0, 1 or 2 are read. DJDSTATUS 1 lines
                // are fetched because they still feed the DJD, PreSale and return totals, though
                // total_sale and the department list leave them out.
                strSql.Append(" where A.ORDERNO=B.ORDERNO and A.DEPTID=C.DEPTID and B.FDBH=:FDBH and B.STATUS=1 and B.DJDSTATUS in (0,1,2)");

                // An empty sktno adds no till filter, so the figures cover every till of the
                // store.
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }
                // With BJ 1, orders must match the accounting date JZRQ exactly. Otherwise they
                // are taken by their JSSJ time after the date, using >= on SQL Server and > on
                // other databases. The date text is written per database type and passed to
                // DbUtils.GetToDate, whose result follows the operator.
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and B.JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                // A positive personId filters on SKY directly. Without one, a non-empty personCode
                // is turned into a PERSON_ID through RYXX, and with neither the query covers every
                // cashier.
                if (personId > 0)
                {
                    strSql.Append(" and B.SKY=:SKY");
                }
                else
                {
                    if (!string.IsNullOrEmpty(personCode))
                    {
                        strSql.Append(" and B.SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                    }

                }
                // An empty ddly or ddgn adds no condition, so each narrows the report only when
                // given. GetReport passes the request's orderFunction as ddgn.
                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and B.DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and B.DDGN=:DDGN");
                }

                // Under the FENRAVIA project code, orders with the DJDCreate2 function are left
                // out. The enum value is written into the SQL as its number.
                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and B.DDGN<> " + (int)OrderFunction.DJDCreate2);
                }



                // One anonymous object binds every named parameter, including those whose filter
                // text was not appended above.
                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                // With no lines, totals stay at zero and ReportGuzuList stays empty, but the count
                // query still runs.
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<ReportGroup> tmpReportGroupList = new List<ReportGroup>();
                    // Each row is one order line. Its net amount is kept as the string
                    // DbUtils.GetString returns and is converted only when summed.
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        ReportGroup item = new ReportGroup();
                        item.deptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);
                        item.deptCode = DbUtils.GetString(dt.Rows[i]["BMDM"]);
                        item.deptName = DbUtils.GetString(dt.Rows[i]["DEPT_NAME"]);
                        item.ddlx = DbUtils.GetInt(dt.Rows[i]["JYLX"]);
                        item.orderFunction = DbUtils.GetInt(dt.Rows[i]["DDGN"]);
                        item.amount = DbUtils.GetString(dt.Rows[i]["XSJE"]);
                        item.djdStatus = DbUtils.GetInt(dt.Rows[i]["DJDSTATUS"]);
                        tmpReportGroupList.Add(item);
                    }

                    // JYLX 0 adds to the sale totals and JYLX 1 to the return totals, and lines
                    // with any other JYLX add to no total. DDGN 1 and 4 add again to the DJD and
                    // PreSale totals. Example: a sale line of 500 with DDGN 1 and DJDSTATUS 1 plus
                    // a sale line of 300 with DDGN 0 give total_sale 300 and total_sale_DJD 500.
                    for (i = 0; i < tmpReportGroupList.Count; i++)
                    {
                        if (tmpReportGroupList[i].ddlx == 0)
                        {
                            if (tmpReportGroupList[i].djdStatus != 1)
                            {
                                total_sale = total_sale + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);
                            }

                            if (tmpReportGroupList[i].orderFunction == 1)
                            {
                                total_sale_DJD = total_sale_DJD + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);
                            }

                            if (tmpReportGroupList[i].orderFunction == 4)
                            {
                                total_sale_PreSale = total_sale_PreSale + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);
                            }

                        }
                        else if (tmpReportGroupList[i].ddlx == 1)
                        {
                            total_back = total_back + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);

                            if (tmpReportGroupList[i].orderFunction == 1)
                            {
                                total_back_DJD = total_back_DJD + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);
                            }

                            if (tmpReportGroupList[i].orderFunction == 4)
                            {
                                total_back_PreSale = total_back_PreSale + CommonUtils.StringToMoney(tmpReportGroupList[i].amount);
                            }
                        }

                        // DJDSTATUS 1 lines never join the list, the first line is added directly,
                        // and a later line is merged into the first entry with the same deptId or
                        // appended. Merging rewrites that entry's amount in place, and entries are
                        // the same objects as in tmpReportGroupList, so each keeps its first
                        // line's ddlx and orderFunction. Sales and returns are summed together.
                        // Example: departments 5, 7, 5 with 100, 40, 60 give entry 5 at 160 and
                        // entry 7 at 40.
                        if (tmpReportGroupList[i].djdStatus == 1)
                        {
                        }
                        else if (i == 0)
                        {
                            ReportGuzuList.Add(tmpReportGroupList[i]);
                        }
                        else
                        {
                            bool blnAdd = false;

                            for (int j = 0; j < ReportGuzuList.Count; j++)
                            {

                                if (ReportGuzuList[j].deptId == tmpReportGroupList[i].deptId && tmpReportGroupList[i].djdStatus != 1)
                                {
                                    ReportGuzuList[j].amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(ReportGuzuList[j].amount) +
                                                                  CommonUtils.StringToMoney(tmpReportGroupList[i].amount));
                                    blnAdd = true;
                                    break;
                                }
                            }
                            if (!blnAdd)
                            {
                                ReportGuzuList.Add(tmpReportGroupList[i]);
                            }

                        }
                    }

                }
                else
                {
                    // No lines is reported through msgInfo only; the method goes on to count
                    // orders and still returns true.
                    msgInfo = ErrorMsg.E2002("Report_GZ", "没有找到", TipsMsg.GetTipInfo("20037"));
                }
                
                    // The builder is cleared and reused. The count query reads order headers
                    // alone, so each matching order counts once however many lines it has. It has
                    // no DJDSTATUS condition.
                    strSql.Length = 0;
                //计算笔数
                strSql.Append("select  JYLX,DDGN ");
                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append(" from SKTPOS_ORDER ");
                }
                else
                {
                    strSql.Append(" from POS_ORDER ");
                }
                strSql.Append(" where  FDBH=:FDBH and STATUS=1");

                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and DDGN<> " + (int)OrderFunction.DJDCreate2);
                }

                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and SKTNO=:SKTNO ");
                }
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                // As in the amount query, the count filters on SKY for a positive personId, and
                // otherwise on the cashier code when one is given.
                if (personId > 0)
                {
                    strSql.Append(" and SKY=:SKY");
                }
                else if (!string.IsNullOrEmpty(personCode))
                {
                    strSql.Append(" and SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                }
                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and  DDGN=:DDGN");
                }

                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn
                };
                dt = DbHelper.SelectAll(strSql.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // JYLX 0 counts as a sale and 1 as a return, and DDGN 1 and 4 add to the DJD
                    // and PreSale counts on top. Example: three sale orders, one of them with DDGN
                    // 4, and one return with DDGN 1 give count_sale 3, count_sale_PreSale 1,
                    // count_back 1 and count_back_DJD 1.
                    for (i = 0; i < dt.Rows.Count; i++)
                    {

                        if (DbUtils.GetInt(dt.Rows[i]["JYLX"]) == 0)
                        {
                            count_sale = count_sale + 1;
                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 1)
                            {
                                count_sale_DJD = count_sale_DJD + 1;
                            }
                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 4)
                            {
                                count_sale_PreSale = count_sale_PreSale + 1;
                            }
                        }
                        else if (DbUtils.GetInt(dt.Rows[i]["JYLX"]) == 1)
                        {
                            count_back = count_back + 1;

                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 1)
                            {
                                count_back_DJD = count_back_DJD + 1;
                            }

                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 4)
                            {
                                count_back_PreSale = count_back_PreSale + 1;
                            }
                        }

                    }

                }
                else
                {
                    // An empty count result only sets msgInfo, replacing any message left by the
                    // line query.
                    msgInfo = ErrorMsg.E2002("Report_GZ1", "没有找到", TipsMsg.GetTipInfo("20037"));
                }

            }
            catch (Exception ex)
            {
                // An exception in either query or in row conversion returns false with an E1002
                // message. Totals already summed stay in the out parameters, and nothing is logged
                // here.
                msgInfo = ErrorMsg.E1002("Report_GZ", "", ex, TipsMsg.GetTipInfo("20037"));
                return false;
            }


            return true;
        }

        /// <summary>
        /// Uses the same two-query scheme as Report_GZ but groups lines by the cashier's shop. The
        /// line query joins B.SKY to RYXX and RYXX's SHOPID to WY_SHOPDEF, so lines without a
        /// matching cashier or shop row drop out of totals and groups. The count query has no such
        /// join, so those orders still count. Only a caught exception gives false.
        /// </summary>
        public static bool Report_GWZX(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn, string shopId,
                             out int total_sale, out int count_sale, out int total_back, out int count_back,
                             out int total_sale_DJD, out int count_sale_DJD, out int total_back_DJD, out int count_back_DJD,
                             out int total_sale_PreSale, out int count_sale_PreSale, out int total_back_PreSale, out int count_back_PreSale,
                             out int total_sale_DJD_No_Used, out List<ReportGWZX> ReportGWZXList, out MsgInfo msgInfo)
        {
            ReportGWZXList = new List<ReportGWZX>();
            msgInfo = null;
            total_sale = 0;
            count_sale = 0;
            total_back = 0;
            count_back = 0;

            total_sale_DJD = 0;
            count_sale_DJD = 0;
            total_back_DJD = 0;
            count_back_DJD = 0;

            total_sale_PreSale = 0;
            count_sale_PreSale = 0;
            total_back_PreSale = 0;
            count_back_PreSale = 0;

            total_sale_DJD_No_Used = 0;

            int i;
            DateTime dtbj;
            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            // Parsed exactly as in Report_GZ and also before the try block, so an unparsable jzrq
            // throws to the caller.
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                strSql.Length = 0;
                // The group key changes from department to shop id, code and name. BM C is still
                // joined through DEPTID, so each line also needs a department row.
                strSql.Append("select B.DDGN,R.SHOPID,W.SHOPDM,W.SHOPMC,B.JYLX,A.XSJE-A.ZKJE as XSJE,B.DJDSTATUS ");
                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append("from SKTPOS_ORDER B,SKTORDER_ITEM A,BM C ");
                }
                else
                {
                    strSql.Append("from POS_ORDER B,ORDER_ITEM A,BM C ");
                }
                strSql.Append(",RYXX R,WY_SHOPDEF W   ");
                strSql.Append(" where A.ORDERNO=B.ORDERNO and A.DEPTID=C.DEPTID and B.FDBH=:FDBH and B.STATUS=1 and B.DJDSTATUS in (0,1,2)");

                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and B.JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                if (personId > 0)
                {
                    strSql.Append(" and B.SKY=:SKY");
                }
                else
                {
                    if (!string.IsNullOrEmpty(personCode))
                    {
                        strSql.Append(" and B.SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                    }
                }
                // Appended after the cashier filter, this ties each line to its cashier's RYXX row
                // and that row's shop, whichever cashier filter was chosen.
                strSql.Append(" and B.SKY=R.PERSON_ID AND R.SHOPID=W.SHOPID");
                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and B.DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and B.DDGN=:DDGN");
                }

                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and B.DDGN<> " + (int)OrderFunction.DJDCreate2);
                }


                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn,
                    SHOPID = shopId
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    List<ReportGWZX> tmpReportGWZXList = new List<ReportGWZX>();
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        ReportGWZX item = new ReportGWZX();
                        item.shopId = DbUtils.GetInt(dt.Rows[i]["SHOPID"]);
                        item.shopCode = DbUtils.GetString(dt.Rows[i]["SHOPDM"]);
                        item.shopName = DbUtils.GetString(dt.Rows[i]["SHOPMC"]);
                        item.ddlx = DbUtils.GetInt(dt.Rows[i]["JYLX"]);
                        item.orderFunction = DbUtils.GetInt(dt.Rows[i]["DDGN"]);
                        item.amount = DbUtils.GetString(dt.Rows[i]["XSJE"]);
                        item.djdStatus = DbUtils.GetInt(dt.Rows[i]["DJDSTATUS"]);
                        tmpReportGWZXList.Add(item);
                    }

                    // Totals follow the same JYLX, DDGN and DJDSTATUS rules as in Report_GZ.
                    for (i = 0; i < tmpReportGWZXList.Count; i++)
                    {
                        if (tmpReportGWZXList[i].ddlx == 0)
                        {
                            if (tmpReportGWZXList[i].djdStatus != 1)
                            {
                                total_sale = total_sale + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);
                            }

                            if (tmpReportGWZXList[i].orderFunction == 1)
                            {
                                total_sale_DJD = total_sale_DJD + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);
                            }

                            if (tmpReportGWZXList[i].orderFunction == 4)
                            {
                                total_sale_PreSale = total_sale_PreSale + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);
                            }

                        }
                        else if (tmpReportGWZXList[i].ddlx == 1)
                        {
                            total_back = total_back + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);

                            if (tmpReportGWZXList[i].orderFunction == 1)
                            {
                                total_back_DJD = total_back_DJD + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);
                            }

                            if (tmpReportGWZXList[i].orderFunction == 4)
                            {
                                total_back_PreSale = total_back_PreSale + CommonUtils.StringToMoney(tmpReportGWZXList[i].amount);
                            }
                        }

                        // Lines are merged by shopId, so all departments sold by cashiers of one
                        // shop add into that shop's first entry, which keeps that line's ddlx and
                        // orderFunction.
                        if (tmpReportGWZXList[i].djdStatus == 1)
                        {
                        }
                        else if (i == 0)
                        {
                            ReportGWZXList.Add(tmpReportGWZXList[i]);
                        }
                        else
                        {
                            bool blnAdd = false;

                            for (int j = 0; j < ReportGWZXList.Count; j++)
                            {

                                if (ReportGWZXList[j].shopId == tmpReportGWZXList[i].shopId && tmpReportGWZXList[i].djdStatus != 1)
                                {
                                    ReportGWZXList[j].amount = CommonUtils.MoneyToString(CommonUtils.StringToMoney(ReportGWZXList[j].amount) +
                                                                  CommonUtils.StringToMoney(tmpReportGWZXList[i].amount));
                                    blnAdd = true;
                                    break;
                                }
                            }
                            if (!blnAdd)
                            {
                                ReportGWZXList.Add(tmpReportGWZXList[i]);
                            }

                        }
                    }

                }
                else
                {
                    // An empty line result only sets msgInfo, and the count query still runs.
                    msgInfo = ErrorMsg.E2002("Report_GWZX", "没有找到", TipsMsg.GetTipInfo("20037"));
                }

                // The count query uses the same table choice and filters as the line query,
                // without the shop join.
                strSql.Length = 0;
                //计算笔数
                strSql.Append("select  JYLX,DDGN ");
                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append(" from SKTPOS_ORDER ");
                }
                else
                {
                    strSql.Append(" from POS_ORDER ");
                }
                strSql.Append(" where  FDBH=:FDBH and STATUS=1");
                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and DDGN<> " + (int)OrderFunction.DJDCreate2);
                }
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and SKTNO=:SKTNO ");
                }
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                if (personId > 0)
                {
                    strSql.Append(" and SKY=:SKY");
                }
                else if (!string.IsNullOrEmpty(personCode))
                {
                    strSql.Append(" and SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                }

                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and  DDGN=:DDGN");
                }

                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn
                };
                dt = DbHelper.SelectAll(strSql.ToString(), param);

                // Counting follows the same JYLX and DDGN rules as Report_GZ, one per order
                // header.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        if (DbUtils.GetInt(dt.Rows[i]["JYLX"]) == 0)
                        {
                            count_sale = count_sale + 1;
                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 1)
                            {
                                count_sale_DJD = count_sale_DJD + 1;
                            }
                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 4)
                            {
                                count_sale_PreSale = count_sale_PreSale + 1;
                            }
                        }
                        else if (DbUtils.GetInt(dt.Rows[i]["JYLX"]) == 1)
                        {
                            count_back = count_back + 1;

                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 1)
                            {
                                count_back_DJD = count_back_DJD + 1;
                            }

                            if (DbUtils.GetInt(dt.Rows[i]["DDGN"]) == 4)
                            {
                                count_back_PreSale = count_back_PreSale + 1;
                            }
                        }

                    }

                }
                else
                {
                    // An empty count result replaces any earlier message but does not change the
                    // true result.
                    msgInfo = ErrorMsg.E2002("Report_GWZX1", "没有找到", TipsMsg.GetTipInfo("20037"));
                }

            }
            catch (Exception ex)
            {
                // Only exceptions give false, with the totals summed so far left in the out
                // parameters.
                msgInfo = ErrorMsg.E1002("Report_GWZX", "", ex, TipsMsg.GetTipInfo("20037"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sums payments per payment method (SKFS) over matching orders, taking each method's type
        /// and name from SKFS. The default jylx -1 adds no JYLX filter, while 0 or 1 limits the
        /// rows to that JYLX. No rows returns true with a null list and an E0 message. A caught
        /// exception is logged and returns false.
        /// </summary>
        public static bool Report_Payments(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                                int splitDJD, out List<ReportPay> ReportSkfsList, out MsgInfo msgInfo, int jylx = -1)
        {
            ReportSkfsList = null;
            msgInfo = null;

            DateTime dtbj;
            int i, intBJ;
            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                // YYJE is summed with NULLs counted as 0 and passed through DbUtils.GetNvl. SKJE
                // and SKJE_BB are summed as stored.
                strSql.Append(" select A.SKFS,sum(A.SKJE) SKJE,sum(A.SKJE_BB) SKJE_BB," + DbUtils.GetNvl("sum(NVL(A.YYJE,0))") + " YYJE,C.TYPE,C.NAME ");
                // ZLJE is selected only when CheckVersionBig("1.14") is true. The row mapping
                // repeats the same check before reading the column, so the two checks must stay in
                // step or the column lookup fails.
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",sum(A.ZLJE) ZLJE");
                }

                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append(" from SKTPOS_ORDER B, SKTORDER_PAY A,SKFS C ");
                }
                else
                {
                    strSql.Append(" from POS_ORDER B, ORDER_PAY A,SKFS C ");
                }

                strSql.Append(" where  A.ORDERNO=B.ORDERNO  and A.SKFS = C.CODE and B.FDBH=:FDBH AND B.STATUS=1");
                // DJDSTATUS 1 orders are included only when splitDJD is 1, ddgn is "1" and jylx is
                // 0 or 1, which are the DJD create and cancel calls in GetReport. Every other
                // call, including the main one with jylx -1, reads DJDSTATUS 0 and 2 only.
                if (splitDJD == 1 && ddgn == "1" && jylx > -1)
                {
                    strSql.Append(" and B.DJDSTATUS in (0,1,2) ");
                }
                else
                {
                    strSql.Append(" and B.DJDSTATUS in (0,2) ");
                }


                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and B.DDGN=:DDGN ");
                }

                // A jylx of 0 or above filters on B.JYLX. With -1 the JYLX value is still bound
                // but not referenced.
                if (jylx > -1)
                {
                    strSql.Append(" and B.JYLX=:JYLX ");
                }

                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JZRQ= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and B.JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                // A positive personId narrows the query to one cashier. Without one, a cashier
                // code narrows it through RYXX.
                if (personId > 0 || !string.IsNullOrEmpty(personCode))
                {
                    if (personId > 0)
                    {
                        strSql.Append(" and B.SKY=:SKY");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(personCode))
                        {
                            strSql.Append(" and B.SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                        }
                    }
                }
                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and B.DDLY=:DDLY ");
                }

                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and B.DDGN<> " + (int)OrderFunction.DJDCreate2);
                }

                // Grouping by code, type and name gives one row per method. Unless jylx was set,
                // each sum mixes sales and returns.
                strSql.Append(" GROUP BY A.SKFS,C.TYPE,C.NAME");

                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn,
                    JYLX = jylx
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                List<ReportPay> ReportSkfsListTmp = new List<ReportPay>();

                // The list is created only when rows exist, and callers rely on null to mean that
                // nothing matched.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ReportSkfsList = new List<ReportPay>();
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        ReportPay item = new ReportPay();
                        item.code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.amount_bb = DbUtils.GetString(dt.Rows[i]["SKJE_BB"]);
                        if (CommonUtils.CheckVersionBig("1.14"))
                        {
                            item.changeAmount = DbUtils.GetString(dt.Rows[i]["ZLJE"]);
                        }
                        item.amount_yy = DbUtils.GetString(dt.Rows[i]["YYJE"]);
                        item.type = DbUtils.GetString(dt.Rows[i]["TYPE"]);
                        item.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        ReportSkfsList.Add(item);
                    }
                }
                else
                {
                    // No rows is not a failure: the message is set and the method still returns
                    // true.
                    msgInfo = ErrorMsg.E0("没有找到收款方式明细", TipsMsg.GetTipInfo("20038"));
                }

            }
            catch (Exception ex)
            {
                // Unlike the grouping queries, this catch also writes the exception to LogHelper.
                msgInfo = ErrorMsg.E1002("Report_Payments", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_Payments操作异常！", ex);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Gives the same per-method sums as Report_Payments, read from ORDER_PAY_DJD or
        /// SKTORDER_PAY_DJD against the same order headers. It has no DJDSTATUS or JYLX condition,
        /// so each matching STATUS 1 order adds its DJD payments. GetReport subtracts these rows
        /// from the main payment list when splitDJD is 1.
        /// </summary>
        public static bool Report_Payments_djd(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                   out List<ReportPay> ReportSkfsList, out MsgInfo msgInfo)
        {
            ReportSkfsList = null;
            msgInfo = null;

            DateTime dtbj;
            int i, intBJ;
            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                strSql.Append(" select A.SKFS,sum(A.SKJE) SKJE,sum(A.SKJE_BB) SKJE_BB," + DbUtils.GetNvl("sum(NVL(A.YYJE,0)) YYJE") + ",C.TYPE,C.NAME ");
                if (CommonUtils.CheckVersionBig("1.14"))
                {
                    strSql.Append(",sum(A.ZLJE) ZLJE ");
                }

                // Table choice follows the same BJ and RCL date rule as Report_Payments, so the
                // DJD sums come from the same table family as the payments they are subtracted
                // from.
                if (BJ == 1 && dtbj < dtrcl)
                {
                    strSql.Append("from SKTPOS_ORDER B, SKTORDER_PAY_DJD A,SKFS C ");
                }
                else
                {
                    strSql.Append("from POS_ORDER B, ORDER_PAY_DJD A,SKFS C ");
                }

                // Orders must have STATUS 1 and belong to the store. The remaining filters match
                // those of Report_Payments apart from DJDSTATUS and JYLX.
                strSql.Append(" where  A.ORDERNO=B.ORDERNO and A.SKFS = C.CODE and B.FDBH=:FDBH AND B.STATUS=1");
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and B.JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and B.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                if (personId > 0 || !string.IsNullOrEmpty(personCode))
                {
                    if (personId > 0)
                    {
                        strSql.Append(" and B.SKY=:SKY");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(personCode))
                        {
                            strSql.Append(" and B.SKY=(select PERSON_ID from RYXX where RYDM=:RYDM)");
                        }
                    }
                }
                if (!string.IsNullOrEmpty(ddly))
                {
                    strSql.Append(" and B.DDLY=:DDLY ");
                }
                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and B.DDGN=:DDGN ");
                }

                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and B.DDGN<> " + (int)OrderFunction.DJDCreate2);
                }

                strSql.Append(" GROUP BY A.SKFS,C.TYPE,C.NAME");

                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId,
                    RYDM = personCode,
                    DDLY = ddly,
                    DDGN = ddgn
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                List<ReportPay> ReportSkfsListTmp = new List<ReportPay>();

                if (dt != null && dt.Rows.Count > 0)
                {
                    ReportSkfsList = new List<ReportPay>();
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        ReportPay item = new ReportPay();
                        item.code = DbUtils.GetString(dt.Rows[i]["SKFS"]);
                        item.amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.amount_bb = DbUtils.GetString(dt.Rows[i]["SKJE_BB"]);
                        if (CommonUtils.CheckVersionBig("1.14"))
                        {
                            item.changeAmount = DbUtils.GetString(dt.Rows[i]["ZLJE"]);
                        }
                        item.amount_yy = DbUtils.GetString(dt.Rows[i]["YYJE"]);
                        item.type = DbUtils.GetString(dt.Rows[i]["TYPE"]);
                        item.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        ReportSkfsList.Add(item);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E0("没有找到收款方式明细", TipsMsg.GetTipInfo("20038"));
                }

            }
            catch (Exception ex)
            {
                // The message and the log reuse the Report_Payments name, so a failure here
                // appears under that method.
                msgInfo = ErrorMsg.E1002("Report_Payments", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_Payments操作异常！", ex);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Lists sales per cashier. Each order's XSJE less the sum of its DJD payments is summed
        /// per SKY, with the name taken from RYXX. The till filter is applied even when sktno is
        /// empty, and there are no cashier, source or DJDSTATUS conditions. No rows returns true
        /// with a null list, and an exception returns false without logging.
        /// </summary>
        public static bool GetReport_SKY(string sktno, string fdbh, string jzrq, int BJ, string ddgn, out List<Repor_Casher> ReportCashersList, out MsgInfo msgInfo)
        {
            ReportCashersList = null;
            msgInfo = null;

            DateTime dtbj;

            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                if (BJ == 1 && dtbj < dtrcl)
                {
                    // Example: an order with XSJE 800 and DJD payments of 200 and 100 adds 500 to
                    // its cashier's JE. An order with no DJD payment adds its full XSJE, because
                    // the empty sum is replaced by 0.
                    strSql.Append("select sum(A.XSJE-" + DbUtils.GetNvl("NVL") + "((select sum(SKJE) from  SKTORDER_PAY_DJD where ORDERNO=A.ORDERNO ),0)) as JE,A.SKY,B.PERSON_NAME,B.RYDM from SKTPOS_ORDER A,RYXX B  ");
                }
                else
                {
                    strSql.Append("select sum(A.XSJE-" + DbUtils.GetNvl("NVL") + "((select sum(SKJE) from  ORDER_PAY_DJD where ORDERNO=A.ORDERNO ),0)) as JE,A.SKY,B.PERSON_NAME,B.RYDM from POS_ORDER A,RYXX B  ");
                }

                // SKTNO is compared without an emptiness check, unlike in every other method here,
                // so an empty sktno matches only orders stored with that value.
                strSql.Append(" where A.SKY=B.PERSON_ID and A.SKTNO=:SKTNO and FDBH=:FDBH and A.STATUS =1");
                //计算销售金额
                if (BJ == 1)
                {
                    if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and A.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and A.JZRQ = " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }
                else
                {
                    if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                    {
                        strSql.Append(" and A.JSSJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                    else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                    {
                        strSql.Append(" and A.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                    }
                    else
                    {
                        strSql.Append(" and A.JSSJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                    }
                }

                if (!string.IsNullOrEmpty(ddgn))
                {
                    strSql.Append(" and A.DDGN=:DDGN ");
                }

                if (BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ProjectCode.FENRAVIA.ToString())
                {
                    strSql.Append(" and A.DDGN<> " + (int)OrderFunction.DJDCreate2);
                }

                strSql.Append(" group by A.SKY,B.PERSON_NAME,B.RYDM");


                param = new
                {
                    SKTNO = sktno,
                    FDBH = fdbh,
                    DDGN = ddgn
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                // Only cashiers with at least one matching order appear, and each sum is kept as
                // the database string.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ReportCashersList = new List<Repor_Casher>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Repor_Casher item = new Repor_Casher();
                        item.saleMoney = DbUtils.GetString(dt.Rows[i]["JE"]);
                        item.personId = DbUtils.GetInt(dt.Rows[i]["SKY"]);
                        item.personName = DbUtils.GetString(dt.Rows[i]["PERSON_NAME"]);
                        ReportCashersList.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                // The error carries an empty tip text and is not logged.
                msgInfo = ErrorMsg.E1002("GetReport_SKY", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sums CZKSAVEMONEY payments per payment code from CZKSAVEMONEY and CZKSAVEMONEY_PAYMENT,
        /// with name and type from SKFS. It ignores BJ and the RCL date and filters on the SJ time
        /// after the date. The cashier filter uses PERSON_CODE with personCode, never personId.
        /// Only code, amount, name and type are filled, and no rows gives true with a null list.
        /// </summary>
        public static bool Report_Payments_CZKSaveMoney(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                          out List<ReportPay> ReportSkfsList, out MsgInfo msgInfo)
        {
            ReportSkfsList = null;
            msgInfo = null;

            DateTime dtbj;
            int i, intBJ;
            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                strSql.Append(" select A.CODE,sum(A.JE) SKJE,C.NAME,C.TYPE ");
                strSql.Append("from  CZKSAVEMONEY B,CZKSAVEMONEY_PAYMENT A,SKFS C ");

                // A payment line must match its record on both JLBH and FDBH, so it joins only to
                // the record of the same store.
                strSql.Append(" where  A.CODE = C.CODE AND A.JLBH=B.JLBH AND A.FDBH=B.FDBH AND A.FDBH=:FDBH");
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }

                // An empty personCode adds no cashier filter, so a request that gives only a
                // personId still sums every cashier's CZKSAVEMONEY payments.
                if (!string.IsNullOrEmpty(personCode))
                {
                    strSql.Append(" and B.PERSON_CODE=:RYDM ");
                }

                // SQL Server uses >= and the other databases >, as in the JSSJ branch of the order
                // queries.
                if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                {
                    strSql.Append(" and B.SJ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }
                else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                {
                    strSql.Append(" and B.SJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                }
                else
                {
                    strSql.Append(" and B.SJ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }

                strSql.Append(" GROUP BY A.CODE,C.NAME,C.TYPE");

                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    RYDM = personCode
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);

                List<ReportPay> ReportSkfsListTmp = new List<ReportPay>();

                // The list exists only when rows came back, and GetReport attaches it only then.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ReportSkfsList = new List<ReportPay>();
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        ReportPay item = new ReportPay();
                        item.code = DbUtils.GetString(dt.Rows[i]["CODE"]);
                        item.amount = DbUtils.GetString(dt.Rows[i]["SKJE"]);
                        item.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        item.type = DbUtils.GetString(dt.Rows[i]["TYPE"]);
                        ReportSkfsList.Add(item);
                    }
                }
                else
                {
                    msgInfo = ErrorMsg.E0("没有找到收款方式明细", TipsMsg.GetTipInfo("20038"));
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and returned as E1002. GetReport does not check this
                // method's boolean.
                msgInfo = ErrorMsg.E1002("Report_Payments_CZKSaveMoney", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_Payments_CZKSaveMoney操作异常！", ex);
                return false;
            }


            return true;


        }

        /// <summary>
        /// Reads posbbrbxpt for the DALLETIA project and returns what DbUtils.GetSQLResult builds
        /// as an untyped object. A positive personId returns that cashier's rows as stored.
        /// Otherwise JYCS and XSJE are summed per LX, MC, FDBH, JZRQ and SKTNO across cashiers. BJ
        /// and the RCL date play no part.
        /// </summary>
        public static bool Report_DALLETIA_posbbrbxpt(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                     out object info, out MsgInfo msgInfo)
        {
            info = null;
            msgInfo = null;

            DateTime dtbj;

            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                // The select list here and the GROUP BY below must switch together on personId >
                // 0. The summed form needs the grouping, and the per-cashier form must not have
                // it.
                if (personId > 0)
                {
                    strSql.Append(" select LX,MC,FDBH,JZRQ,SKTNO,JYCS,XSJE ");
                }
                else
                {
                    strSql.Append("select LX,MC,FDBH,JZRQ,SKTNO,SUM(JYCS) JYCS,SUM(XSJE) XSJE ");
                }

                strSql.Append("from  posbbrbxpt ");

                strSql.Append(" where    FDBH=:FDBH");
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and SKTNO=:SKTNO ");
                }
                if (personId > 0)
                {
                    strSql.Append(" and SKY=:SKY ");
                }

                // JZRQ is compared with >= on SQL Server and > elsewhere, whatever BJ is, rather
                // than matched exactly as in the order queries.
                if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                {
                    strSql.Append(" and JZRQ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }
                else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                {
                    strSql.Append(" and JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                }
                else
                {
                    strSql.Append(" and JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }

                // A positive personId adds nothing here, so rows are returned as stored.
                if (personId > 0)
                {

                }
                else
                {
                    strSql.Append(" GROUP BY LX,MC,FDBH,JZRQ,SKTNO ");
                }


                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId
                };
                // A null from GetSQLResult returns false with the msgInfo that GetSQLResult set.
                // GetReport ignores this boolean and checks only the object.
                info = DbUtils.GetSQLResult(strSql, param, out msgInfo);
                if (info == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("Report_DALLETIA_posbbrbxpt", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_DALLETIA_posbbrbxpt操作异常！", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has the same shape as Report_DALLETIA_posbbrbxpt over posbbrbnr, giving per-method
        /// payment figures. A positive personId returns raw rows; otherwise SKJE, SKJE_BB, YYJE and
        /// ZLJE are summed per LX, MC, JZRQ, SKTNO, SKFS and NAME.
        /// </summary>
        public static bool Report_DALLETIA_posbbrbnr(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                            out object info, out MsgInfo msgInfo)
        {
            info = null;
            msgInfo = null;

            DateTime dtbj;

            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                // As in the posbbrbxpt query, the select list and the GROUP BY must switch
                // together on personId > 0.
                if (personId > 0)
                {
                    strSql.Append(" select LX,MC,JZRQ,SKTNO,SKFS,NAME,SKJE,SKJE_BB,YYJE,ZLJE  ");
                }
                else
                {
                    strSql.Append("select LX,MC,JZRQ,SKTNO,SKFS,NAME,SUM(SKJE) SKJE, SUM(SKJE_BB) SKJE_BB, SUM(YYJE) YYJE, SUM(ZLJE) ZLJE ");
                }

                strSql.Append("from  posbbrbnr ");

                strSql.Append(" where    FDBH=:FDBH");
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and SKTNO=:SKTNO ");
                }
                if (personId > 0)
                {
                    strSql.Append(" and SKY=:SKY ");
                }

                // The date test matches the posbbrbxpt query: >= on SQL Server and > elsewhere,
                // independent of BJ.
                if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                {
                    strSql.Append(" and JZRQ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }
                else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                {
                    strSql.Append(" and JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                }
                else
                {
                    strSql.Append(" and JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }

                if (personId > 0)
                {

                }
                else
                {
                    strSql.Append(" GROUP BY LX,MC,JZRQ,SKTNO,SKFS,NAME ");
                }


                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId
                };
                // A null result returns false, and the caller attaches the object only when it is
                // non-null.
                info = DbUtils.GetSQLResult(strSql, param, out msgInfo);
                if (info == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned, and GetReport carries on without this
                // result.
                msgInfo = ErrorMsg.E1002("Report_DALLETIA_posbbrbnr", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_DALLETIA_posbbrbnr操作异常！", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Summarizes item sales for the FENRAVIA project. Sales amount and quantity are summed per
        /// item code, with the name from SPXX, over the store's orders, optionally for one till and
        /// one cashier. The JZRQ test uses &gt;= on SQL Server and &gt; elsewhere. The result
        /// object comes from DbUtils.GetSQLResult, and null returns false.
        /// </summary>
        public static bool Report_SPXSJL(string sktno, string fdbh, int personId, int BJ, string jzrq, string ddly, string personCode, string ddgn,
                                            out object info, out MsgInfo msgInfo)
        {
            info = null;
            msgInfo = null;

            DateTime dtbj;

            DateTimeFormatInfo myDtfi = new DateTimeFormatInfo();
            myDtfi.ShortDatePattern = "yyyy/MM/dd";
            dtbj = Convert.ToDateTime(jzrq, myDtfi);

            DateTime dtrcl = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(sktno, fdbh);

            StringBuilder strSql = new StringBuilder();
            try
            {
                object param = new object();

                // This always reads the live ORDER_ITEM/POS_ORDER tables and never the VELLAVAN tables,
                // whatever BJ and the RCL date are. Sales quantity and amount are summed per item
                // code.
                strSql.Append("select A.CODE,S.NAME,SUM(A.XSJE) XSJE, SUM(A.XSSL) XSSL ");

                strSql.Append("from  ORDER_ITEM A,POS_ORDER B,SPXX S ");

                strSql.Append(" where   B.FDBH=:FDBH AND A.ORDERNO=B.ORDERNO AND A.CODE=S.SPCODE");
                if (!string.IsNullOrEmpty(sktno))
                {
                    strSql.Append(" and B.SKTNO=:SKTNO ");
                }
                // Only a positive personId filters by cashier here; personCode is not used.
                if (personId > 0)
                {
                    strSql.Append(" and B.SKY=:SKY ");
                }

                // BJ has no effect on this query; only the database type decides between >= and >.
                if (DbUtils.GetCurrentDbType() == DbType.SqlServer)
                {
                    strSql.Append(" and B.JZRQ >= " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }
                else if (DbUtils.GetCurrentDbType() == DbType.Oracle)
                {
                    strSql.Append(" and B.JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyy-MM-dd") + "','yyyyMMdd')"));
                }
                else
                {
                    strSql.Append(" and B.JZRQ > " + DbUtils.GetToDate("to_date('" + dtbj.ToString("yyyyMMdd") + "','yyyyMMdd')"));
                }


                // Grouping by code and name gives one row per item, with its amount and quantity
                // summed over every matching line.
                strSql.Append(" GROUP BY  A.CODE,S.NAME ");



                param = new
                {
                    FDBH = fdbh,
                    SKTNO = sktno,
                    SKY = personId
                };
                // GetReport attaches the object only when it is non-null and ignores the boolean.
                info = DbUtils.GetSQLResult(strSql, param, out msgInfo);
                if (info == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("Report_SPXSJL", "", ex, TipsMsg.GetTipInfo("20038"));
                LogHelper.Error("Report_SPXSJL操作异常！", ex);
                return false;
            }

            return true;
        }
    }

}
