/*
 * Sends order tickets and reports to department printers and records ticket print results.
 * OrderPrint and ReportPrint both load the store's printer rows through GetPrinterCfgInfo, which
 * caches them per store. Both stop when any row for that store has DYLX 0. Otherwise they hand the
 * order or report to JiaBoYun using the first DYLX 1 row that matches a department, either by code
 * prefix or by department id. OrderPrint then writes the outcome to SMG_PRINT through
 * UpdatedOrderPrint_CRM_Status. The printOrder variants load a Stimulsoft template and render it
 * through DirectPrint_bmp, and the remaining helpers turn JSON text into DataSet or DataTable
 * objects.
 */
using CommonService;
using CommonService.Cache;
using CommonService.PubData;
using CommonService.Utils.Db;
using OrderService.Common;
using OrderService.Data;
using OrderService.Order;
using OrderService.OrderQuery;
using OrderService.Proc;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Export;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;
using static OrderService.Data.OrderCommReqAndRes;
using static OrderService.Data.SMG_Data;
using static OrderService.Data.SMG_DataReqAndRes;

namespace OrderService.Print
{
    /// <summary>
    /// Has no fields and only static members, so each call depends only on its arguments, the cache
    /// and the database.
    /// </summary>
    public class PrintProc
    {

        #region 打印小票
        /// <summary>
        /// Prints one order on at most one department printer and records the result. Every failure
        /// is written to the log and none is thrown to the caller. When the store has no printer
        /// rows, or has a DYLX 0 row, it returns without printing or recording anything.
        /// </summary>
        public static void OrderPrint(string storeCode, string orderNo, long jlbh, string ddly, bool rePrint = false)
        {
            string desc = "";
            try
            {
                //1、取打印机配置信息
                List<PrintInfo> authList = GetPrinterCfgInfo(storeCode);
                if (authList == null || authList.Count == 0)
                {
                    return;
                }
                bool isGo = true;
                // FDBH was built by GetPrinterCfgInfo as an integer turned into a string, so it
                // matches only a storeCode without leading zeros. A storeCode of "001" never
                // equals "1" here, even though int.Parse below accepts "001".
                foreach (var printSetInfo in authList)
                {
                    if (printSetInfo.DYLX == 0 && printSetInfo.FDBH == storeCode)
                    {
                        isGo = false;
                        break;
                    }
                }

                if (!isGo)
                {
                    return;
                }
                //2、取小票
                TicketInfo ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(storeCode), orderNo, ddly, out MsgInfo msgInfo, "");
                R_Order rOrder = OrderCommProc.OrderAssign(ticketInfo);
                if (rOrder == null)
                {
                    LogHelper.Info("orderNo:" + orderNo + "未找到小票！");
                    return;
                }
                // The delivery details and self-pickup shop details are only passed on to the
                // printer send.
                OrderQueryProc_SMG.GetOrder_DeliveryInfo_SelfShopInfo(ticketInfo, out R_DeliveryInfo rOrderDelivery, out SelfShopInfo selfShopInfo);
                string deviceCode = "";

                // If the store has no MDDY_CFG, deviceCode stays empty and is still passed to
                // SendMsg.
                MDDY_CFG mdmc = CommonProcSmg.GetMDDY_CFG(storeCode);
                if (mdmc != null)
                {
                    deviceCode = mdmc.mdmc;
                }

                //4、不同区部分打印
                bool isSentAll = false;
                // DYLX 1 rows are tried in list order. The first one whose department matches any
                // sub-ticket prints the whole order and ends the loop. Each row has its own
                // try/catch, so a row that throws, for example on a null deptCode, is logged and
                // the next row is tried.
                foreach (var printSetInfo in authList)
                {
                    try
                    {
                        if (printSetInfo.DYLX == 1)
                        {
                            string printList = "";
                            // Resetting here stops a match from an earlier row from carrying over
                            // when that row's send threw before reaching the break.
                            isSentAll = false;
                            foreach (var deptInfo in rOrder.subTickets)
                            {
                                // Each sub-ticket is checked against a prefix-code printer: the
                                // loop stops at the first dept code that starts with BMDM, and the
                                // deptId test below never runs for printers that carry a BMDM.
                                if (!string.IsNullOrEmpty(printSetInfo.BMDM) && printSetInfo.BMDM.Length <= deptInfo.deptCode.Length)
                                {
                                    // Prefix match: BMDM "01" matches deptCode "0103". When BMDM
                                    // is longer than deptCode, the length test above fails and the
                                    // deptId test below is used instead.
                                    if (printSetInfo.BMDM == deptInfo.deptCode.Substring(0, printSetInfo.BMDM.Length))
                                    {
                                        // Changes the sub-ticket inside rOrder, so the printed
                                        // ticket shows the printer row's department name.
                                        deptInfo.deptName = printSetInfo.BMMC;
                                        isSentAll = true;
                                        break;
                                    }
                                    continue;
                                }
                                // Without a usable BMDM, a row matches only when both the
                                // department id and the store agree.
                                if (deptInfo.deptId == printSetInfo.deptId && printSetInfo.FDBH == rOrder.storeCode)
                                {
                                    deptInfo.deptName = printSetInfo.BMMC;
                                    isSentAll = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if (isSentAll)
                            {
                                PrintBaseResponse printInfo = new PrintBaseResponse();
                                // The PrintBaseResponse created above is replaced by the out value
                                // from SendMsg.
                                JiaBoYun.SendMsg(deviceCode, printSetInfo, rOrder, rOrderDelivery, selfShopInfo, out printInfo, false);
                                // The response code and message are stored whether the send
                                // succeeded or not.
                                P_UpdatePrint_CRM_Info updatPrintInfo1 = new P_UpdatePrint_CRM_Info()
                                {
                                    orderNo = rOrder.orderNo,
                                    jlbh = rOrder.jlbh,
                                    sktno = rOrder.sktno,
                                    storeId = rOrder.storeCode,
                                    printMsg = printInfo.msg,
                                    printStatus = printInfo.code
                                };
                                // The return value is ignored, so a failed insert shows up only in
                                // the log that UpdatedOrderPrint_CRM_Status writes.
                                UpdatedOrderPrint_CRM_Status(updatPrintInfo1, out msgInfo);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Info("OrderPrint_判断打印机异常：" + orderNo + ":" + ex.Message);
                    }
                }
                // Reached when no DYLX 1 row matched, or when the last row that matched threw
                // before it could break.
                if (!isSentAll)
                {
                    LogHelper.Info("orderNo:" + orderNo + "未找到此小票对应的配置！");
                }

            }
            catch (Exception ex)
            {
                LogHelper.Info("OrderPrint_异常：" + orderNo + ":" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Reads the store's printer rows, inner-joined to BM on DEPTID, so a printer whose DEPTID
        /// has no BM row is left out. Results are cached under "GetPrinterCfgInfo" keyed by fdbh,
        /// with the value 4 * 60 (240) given in the cache's time unit. Only non-null lists are
        /// cached, so a store with no rows queries the database on every call.
        /// </summary>
        public static List<PrintInfo> GetPrinterCfgInfo(string fdbh)
        {
            List<PrintInfo> authList = null;
            authList = CacheProc.GetCache<List<PrintInfo>>("GetPrinterCfgInfo", fdbh);
            if (authList != null)
                return authList;
            StringBuilder sb = new StringBuilder();
            object parm = new object();
            try
            {
                sb.Length = 0;
                sb.Append(" select A.FDBH,A.BMDM,IP,A.PORT,A.PRINTNUM,A.DYL,A.DEPTID,");
                sb.Append(" A.DYLX,A.KEY,A.SECRET,A.HEAD,A.TAIL,A.DEVICENO,B.DEPT_NAME");
                sb.Append(" FROM PRINTERCONFIG A,BM B");
                sb.Append(" where A.FDBH=:FDBH");
                sb.Append(" AND A.DEPTID=B.DEPTID");
                parm = new { FDBH = fdbh };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), parm);
                if (dt != null && dt.Rows.Count > 0)
                {
                    authList = new List<PrintInfo>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        PrintInfo tempInfo = new PrintInfo();
                        // FDBH passes through an integer, which drops leading zeros before the
                        // string comparisons made by the callers.
                        tempInfo.FDBH = DbUtils.GetInt(dt.Rows[i]["FDBH"]).ToString();
                        tempInfo.BMDM = DbUtils.GetString(dt.Rows[i]["BMDM"]);
                        tempInfo.IP = DbUtils.GetString(dt.Rows[i]["IP"]);
                        // The PORT column is stored in the PROT property.
                        tempInfo.PROT = DbUtils.GetInt(dt.Rows[i]["PORT"]);
                        tempInfo.PRINTNUM = DbUtils.GetInt(dt.Rows[i]["PRINTNUM"]);
                        tempInfo.DYL = DbUtils.GetString(dt.Rows[i]["DYL"]);
                        tempInfo.deptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);
                        tempInfo.DYLX = DbUtils.GetInt(dt.Rows[i]["DYLX"]);
                        tempInfo.KEY = DbUtils.GetString(dt.Rows[i]["KEY"]);
                        tempInfo.SECRET = DbUtils.GetString(dt.Rows[i]["SECRET"]);
                        tempInfo.HEAD = DbUtils.GetString(dt.Rows[i]["HEAD"]);
                        tempInfo.TAIL = DbUtils.GetString(dt.Rows[i]["TAIL"]);
                        tempInfo.deviceNo = DbUtils.GetString(dt.Rows[i]["DEVICENO"]);
                        tempInfo.BMMC = DbUtils.GetString(dt.Rows[i]["DEPT_NAME"]);
                        authList.Add(tempInfo);
                    }
                }
                // Only a list built from at least one row reaches the cache.
                if (authList != null)
                    CacheProc.AddCache("GetPrinterCfgInfo", 4 * 60, authList, fdbh);
            }
            catch (Exception ex)
            {
                // If mapping fails partway through, the rows added so far are returned but are not
                // cached. If the query itself fails, null is returned.
                LogHelper.Error("GetPrinterCfgInfo查找异常！", ex);
                return authList;
            }
            return authList;
        }


        #region 更新订单打印状态,同时更新订单取消状态
        /// <summary>
        ///  更新订单打印状态
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msgInfo"></param>
        /// <param name="type">默认为0,1为美团外卖订单取消推送预处理入参</param>
        /// <returns></returns>          
        public static bool UpdatedOrderPrint_CRM_Status(P_UpdatePrint_CRM_Info paramInfo, out MsgInfo msgInfo, int type = 0)
        {
            msgInfo = null;
            int result1 = -1;
            StringBuilder sb = new StringBuilder();
            object parm = new object();
            try
            {
                sb.Append("insert into SMG_PRINT(FDBH,SKTNO,JLBH,ORDERNO,PRINTTIME,PRINTSTATUS,PRINTMSG)");
                sb.Append(" values (:FDBH,:SKTNO,:JLBH,:ORDERNO,:PRINTTIME,:PRINTSTATUS,:PRINTMSG)");
                // PRINTTIME is the server's local time at insert.
                parm = new { FDBH = paramInfo.storeId, SKTNO = paramInfo.sktno, JLBH = paramInfo.jlbh, ORDERNO = paramInfo.orderNo,
                    PRINTTIME = DateTime.Now, PRINTSTATUS = paramInfo.printStatus, PRINTMSG = paramInfo.printMsg };
                result1 = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), parm);
                if (result1 != 1)
                {
                    LogHelper.Info("SMG_PRINT_保存失败" + paramInfo.orderNo);
                    msgInfo = ErrorMsg.E2001("", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("SMG_PRINT", "", ex);
                LogHelper.Info("SMG_PRINT_保存异常：" + paramInfo.orderNo + ":" + ex.Message);
                return false;
            }
            return true;
        }

        #endregion

        #region 报表打印
        /// <summary>
        /// 报表打印
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="sktno"></param>
        /// <param name="reportInfo"></param>
        /// <param name="rePrint"></param>
        public static void ReportPrint(string storeCode, string sktno, R_Report reportInfo, bool rePrint = false)
        {
            // Looks only at reportGroupList[0]. An empty list throws inside the inner try, and
            // that error is logged. Unlike OrderPrint, one try covers the whole printer loop, so
            // an exception on one row ends the search. No print record is written here.
            try
            {
                //1、取打印机配置信息
                List<PrintInfo> authList = GetPrinterCfgInfo(storeCode);
                if (authList == null || authList.Count == 0)
                {
                    return;
                }
                //2、打印范围内的单据（部分里没有）
                bool isGo = true;
                foreach (var printSetInfo in authList)
                {
                    if (printSetInfo.DYLX == 0 && printSetInfo.FDBH == storeCode)
                    {
                        isGo = false;
                        break;
                    }
                }

                if (!isGo)
                {
                    return;
                }

                try
                {
                    bool isSentAll = false;
                    foreach (var printSetInfo in authList)
                    {
                        if (printSetInfo.DYLX == 1)
                        {
                            // Example: BMDM "0102" with deptCode "01" fails the length test and
                            // falls back to comparing deptId. Unlike OrderPrint, this fallback
                            // does not check the store.
                            if (!string.IsNullOrEmpty(printSetInfo.BMDM) && printSetInfo.BMDM.Length <= reportInfo.reportGroupList[0].deptCode.Length)
                            {
                                if (printSetInfo.BMDM == reportInfo.reportGroupList[0].deptCode.Substring(0, printSetInfo.BMDM.Length))
                                {
                                    isSentAll = true;
                                }
                                else
                                    continue;
                            }
                            else
                            {
                                if (reportInfo.reportGroupList[0].deptId == printSetInfo.deptId)
                                {
                                    isSentAll = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // isSentAll is never reset here, but the loop breaks on the first
                            // match, so a send happens at most once.
                            if (isSentAll)
                            {

                                PrintBaseResponse printInfo = new PrintBaseResponse();
                                JiaBoYun.SendMsg_Report(sktno, false, printSetInfo, reportInfo, out printInfo, false);
                                LogHelper.Info("打印完成！" + printInfo.msg);
                                break;
                            }
                        }
                    }
                    if (!isSentAll)
                    {
                        LogHelper.Info("未找到此报表对应的打印机配置！ reportInfo.reportGroupList[0].deptId=" + reportInfo.reportGroupList[0].deptId
                            + "reportInfo.reportGroupList[0].deptCode=" + reportInfo.reportGroupList[0].deptCode);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("ReportPrint_判断打印机异常：" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("ReportPrint_异常：" + ex.Message);
            }
        }
        #endregion
        #region CRM打印商米相关代码(测试样本模板9.25)

        #region SM不印章
        /// <summary>
        /// 打印 商米  不印章
        /// </summary>
        /// <param name="tplName"></param>
        /// <param name="orderno"></param>
        /// <param name="printList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool printOrder(string tplName, string orderno, out string printList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            printList = "";
            if (string.IsNullOrEmpty(tplName))
            {
                msgInfo = ErrorMsg.E1001("模板名参数缺失");
                return false;
            }
            string sID = "WELBEBEX10";
            //数据库连接
            string sConn = BaseClass.GetConnectionString();
            Stimulsoft.Base.StiLicense.Key = "<STIMULSOFT_LICENSE_KEY>";//授权注册码
            string report_file_path = @"D:\工作项目\Service ing\BrivoRio\发布\Print\DYMB\" + tplName + ".mrt";
            StiReport stiReport = new StiReport();
            stiReport.Load(report_file_path);
            stiReport.ReportName = tplName;
            //设置数据源连接
            StiOracleDatabase stidb = new StiOracleDatabase(sID, sConn);
            stiReport.Dictionary.Databases.Clear();
            stiReport.Dictionary.Databases.Add(stidb);
            //赋变量
            string orderNo = "";
            if (stiReport.Dictionary.Variables.Count > 0)
            {
                // orderNo stays empty until the ORDERNO variable is reached. That variable and
                // every one after it receive the order number, and earlier ones are left
                // unchanged. For example, with variables [A, ORDERNO, B], A is unchanged while
                // ORDERNO and B get orderno. If orderno is empty, no variable is set.
                foreach (StiVariable item in stiReport.Dictionary.Variables)
                {
                    if (item.Name == "ORDERNO")
                    {
                        orderNo = orderno;
                    }
                    if (string.IsNullOrEmpty(orderNo))
                    {
                        continue;
                    }
                    item.Value = orderNo;
                }
            }
            // The exported bytes are discarded here. The only lasting output is the file that
            // DirectPrint_bmp writes.
            DirectPrint_bmp(stiReport);
            return true;
        }
        #endregion

        #region 商米 印章
        /// <summary>
        /// 打印 商米 印章
        /// </summary>
        /// <param name="tplName"></param>
        /// <param name="orderno"></param>
        /// <param name="printList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool printOrderNEW(string tplName, string orderno, out string printList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            printList = "";
            if (string.IsNullOrEmpty(tplName))
            {
                msgInfo = ErrorMsg.E1001("模板名参数缺失");
                return false;
            }
            Stimulsoft.Base.StiLicense.Key = "<STIMULSOFT_LICENSE_KEY>";//授权注册码
            string report_file_path = @"D:\工作项目\Service ing\Print\打印demo\" + tplName + ".mrt";
            StiReport stiReport = new StiReport();
            stiReport.Load(report_file_path);
            stiReport.ReportName = tplName;

            DirectPrint_bmp(stiReport);
            return true;
        }
        #endregion
        #region 商米 
        /// <summary>
        /// Reads the template's data from a JSON file named after the order number, placed in the
        /// template folder. It fills the variables the same way as printOrder and returns the
        /// rendered bytes in printList.
        /// </summary>
        public static bool printOrderOLD(string tplName, string orderno, out string printList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            printList = "";
            if (string.IsNullOrEmpty(tplName))
            {
                msgInfo = ErrorMsg.E1001("模板名参数缺失");
                return false;
            }
            string jsonFileName = orderno + ".json";
            string jsonFilePath = @"D:\工作项目\Service ing\BrivoRio\发布\Print\DYMB";
            Stimulsoft.Base.StiLicense.Key = "<STIMULSOFT_LICENSE_KEY>";//授权注册码
            string report_file_path = @"D:\工作项目\Service ing\BrivoRio\发布\Print\DYMB\" + tplName + ".mrt";
            StiReport stiReport = new StiReport();
            stiReport.Load(report_file_path);
            stiReport.ReportName = tplName;

            //设置数据源连接
            StiJsonDatabase stidb = new StiJsonDatabase(jsonFileName, jsonFilePath);
            stiReport.Dictionary.Databases.Clear();
            stiReport.Dictionary.Databases.Add(stidb);

            //赋变量
            string orderNo = "";
            if (stiReport.Dictionary.Variables.Count > 0)
            {
                foreach (StiVariable item in stiReport.Dictionary.Variables)
                {
                    if (item.Name == "ORDERNO")
                    {
                        orderNo = orderno;
                    }
                    if (string.IsNullOrEmpty(orderNo))
                    {
                        continue;
                    }
                    item.Value = orderNo;
                }
            }

            byte[] htmlBytes = DirectPrint_bmp(stiReport);
            if (htmlBytes != null)
            {
                // The exported bytes are decoded with the system's default code page, so printList
                // is the PowerPoint binary read as text.
                printList = System.Text.Encoding.Default.GetString(htmlBytes);
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Renders the report and exports it as a PowerPoint 2007 document into memory. It also
        /// writes a copy to a timestamped file in a fixed folder and returns the bytes. The "hh"
        /// format uses a 12-hour clock, so names repeat twice a day, and FileMode.Create overwrites
        /// the earlier file.
        /// </summary>
        private static byte[] DirectPrint_bmp(StiReport report)
        {
            StiPpt2007ExportSettings ppt2007Export = new StiPpt2007ExportSettings();
            MemoryStream stream = new MemoryStream();
            report.Render();//加载数据源
            report.ExportDocument(StiExportFormat.Ppt2007, stream, ppt2007Export);//将报表以指定格式导出到stream流中
            string test_FileName = System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".ppt";
            string path = @"D:\工作项目\Service ing\BrivoRio\BrivoRio\ZalveRex\20201022\" + test_FileName;

            FileStream FilStr = new FileStream(path, FileMode.Create, FileAccess.Write);
            BinaryWriter BinWri = new BinaryWriter(FilStr);
            BinWri.Write(stream.ToArray());
            BinWri.Close();
            // ToArray returns the whole buffer no matter where the stream position is.
            return stream.ToArray();
        }


        /// <summary>
        /// json转dataset
        /// </summary>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static DataSet JsonToDataSet(string Json)
        {
            // Expects a top-level object whose properties are each an array of objects. Each
            // property becomes a table named after its key, and each object becomes a row. Columns
            // are added as they are first seen, so rows that lack a key hold DBNull in that
            // column. Any other shape fails a cast, and the method returns null.
            try
            {
                DataSet ds = new DataSet();

                JavaScriptSerializer jss = new JavaScriptSerializer();

                object objJson = jss.DeserializeObject(Json);

                Dictionary<string, object> dit = (Dictionary<string, object>)objJson;

                foreach (var item in dit)
                {

                    DataTable dt = new DataTable(item.Key);

                    object[] jsonData = (object[])item.Value;
                    foreach (var data in jsonData)
                    {

                        Dictionary<string, object> Rows = (Dictionary<string, object>)data;

                        DataRow dr = dt.NewRow();

                        foreach (var col in Rows)
                        {

                            // New columns are created with the default string type, whatever the
                            // JSON value's type.
                            if (!dt.Columns.Contains(col.Key))
                            {
                                dt.Columns.Add(col.Key.ToString());

                                dr[col.Key] = col.Value;
                            }
                            else
                            {
                                dr[col.Key] = col.Value;
                            }
                        }

                        dt.Rows.Add(dr);

                    }
                    ds.Tables.Add(dt);
                }
                return ds;
            }
            catch
            {
                return null;
            }

        }


        /// <summary>
        /// json转datatable
        /// </summary>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public static DataTable JsonToDataTable(string strJson)
        {
            //取出表名
            Regex rg = new Regex(@"([^:])+(?=:\{)", RegexOptions.IgnoreCase);
            string strName = rg.Match(strJson).Value;
            DataTable tb = null;

            //循环每一行数据
            rg = new Regex(@"(?<={)[^}]+(?=})");
            MatchCollection mc = rg.Matches(strJson);

            for (int i = 0; i < mc.Count; i++)
            {
                string strRow = mc[i].Value;
                string[] strRows = strRow.Split(',');

                //创建表
                if (tb == null)
                {
                    tb = new DataTable();
                    tb.TableName = strName;
                    foreach (string str in strRows)
                    {
                        DataColumn dc = new DataColumn();
                        string[] strCell = str.Split(':');
                        // Quotes are kept. For the row "a":"x", the column is named "a" with its
                        // quotes, and the value is "x" with its quotes.
                        dc.ColumnName = strCell[0];
                        tb.Columns.Add(dc);
                    }
                    tb.AcceptChanges();
                }

                //增加内容
                DataRow dr = tb.NewRow();
                for (int r = 0; r < strRows.Length; r++)
                {
                    // Only the first colon separates key from value, so a:1:2 stores 1:2.
                    dr[r] = strRows[r].Substring(strRows[r].IndexOf(':') + 1);
                }
                tb.Rows.Add(dr);
                tb.AcceptChanges();
            }

            return tb;
        }

        #region 上送商米门店订单状态
        /// <summary>
        /// Newtonsoft converts the JSON to XML, and DataSet.ReadXml then infers tables and columns
        /// from it. JSON that cannot become a single-rooted XML document throws, and the method
        /// returns null.
        /// </summary>
        public static DataSet setWorkOrdersUpdated(string jsonData)
        {
            try
            {
                XmlDocument xd = new XmlDocument();
                xd = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(jsonData);
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlNodeReader(xd));
                return ds;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion
        #endregion
    }


}
