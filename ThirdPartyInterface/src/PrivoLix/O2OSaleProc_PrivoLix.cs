/*
 * Loads PrivoLix settings from the database for a till or terminal and prepares the shared
 * P_PosO2OPay request before it is sent on. InitData_PrivoLix reads POSO2OCFG by till number and
 * rewrites the request's shop and merchant fields. InitData_PrivoLixByCFG and
 * GetPrivoLixTerminalInfo each read one POSPRIVOLIXCFG row into a new BasePrivoLixCFG, and
 * InitData_PrivoLixPARAM2 fills Param2 from a store lookup. Both InitData methods reset the static
 * isTestMode flag from the TEST_PRIVOLIX app setting, so whichever ran last decides it for every
 * caller, and in test mode they put fixed test values in place of the loaded ones. Errors come
 * back as a false return with msg set, not as exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Configuration;
using CommonService.Utils.Db;
using DataProvider;
using CommonService;
using CommonService.PubData;
using System.Web;
using CommonService.Utils;
namespace ThirdPartyInterface.PrivoLix
{
    /// <summary>
    /// Static helpers that load PrivoLix settings for a till and normalise the shared P_PosO2OPay
    /// request before it is sent on.
    /// </summary>
    public class O2OSaleProc_PrivoLix
    {
        private const string THIRDPARTY = "PrivoLix";
        private const string appSale = "PrivoLix Sale";
        private const string appQuery = "PrivoLix Query";
        private const string appRefund = "PrivoLix Refund";
        private const string appCancel = "PrivoLix Cancel";
        private const string appInit = "PrivoLix Init";
        private const string appInitFace = "PrivoLix InitFace";
        
        /// <summary>
        /// Reads the POSO2OCFG row whose SKTNO equals request.PosId, then sets request.ShopId to
        /// its ERPCODE and request.Mch_Id to its PRIVOLIX_MCHID. It returns false with msg when the
        /// query throws or a non-empty merchant number is not 10 characters long. When no row
        /// matches, the request keeps its own ShopId and Mch_Id and processing goes on.
        /// </summary>
        public static Boolean InitData_PrivoLix(ref P_PosO2OPay request, out string msg)
        {
            // Captured before request.ShopId is overwritten, so the first log entry below names
            // the caller's shop rather than ERPCODE.
            string shopId = request.ShopId;
            // appType holds the till number taken from PosId, which is the SKTNO key of the
            // lookup, not request.AppType.
            string appType = request.PosId;
            msg = "";
            string objInfo = "[石基_PRIVOLIX_InitData]";
            msg = "";
            string mchId = "";
            string ERPCODE = "";

            StringBuilder sb = new StringBuilder();
            Object obj = new Object();
            try
            {   /************************初始化数据库******************************/
                sb.Append("select PRIVOLIX_MCHID,ERPCODE,ZFBSELLER from POSO2OCFG where SKTNO =:SKTNO");
                obj = new {SKTNO = appType };
                // If several rows share the till number, only the first returned row is used.
                DataTable dt = DbHelper.SelectAll(sb.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    mchId = DbUtils.GetString(dt.Rows[0]["PRIVOLIX_MCHID"]);
                    ERPCODE = DbUtils.GetString(dt.Rows[0]["ERPCODE"]);
                    // ZFBSELLER fills Param2 only when the caller left it empty, so a Param2 the
                    // caller supplied takes priority.
                    if (string.IsNullOrEmpty(request.Param2))
                    {
                        request.Param2=DbUtils.GetString(dt.Rows[0]["ZFBSELLER"]);
                    }
                    //校验商户号
                    if (!String.IsNullOrEmpty(mchId))//如果商户号为空，则不验证
                    {
                        // The check is on length alone. For example '123456789A' passes and the
                        // 9-character '123456789' fails.
                        if (mchId.Length != 10)//必须是10位数字
                        {
                            msg = "PRIVOLIX平台商户号配置错误！";
                            return false;
                        }
                    }
                    // When a row is found, ShopId is replaced by ERPCODE even if that column is
                    // blank.
                    request.ShopId = ERPCODE;
                    request.Mch_Id = mchId;

                    
                }
            }
            catch (Exception e)
            {
                // This exit comes before the log entry and before test mode is evaluated, so a
                // database error fails the call even in test mode.
                msg = "从数据库获取O2OCFG失败" + e.Message;
                return false;
            }
            /****************************日志*************************************/
            LogHelper.Info(objInfo + shopId + "  " + appType, "<2.1>开始处理: 操作类型:" + (request.AppType ?? "").ToUpper(), "O2O", "");
            /******************************初始化测试标识**************************************/
            try
            {
                // If the TEST_PRIVOLIX key is missing, the indexer returns null and Equals throws.
                // The catch below then treats that as test mode off. isTestMode is a static field,
                // so this call also changes the value every other caller sees.
                isTestMode = ConfigurationManager.AppSettings["TEST_PRIVOLIX"].Equals("Y");
                LogHelper.Info(objInfo + shopId + "  " + appType, "00 是否测试：" + isTestMode.ToString(), "O2O", "");
            }
            catch (Exception e)
            {
                isTestMode = false;
            }
            // Test mode is applied after the database values, so the test shop id overrides
            // ERPCODE, while Mch_Id keeps its loaded value.
            if (isTestMode)
            {
                request.ShopId = "cy789cy";//测试门店号
                // The local copy is updated too, so the log label below shows the test shop.
                shopId = request.ShopId;
                LogHelper.Info(objInfo + shopId + "  " + appType, "测试门店号：" + request.ShopId, "O2O", "");
            }
            /********************************初始化请求值*************************************/
            if (string.IsNullOrEmpty(request.ShopId)) request.ShopId = "";
            if (string.IsNullOrEmpty(request.Mch_Id)) request.Mch_Id = "";
            if (string.IsNullOrEmpty(request.AppCode)) request.AppCode = "";
            if (string.IsNullOrEmpty(request.AppType)) request.AppType = "";
            if (string.IsNullOrEmpty(request.Attach)) request.Attach = "";
            if (string.IsNullOrEmpty(request.BuyerCode)) request.BuyerCode = "";
            if (string.IsNullOrEmpty(request.Channel)) request.Channel = "";
            if (string.IsNullOrEmpty(request.ClientIp)) request.ClientIp = "";
            if (string.IsNullOrEmpty(request.OldPosId)) request.OldPosId = "";
            if (string.IsNullOrEmpty(request.OrderTime_Old)) request.OrderTime_Old = "";
            if (string.IsNullOrEmpty(request.OutTradeNo)) request.OutTradeNo = "";
            if (string.IsNullOrEmpty(request.OutTradeNo_Old)) request.OutTradeNo_Old = "";
            if (string.IsNullOrEmpty(request.PersonId)) request.PersonId = "";
            if (string.IsNullOrEmpty(request.PosId)) request.PosId = "";
            if (string.IsNullOrEmpty(request.Desc)) request.Desc = "";
            if (string.IsNullOrEmpty(request.ReceiptNo)) request.ReceiptNo = "";
            if (string.IsNullOrEmpty(request.Terminal_Params)) request.Terminal_Params = "";
            if (string.IsNullOrEmpty(request.TotalFee)) request.TotalFee="";
            if (string.IsNullOrEmpty(request.TotalFee_Old)) request.TotalFee_Old = "";
            if (string.IsNullOrEmpty(request.TransactionId)) request.TransactionId = "";
            if (string.IsNullOrEmpty(request.TransactionId_Old)) request.TransactionId_Old = "";
            return true;
        }
        /// <summary>
        /// Returns the logPath app setting when it is set. Otherwise it builds
        /// &lt;base&gt;CyPosLog\yyyyMMdd\privolixlog\ from PoslogPath and the application folder.
        /// </summary>
        public static String GetPrivolixLogpath()
        {
            // A non-empty logPath setting is returned unchanged, with no date or privolixlog
            // folder added.
            string logpath = ConfigurationManager.AppSettings["logPath"];
            string fdPosLogPath = "";
            if (String.IsNullOrEmpty(logpath))
            {
                string posLog = "";
                // The yyyyMMdd format gives a separate log folder for each calendar day.
                string smDate = DateTime.Now.ToString("yyyyMMdd");
                string posSelfDefinLog = "privolixlog";
                fdPosLogPath = ConfigurationManager.AppSettings["PoslogPath"];
                posLog = HttpRuntime.AppDomainAppPath;
                // First case: with no PoslogPath set, the path is rooted at the application folder
                // followed by an added backslash.
                if (String.IsNullOrEmpty(fdPosLogPath))
                {
                    fdPosLogPath = "";
                    posLog = posLog + @"\";
                }
                else if (!String.IsNullOrEmpty(fdPosLogPath) && fdPosLogPath.Contains(@".."))
                {
                    // Second case: a PoslogPath containing '..' loses its first three characters,
                    // so '..\Logs\' becomes 'Logs\'.
                    fdPosLogPath = fdPosLogPath.Substring(3, fdPosLogPath.Length - 3);
                    if (posLog.Contains("BFPOSQZJ"))
                    {
                        // The last nine characters removed are exactly 'BFPOSQZJ\' when the folder
                        // ends with it. For example 'D:\site\BFPOSQZJ\' becomes 'D:\site\'.
                        posLog = posLog.Substring(0, posLog.Length - 9);
                    }
                }
                else
                {
                    // Third case: any other PoslogPath is treated as a full root, so the
                    // application folder is dropped.
                    posLog = "";
                }
                // CyPosLog is appended directly, so PoslogPath needs a trailing backslash. For
                // example, app folder 'D:\site\BFPOSQZJ\' with PoslogPath '..\Logs\' gives
                // 'D:\site\Logs\CyPosLog\<day>\privolixlog\'.
                fdPosLogPath = String.Format(posLog + fdPosLogPath + @"CyPosLog\{0}\{1}\", smDate, posSelfDefinLog);         
            }
            else
            {
                fdPosLogPath = logpath;
            }

            return fdPosLogPath;
        }
        /******************根据ID再读取配置文件参数********************/
        public static Boolean InitData_PrivoLixByCFG(ref P_PosO2OPay request, int id,string storeId, out string msg,ref BasePrivoLixCFG basePrivoLix)
        {
            // Reads one POSPRIVOLIXCFG row into a new BasePrivoLixCFG, then applies test mode and
            // fills empty request fields the same way InitData_PrivoLix does. Unlike that method,
            // it never rewrites request.ShopId or request.Mch_Id.
            string shopId = request.ShopId;
            string appType = request.PosId;
            msg = "";
            string objInfo = "[石基_PRIVOLIX_InitDataBYPOSPRIVOLIXCFG]";

            StringBuilder sb = new StringBuilder();
            Object obj = new Object();
            try
            {   /************************初始化数据库******************************/
                sb.Append(" select logPath,IP,PORT,ERPCODE,IS_CLOUD,MCHID,MCHKEY,PICWIDTHHEIGHT,IS_UPLOAD_SP,IS_SPQUANTITY,IS_WXZFB,IS_TRANSFORMATION ");
                sb.Append(" ,IS_QUERY_POS,SELFPOSTYPE,IS_WX_REFUND_SHARECOUPON,IS_ZFB_REFUND_PAYLIST,ALIPAYSTOREID,PARM1,PARM2,PARM3,PARM4,PARM5 ");
                sb.Append(" from POSPRIVOLIXCFG  ");
                // With id zero or negative the query has no filter, so whichever row the database
                // returns first is used.
                if (id > 0)
                {
                    sb.Append(" where  ID =:ID ");
                   
                }

                obj = new { POSID = appType ,ID=id};
                DataTable dt = DbHelper.SelectAll(sb.ToString(), obj);
                // When no row is returned, basePrivoLix keeps the object the caller passed in, and
                // the method still returns true unless test mode replaces it.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A new instance replaces the caller's reference, so nothing from a previously
                    // passed settings object survives a successful read.
                    basePrivoLix = new BasePrivoLixCFG();
                    basePrivoLix.logPath = DbUtils.GetString(dt.Rows[0]["logPath"]);
                    basePrivoLix.ip = DbUtils.GetString(dt.Rows[0]["IP"]);
                    basePrivoLix.port = DbUtils.GetString(dt.Rows[0]["PORT"]);
                    basePrivoLix.erpCode = DbUtils.GetString(dt.Rows[0]["ERPCODE"]);
                    basePrivoLix.isCloud = DbUtils.GetInt(dt.Rows[0]["IS_CLOUD"]);
                    basePrivoLix.mchid = DbUtils.GetString(dt.Rows[0]["MCHID"]);
                    basePrivoLix.mchKey = DbUtils.GetString(dt.Rows[0]["MCHKEY"]);
                    basePrivoLix.picWidthHeight = DbUtils.GetInt(dt.Rows[0]["PICWIDTHHEIGHT"]);
                    basePrivoLix.isUploadProductToPlatform = DbUtils.GetInt(dt.Rows[0]["IS_UPLOAD_SP"]);
                    basePrivoLix.isSPquantity = DbUtils.GetInt(dt.Rows[0]["IS_SPQUANTITY"]);
                    basePrivoLix.isWxZfb = DbUtils.GetInt(dt.Rows[0]["IS_WXZFB"]);
                    basePrivoLix.isQueryPos = DbUtils.GetInt(dt.Rows[0]["IS_QUERY_POS"]);
                    basePrivoLix.selfposType = DbUtils.GetInt(dt.Rows[0]["SELFPOSTYPE"]);
                    basePrivoLix.isWechatRefundShareCoupon = DbUtils.GetInt(dt.Rows[0]["IS_WX_REFUND_SHARECOUPON"]);
                    basePrivoLix.isZFBRefundPayList = DbUtils.GetInt(dt.Rows[0]["IS_ZFB_REFUND_PAYLIST"]);
                    basePrivoLix.alipayStoreId = DbUtils.GetString(dt.Rows[0]["ALIPAYSTOREID"]);

                    basePrivoLix.IsNeedTransformation = DbUtils.GetInt(dt.Rows[0]["IS_TRANSFORMATION"]);
                    basePrivoLix.parm1 = DbUtils.GetString(dt.Rows[0]["PARM1"]);
                    basePrivoLix.parm2 = DbUtils.GetString(dt.Rows[0]["PARM2"]);
                    basePrivoLix.parm3 = DbUtils.GetString(dt.Rows[0]["PARM3"]);
                    basePrivoLix.parm4 = DbUtils.GetString(dt.Rows[0]["PARM4"]);
                    basePrivoLix.parm5 = DbUtils.GetString(dt.Rows[0]["PARM5"]);
                    //校验商户号
                    if (!String.IsNullOrEmpty(basePrivoLix.mchid))//如果商户号为空，则不验证
                    {
                        // The same length rule as InitData_PrivoLix applies: an empty mchid is
                        // accepted.
                        if (basePrivoLix.mchid.Length != 10)//必须是10位数字
                        {
                            msg = "PRIVOLIX平台商户号配置错误！";
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A query error returns before test mode is evaluated, so the override below
                // cannot rescue a failed read.
                msg = "从数据库获取POSPRIVOLIXCFG失败" + e.Message;
                return false;
            }
            /******************************初始化测试标识**************************************/
            try
            {
                // Applies the same missing-key handling as InitData_PrivoLix and overwrites the
                // shared static flag again.
                isTestMode = ConfigurationManager.AppSettings["TEST_PRIVOLIX"].Equals("Y");
            }
            catch (Exception e)
            {
                isTestMode = false;
            }
            if (isTestMode) {
                // Test mode discards any loaded row. Fields not set here, such as logPath,
                // isQueryPos, selfposType, alipayStoreId and parm1 to parm5, keep the defaults of
                // a new BasePrivoLixCFG.
                basePrivoLix = new BasePrivoLixCFG();
                basePrivoLix.ip = "203.0.113.10";
                basePrivoLix.port = "8885";
                // This erpCode equals the test shop id that InitData_PrivoLix puts into
                // request.ShopId.
                basePrivoLix.erpCode = "cy789cy";
                basePrivoLix.isCloud = 0;
                basePrivoLix.mchid = "YOUR_MCHID";
                basePrivoLix.mchKey = "YOUR_MCH_KEY";
                basePrivoLix.picWidthHeight = 200;
                basePrivoLix.isUploadProductToPlatform = 0;
                basePrivoLix.isSPquantity = 1;
                basePrivoLix.isWxZfb = 0;
                basePrivoLix.IsNeedTransformation = 1;
            }
             // Same null-to-empty pass as InitData_PrivoLix, so both entry points leave the
             // request in the same state.
             if (string.IsNullOrEmpty(request.ShopId)) request.ShopId = "";
            if (string.IsNullOrEmpty(request.Mch_Id)) request.Mch_Id = "";
            if (string.IsNullOrEmpty(request.AppCode)) request.AppCode = "";
            if (string.IsNullOrEmpty(request.AppType)) request.AppType = "";
            if (string.IsNullOrEmpty(request.Attach)) request.Attach = "";
            if (string.IsNullOrEmpty(request.BuyerCode)) request.BuyerCode = "";
            if (string.IsNullOrEmpty(request.Channel)) request.Channel = "";
            if (string.IsNullOrEmpty(request.ClientIp)) request.ClientIp = "";
            if (string.IsNullOrEmpty(request.OldPosId)) request.OldPosId = "";
            if (string.IsNullOrEmpty(request.OrderTime_Old)) request.OrderTime_Old = "";
            if (string.IsNullOrEmpty(request.OutTradeNo)) request.OutTradeNo = "";
            if (string.IsNullOrEmpty(request.OutTradeNo_Old)) request.OutTradeNo_Old = "";
            if (string.IsNullOrEmpty(request.PersonId)) request.PersonId = "";
            if (string.IsNullOrEmpty(request.PosId)) request.PosId = "";
            if (string.IsNullOrEmpty(request.Desc)) request.Desc = "";
            if (string.IsNullOrEmpty(request.ReceiptNo)) request.ReceiptNo = "";
            if (string.IsNullOrEmpty(request.Terminal_Params)) request.Terminal_Params = "";
            if (string.IsNullOrEmpty(request.TotalFee)) request.TotalFee="";
            if (string.IsNullOrEmpty(request.TotalFee_Old)) request.TotalFee_Old = "";
            if (string.IsNullOrEmpty(request.TransactionId)) request.TransactionId = "";
            if (string.IsNullOrEmpty(request.TransactionId_Old)) request.TransactionId_Old = "";
            return true;
        }
        /// <summary>
        /// Uses the same query and mapping as InitData_PrivoLixByCFG, but with no test-mode override
        /// and no filling of empty request fields.
        /// </summary>
        public static Boolean GetPrivoLixTerminalInfo(ref P_PosO2OPay request, int id, string storeId, out string msg, ref BasePrivoLixCFG basePrivoLix)
        {
            // isTestMode is neither read nor set here, so the result always reflects the database
            // even when TEST_PRIVOLIX is Y. It also returns true when no row matches, leaving
            // basePrivoLix as passed, so a true result alone does not show that settings were
            // loaded.
            string shopId = request.ShopId;
            string appType = request.PosId;
            msg = "";
            string objInfo = "[石基_PRIVOLIX_GetPrivoLixTerminalInfo]";

            StringBuilder sb = new StringBuilder();
            Object obj = new Object();
            try
            {   /************************初始化数据库******************************/
                sb.Append(" select logPath,IP,PORT,ERPCODE,IS_CLOUD,MCHID,MCHKEY,PICWIDTHHEIGHT,IS_UPLOAD_SP,IS_SPQUANTITY,IS_WXZFB,IS_TRANSFORMATION ");
                sb.Append(" ,IS_QUERY_POS,SELFPOSTYPE,IS_WX_REFUND_SHARECOUPON,IS_ZFB_REFUND_PAYLIST,ALIPAYSTOREID,PARM1,PARM2,PARM3,PARM4,PARM5 ");
                sb.Append(" from POSPRIVOLIXCFG  ");
                // Same id rule as InitData_PrivoLixByCFG: zero or negative reads the first row of
                // an unfiltered query.
                if (id > 0)
                {
                    sb.Append(" where  ID =:ID ");

                }

                obj = new { POSID = appType, ID = id };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    basePrivoLix = new BasePrivoLixCFG();
                    basePrivoLix.logPath = DbUtils.GetString(dt.Rows[0]["logPath"]);
                    basePrivoLix.ip = DbUtils.GetString(dt.Rows[0]["IP"]);
                    basePrivoLix.port = DbUtils.GetString(dt.Rows[0]["PORT"]);
                    basePrivoLix.erpCode = DbUtils.GetString(dt.Rows[0]["ERPCODE"]);
                    basePrivoLix.isCloud = DbUtils.GetInt(dt.Rows[0]["IS_CLOUD"]);
                    basePrivoLix.mchid = DbUtils.GetString(dt.Rows[0]["MCHID"]);
                    basePrivoLix.mchKey = DbUtils.GetString(dt.Rows[0]["MCHKEY"]);
                    basePrivoLix.picWidthHeight = DbUtils.GetInt(dt.Rows[0]["PICWIDTHHEIGHT"]);
                    basePrivoLix.isUploadProductToPlatform = DbUtils.GetInt(dt.Rows[0]["IS_UPLOAD_SP"]);
                    basePrivoLix.isSPquantity = DbUtils.GetInt(dt.Rows[0]["IS_SPQUANTITY"]);
                    basePrivoLix.isWxZfb = DbUtils.GetInt(dt.Rows[0]["IS_WXZFB"]);
                    basePrivoLix.isQueryPos = DbUtils.GetInt(dt.Rows[0]["IS_QUERY_POS"]);
                    basePrivoLix.selfposType = DbUtils.GetInt(dt.Rows[0]["SELFPOSTYPE"]);
                    basePrivoLix.isWechatRefundShareCoupon = DbUtils.GetInt(dt.Rows[0]["IS_WX_REFUND_SHARECOUPON"]);
                    basePrivoLix.isZFBRefundPayList = DbUtils.GetInt(dt.Rows[0]["IS_ZFB_REFUND_PAYLIST"]);
                    basePrivoLix.alipayStoreId = DbUtils.GetString(dt.Rows[0]["ALIPAYSTOREID"]);

                    basePrivoLix.IsNeedTransformation = DbUtils.GetInt(dt.Rows[0]["IS_TRANSFORMATION"]);
                    basePrivoLix.parm1 = DbUtils.GetString(dt.Rows[0]["PARM1"]);
                    basePrivoLix.parm2 = DbUtils.GetString(dt.Rows[0]["PARM2"]);
                    basePrivoLix.parm3 = DbUtils.GetString(dt.Rows[0]["PARM3"]);
                    basePrivoLix.parm4 = DbUtils.GetString(dt.Rows[0]["PARM4"]);
                    basePrivoLix.parm5 = DbUtils.GetString(dt.Rows[0]["PARM5"]);
                    //校验商户号
                    if (!String.IsNullOrEmpty(basePrivoLix.mchid))//如果商户号为空，则不验证
                    {
                        if (basePrivoLix.mchid.Length != 10)//必须是10位数字
                        {
                            msg = "PRIVOLIX平台商户号配置错误！";
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                msg = "从数据库获取终端采集信息失败" + e.Message;
                return false;
            }
           
            return true;
        }
        /// <summary>
        /// For ICBCZF requests, sets request.Param2 to '&lt;FDBH&gt;_&lt;FDMC&gt;' for the till's
        /// store. For example, store number 12 named Main gives '12_Main'.
        /// </summary>
        public static Boolean InitData_PrivoLixPARAM2(ref P_PosO2OPay request,  string storeId, out string msg)
        {
            string shopId = request.ShopId;
            string appType = request.PosId;
            msg = "";

            // Starts false, so any Param1 other than ICBCZF, or no matching store, returns false
            // with an empty msg. A query error returns false with msg set.
            Boolean bRet = false;

            StringBuilder sb = new StringBuilder();
            Object obj = new Object();
            try
            {
                // String.Equals is ordinal here, so 'icbczf' or a value with extra spaces does not
                // match.
                if (!string.IsNullOrEmpty(request.Param1) && request.Param1.Equals(@"ICBCZF"))
                {
                    // Joins FDDEF to VELLAVAN on FDBH to find the store linked to the till number.
                    sb.Append(" select F.FDBH,F.FDMC FROM FDDEF F,VELLAVAN S WHERE S.FDBH = F.FDBH AND  S.SKTNO = :SKTNO ");
                    obj = new { SKTNO = request.PosId };
                    DataTable dt = DbHelper.SelectAll(sb.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                       // FDBH is read as an integer and printed in decimal, so the prefix never
                       // carries leading zeros.
                       String fdbh = DbUtils.GetInt(dt.Rows[0]["FDBH"]).ToString();
                       String mc = DbUtils.GetString(dt.Rows[0]["FDMC"]);
                       request.Param2 = fdbh + "_" + mc;
                       bRet = true;
                    }                
                    
                }
            }
            catch (Exception e)
            {
                msg = "从数据库获取InitData_PrivoLixPARAM2失败" + e.Message;
                return false;
            }

            return bRet;
        }
        /***************************************初始化数据**************************************************/
        private static Boolean isTestMode = false;//测试模式标识
    }
}
