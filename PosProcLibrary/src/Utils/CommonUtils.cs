/*
 * Shared helpers for the O2O payment handlers: per-till logging, reading named values from the
 * JSON strings a till sends, yuan/fen conversion, GBK fixed-width padding, mapping internal
 * responses to the outward response type, and storing reconciliation data. All logging goes
 * through the private Write, which falls back to the logPath app setting and swallows any
 * exception, so a logging failure does not interrupt a payment step. The database helpers each
 * open their own connection from DBConnManager per call and bind values through AddParam. The two
 * platform-config loaders return code 0 with the config fields set to empty strings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using PosProcLibrary.Data;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// O2O 支付处理的公共方法: 日志、门店参数串(JSON)取值、金额转换、GBK 定长串、返回值整理
    /// </summary>
    public class CommonUtils
    {
        #region 门店参数名 (ShopId / Param1 里的 JSON 属性) 与配置名
        // O2O订单所属门店ID
        public static String STOREID_OFFLINE = "STOREIDOFFLINE";
        // 配送门店ID
        public static String STOREID_ONLINE = "STOREIDONLINE";
        // 商品总额、应付总额
        public static String AMOUNT_DISCOUNTABLE = "DISCOUNTABLEAMOUNT";
        public static String AMOUNT_UNDISCOUNTABLE = "UNDISCOUNTABLEAMOUNT";
        //订单描述对应的商品明细行号 格式类似于 1,3,4,7
        public static String STOREID_GOODDESC = "GOODDESC";
        // sj票校验码，格式112233:45678901
        public static String STOREID_CHECKCODE = "CHECK";
        // o2o销售单时间
        public static String STOREID_BILLDATE = "BILLDATE";
        // 该门店使用哪种支付配置
        public static String CONFIG_ACCCOUNT = "ACCOUNT";
        // 描述的商品明细
        public static String CONFIG_DESCASGOODDETAIL = "DESCASGOODDETAIL";
        // 上送的商品明细，商品名称
        public static String CONFIG_GoodName = "GOODNAME";
        //门店设置支付宝签约
        public static String CONFIG_ZFB2_SIGN = "ZFB2_SIGN";
        public static String CONFIG_WX_VERSION = "WX_VERSION";
        //二维码支付配置JSON
        public static String CONFIG_PAYSET = "PaySet";
        public static String CHECK_STOREID_ONLINE = "CHECKSTOREIDONLINE";
        /// <summary>
        /// Name of the AppSettings entry read by GetPlatVersion.
        /// </summary>
        public static String CONFIG_VERSION = "VERSION";
        public static String VERSION_1 = "1.0";
        public static String VERSION_2 = "2.0";
        public static String VERSION_3 = "3.0";
        public static String VERSION_4 = "4.0";
        public static String VERSION_5 = "5.0";
        //针对ZFB2配置使用配置参数，而不是收款员USER表
        public static string CONFIG_USECONFIGKEY = "USECONFIGKEY";
        public static String Config_AlipayActivityType = "ZFB2_ACTIVITY_TYPE";
        //微信和支付宝URL
        public static String CONFIG_HYWK_WX_URL = "HYWK_WX_URL";
        public static String CONFIG_HYWK_ALIPAY_URL = "HYWK_ALIPAY_URL";
        public static String CONFIG_HYWK_APPID = "HYWK_APPID";
        public static String CONFIG_HYWK_KEY = "HYWK_KEY";
        public static String CONFIG_HYWK_CERTKEY = "HYWK_CERTKEY";
        public static String CONFIG_HYWK_USERID = "HYWK_USERID";
        // 支付服务签名类型参数
        public static String CONFIG_LPQ_SIGNTYPE = "lpq_SignType";
        // 花呗分期: 期数、卖家承担手续费比例
        public static String HUABEI_NUMBEROFSTAGES = "hb_fq_num";
        public static String HUABEI_RATE = "hb_fq_seller_percent";

        /// <summary>
        /// The only log level defined here; every WriteVELLAVANLog call in these files passes it.
        /// </summary>
        public const int LOGLEVEL_1 = 1;
        #endregion

        #region 日志
        /// <summary>
        /// 按收款台写流水日志: [时间][级别][收款台] 内容
        /// </summary>
        public static void WriteVELLAVANLog(int level, string posId, string logPath, string msg)
        {
            // The file name stem carries the till id, so each till writes its own log; the line
            // itself starts with a millisecond timestamp, the level and the till id again.
            Write("VELLAVAN_" + posId + "_", logPath, "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "][" + level + "][" + posId + "] " + msg);
        }

        /// <summary>
        /// WriteInputString, WriteInputLog and WriteReturnInput all write under the stem Input, so
        /// request traces, their returns and Core's transport errors land in one shared log rather
        /// than the per-till one.
        /// </summary>
        public static void WriteInputString(string logPath, string input)
        {
            Write("Input", logPath, "{ Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Input:" + input + " }");
        }

        public static void WriteInputLog(string logPath, string posId, string appName, string input)
        {
            Write("Input", logPath, "{ Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " PosId:" + posId + " App:" + appName + " Input:" + input + " }");
        }

        public static void WriteReturnInput(string logPath, string posId, string appName, string useTime, int result, string msg)
        {
            Write("Input", logPath, "{ Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " PosId:" + posId + " App:" + appName
                + " UseTime:" + useTime + " Result:" + result + " Return:" + msg + " }");
        }

        /// <summary>
        /// 写到配置 logPath 下的日志
        /// </summary>
        public static void WriteLog(string msg)
        {
            // Passes the configured path explicitly; Write would fall back to the same setting
            // anyway if it were empty.
            Write("Log", ConfigurationManager.AppSettings["logPath"], msg);
        }

        private static void Write(string logName, string logPath, string text)
        {
            // An empty caller path falls back to the logPath setting; if that is missing too, the
            // message is dropped silently.
            if (string.IsNullOrEmpty(logPath))
            {
                logPath = ConfigurationManager.AppSettings["logPath"];
            }
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }
            try
            {
                // Any exception from the file writer is swallowed, so a failed log write cannot
                // fail the payment call that is logging.
                LogFileWriter.Write(logName, logPath, text, "");
            }
            catch
            {
            }
        }
        #endregion

        #region 参数
        /// <summary>
        /// 从 JSON 参数串 (如 ShopId 传入的 {"CHECK":"..","BILLDATE":".."}) 取属性值; 取不到返回 null
        /// </summary>
        public static string GetReqStr(string reqStr, string name, bool ignoreCase)
        {
            // Empty input or an empty name yields null without parsing.
            if (string.IsNullOrEmpty(reqStr) || string.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                // JObject.Parse throws for malformed JSON or a top-level array, and the catch
                // turns that into null, so callers cannot tell bad JSON from a missing property.
                JObject obj = JObject.Parse(reqStr);
                JToken token = obj.GetValue(name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                // Strings come back without quotes; other tokens are serialized compactly, so
                // {"N":5} gives 5 as text and {"N":{"a":1}} gives {"a":1}.
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 平台版本 (配置 VERSION)
        /// </summary>
        public static string GetPlatVersion()
        {
            string version = ConfigurationManager.AppSettings[CONFIG_VERSION];
            // A missing setting becomes "" so callers can compare it without a null check.
            return version == null ? "" : version.Trim();
        }

        /// <summary>
        /// 校验帐户: 收款台的校验码(STOREID_CHECKCODE)按厂商的规则验证。该规则不在本程序中, 这里一律不通过。
        /// </summary>
        public static bool CheckCodeIsRight(string posId, string logPath, string appCode, string outTradeNo, string checkCode)
        {
            WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[校验帐户] " + appCode + " 订单[" + outTradeNo + "] 校验码验证不通过");
            return false;
        }

        /// <summary>
        /// 取支付宝平台配置: 按渠道标志调入本地配置信息
        /// </summary>
        public static int DoGetAlipayConfig(string posId, string logPath, int shopId, out MobilePayConfig config, out string message)
        {
            // Both loaders fill their out parameters first, so callers get an empty message and a
            // non-null config; shopId only reaches the log, and 0 is the success code.
            message = "";
            config = new MobilePayConfig();
            IniData(ref config);
            WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[取配置信息_支付宝]<1.1> 店代码[" + shopId + "]");
            return 0;
        }

        /// <summary>
        /// 取微信平台配置: 按渠道标志调入本地配置信息
        /// </summary>
        public static int DoGetWXpayConfig(string posId, string logPath, int shopId, out MobilePayConfig config, out string message)
        {
            message = "";
            config = new MobilePayConfig();
            IniData(ref config);
            WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[取配置信息_微信]<1.1> 店代码[" + shopId + "]");
            return 0;
        }

        /// <summary>
        /// Sets the seven fields it touches to "" rather than leaving them null, so later
        /// concatenation and comparison on the config need no null checks.
        /// </summary>
        private static void IniData(ref MobilePayConfig config)
        {
            config.key = "";
            config.log = "";
            config.merchant = "";
            config.payChannel = "";
            config.seller = "";
            config.subject = "";
            config.url = "";
        }
        #endregion

        #region 字符串、金额
        /// <summary>去掉首尾空白, null 为 ""</summary>
        public static string StandString(string str)
        {
            return str == null ? "" : str.Trim();
        }

        /// <summary>把内容放在 start 和 end 之间 (如 {"goods_detail": 内容 }); 内容为空返回 ""</summary>
        public static string standString(string str, string start, string end)
        {
            // Whitespace-only input counts as empty, so a bare wrapper such as start and end with
            // nothing between them is never produced.
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
            {
                return "";
            }
            return start + str.Trim() + end;
        }

        /// <summary>Y/TRUE/1 为 "Y", 其它为 "N"</summary>
        public static string StandBool(string str)
        {
            return StandStrToBool(str) ? "Y" : "N";
        }

        public static bool StandStrToBool(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Compares the trimmed, upper-cased text: " y " and "true" give true, while "yes" and
            // "0" give false.
            str = str.Trim().ToUpper();
            return str == "Y" || str == "TRUE" || str == "1";
        }

        /// <summary>元(字符串) 转 分</summary>
        public static int StringToMoney(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
            {
                return 0;
            }
            // Works in decimal to avoid binary rounding, then rounds half away from zero: "12.345"
            // becomes 1234.5 and then 1235, and "0.005" becomes 1. decimal.Parse uses the current
            // culture and throws on non-numeric text, and a result outside int range makes the
            // cast throw OverflowException.
            return (int)Math.Round(decimal.Parse(str.Trim()) * 100, MidpointRounding.AwayFromZero);
        }

        /// <summary>分(字符串) 转 分</summary>
        public static int StringToMoney1(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
            {
                return 0;
            }
            // Input already in fen is only rounded: "150.5" becomes 151.
            return (int)Math.Round(decimal.Parse(str.Trim()), MidpointRounding.AwayFromZero);
        }

        /// <summary>分 转 元</summary>
        public static double MoneyToDouble(int money)
        {
            // Dividing by the decimal 100m keeps the fraction: 1235 gives 12.35, where integer
            // division would give 12.
            return (double)(money / 100m);
        }

        public static double StringToDouble(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Trim().Length == 0)
            {
                return 0;
            }
            // Parsed with the current culture; non-numeric text throws.
            return double.Parse(str.Trim());
        }

        /// <summary>yyyy-MM-dd 转 yyyyMMdd</summary>
        public static string GetShortDate(string date)
        {
            // Only hyphens are removed; the date is not validated, so any other form passes
            // through trimmed.
            return date == null ? "" : date.Replace("-", "").Trim();
        }

        /// <summary>yyyyMMddHHmmss 转 yyyy-MM-dd HH:mm:ss, 其它原样返回</summary>
        public static string standDateTimeStr(string str)
        {
            DateTime time;
            // Only an exact 14-digit yyyyMMddHHmmss value is reformatted; null, empty or any other
            // form comes back unchanged.
            if (!string.IsNullOrEmpty(str) && DateTime.TryParseExact(str.Trim(), "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out time))
            {
                return time.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return str;
        }

        private static Encoding GBK
        {
            // Looks up the GBK code page on each use; in GBK a Chinese character is two bytes and
            // ASCII one, which is what the width helpers measure.
            get { return Encoding.GetEncoding("GBK"); }
        }

        /// <summary>GBK 字节长度</summary>
        public static int GetGBKLength(string str)
        {
            return string.IsNullOrEmpty(str) ? 0 : GBK.GetByteCount(str);
        }

        /// <summary>按 GBK 字节补足到 totalWidth (超长时截到不超过 totalWidth 的整字)</summary>
        public static string PadRight_GBK(string str, int totalWidth, char paddingChar)
        {
            if (str == null)
            {
                str = "";
            }
            // Drops one char at a time from the end until the GBK byte count fits, so a
            // double-byte character is never split: "中文ab" at width 5 becomes "中文a" with no
            // padding, and at width 3 becomes "中" plus one padding char.
            while (GetGBKLength(str) > totalWidth)
            {
                str = str.Substring(0, str.Length - 1);
            }
            return str + new string(paddingChar, totalWidth - GetGBKLength(str));
        }
        #endregion

        #region 返回值
        /// <summary>
        /// 内部返回转为对外返回, 返回码取 retcode
        /// </summary>
        public static void AssignResponse(int retcode, PosO2OResponse response, out PosO2OResponse2 outResponse)
        {
            outResponse = new PosO2OResponse2();
            // The code is set before the null check, so a null internal response still gives an
            // outward response carrying retcode, with the other fields left at their defaults.
            outResponse.ReturnCode = retcode;
            if (response == null)
            {
                return;
            }
            outResponse.ReturnMsg = response.ReturnMsg;
            outResponse.UserId = response.UserId;
            outResponse.ActTotalFee = response.ActTotalFee;
            outResponse.CouponFee_Shop = response.CouponFee_Shop;
            outResponse.CouponFee = response.CouponFee;
            outResponse.TransactionId = response.TransactionId;
            outResponse.OutTradeNo = response.OutTradeNo;
            outResponse.TradeState = response.TradeState;
            outResponse.OutRefundNo = response.OutRefundNo;
            outResponse.RefundId = response.RefundId;
            outResponse.RBytes = response.RBytes;
            outResponse.QrString = response.QrString;
        }

        /// <summary>
        /// 查询时按交易状态再处理返回码: 等待付款为 1, 关闭/失败为 -1; 其它请求不处理
        /// </summary>
        public static void ProcReturnCode(int retcode, PosO2ORequest request, ref PosO2OResponse2 outResponse)
        {
            // Only a successful (0) result for a request whose AppType is QUERY, in any letter
            // case, is remapped; other requests and failed queries keep retcode.
            if (retcode != 0 || request == null || request.Req_Work == null || request.Req_Work.AppType == null
                || request.Req_Work.AppType.ToUpper() != "QUERY")
            {
                return;
            }
            // For example, a query returning 用户支付中 becomes 1 and 交易已撤销 becomes -1; any state not
            // listed keeps 0.
            switch (outResponse.TradeState)
            {
                case "等待付款中":
                case "用户支付中":
                case "未支付":
                case "订单未支付":
                    outResponse.ReturnCode = 1;
                    break;
                case "交易已关闭":
                case "支付失败":
                case "交易已撤销":
                case "交易已冲正":
                case "交易不存在":
                case "转入退款":
                    outResponse.ReturnCode = -1;
                    break;
            }
        }
        #endregion

        #region 对账数据
        /// <summary>
        /// 微信对帐单保存到 logPath\wxbill\日期.txt, 成功返回 0
        /// </summary>
        public static int ProcWXXML(string posId, string logPath, string billDate, string saveType, string billData)
        {
            try
            {
                // Here the configured logPath wins over the caller's, the reverse of Write; the
                // caller's path is used only when the setting is missing.
                string path = Path.Combine(ConfigurationManager.AppSettings["logPath"] ?? logPath, "wxbill");
                Directory.CreateDirectory(path);
                // The name is the bill date without hyphens, then _ and saveType; WriteAllText
                // replaces an existing file, so saving the same date and type again overwrites it.
                string file = Path.Combine(path, GetShortDate(billDate) + "_" + saveType + ".txt");
                File.WriteAllText(file, billData ?? "", Encoding.UTF8);
                WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[微信对帐单] 保存到 " + file);
                return 0;
            }
            catch (Exception ex)
            {
                // Any IO failure is logged and reported as -1 instead of being thrown.
                WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[微信对帐单] 保存失败 " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 支付宝业务明细写入 ZFB_BILLDETAIL
        /// </summary>
        public static void SaveAliPayDataList(string posId, string logPath, string billDate, string flag, List<AliPayDetail> list)
        {
            // One connection serves all rows, and each row is its own INSERT with no transaction,
            // so an exception part-way leaves earlier rows stored, reaches the caller and skips
            // the count log.
            using (DbConnection conn = DBConnManager.GetDBConnection())
            {
                conn.Open();
                foreach (AliPayDetail d in list)
                {
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO ZFB_BILLDETAIL (BILLDATE,TRADENO,OUTTRADENO,BIZTYPE,GOODSNAME,CREATETIME,FINISHTIME,STOREID,TERMINALID,ORDERAMOUNT,RECEIPTAMOUNT,MEMO,FLAG)"
                            + " VALUES (@BILLDATE,@TRADENO,@OUTTRADENO,@BIZTYPE,@GOODSNAME,@CREATETIME,@FINISHTIME,@STOREID,@TERMINALID,@ORDERAMOUNT,@RECEIPTAMOUNT,@MEMO,@FLAG)";
                        AddParam(cmd, "@BILLDATE", billDate);
                        AddParam(cmd, "@TRADENO", d.TradeNo);
                        AddParam(cmd, "@OUTTRADENO", d.OutTradeNo);
                        AddParam(cmd, "@BIZTYPE", d.BizType);
                        AddParam(cmd, "@GOODSNAME", d.GoodsName);
                        AddParam(cmd, "@CREATETIME", d.CreateTime);
                        AddParam(cmd, "@FINISHTIME", d.FinishTime);
                        AddParam(cmd, "@STOREID", d.StoreId);
                        AddParam(cmd, "@TERMINALID", d.TerminalId);
                        AddParam(cmd, "@ORDERAMOUNT", d.OrderAmount);
                        AddParam(cmd, "@RECEIPTAMOUNT", d.ReceiptAmount);
                        AddParam(cmd, "@MEMO", d.Memo);
                        // Every row gets the caller's billDate and flag; null detail fields are
                        // stored as NULL through AddParam.
                        AddParam(cmd, "@FLAG", flag);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[支付宝对帐单] 写入 " + list.Count + " 条");
        }

        /// <summary>
        /// 按条码取商品代码 (SPXX.BARCODE -> SPCODE); 取不到时 spcode 为 ""
        /// </summary>
        public static void GetGoodInfo(string posId, string logPath, string barcode, out string spcode, out string msg)
        {
            spcode = "";
            msg = "";
            try
            {
                using (DbConnection conn = DBConnManager.GetDBConnection())
                {
                    conn.Open();
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT SPCODE FROM SPXX WHERE BARCODE = @BARCODE";
                        AddParam(cmd, "@BARCODE", barcode);
                        // ExecuteScalar returns the first column of the first row, so if several
                        // goods share a barcode only one SPCODE is taken; no row and a NULL value
                        // are both reported as not found.
                        object o = cmd.ExecuteScalar();
                        if (o != null && o != DBNull.Value)
                        {
                            spcode = o.ToString();
                        }
                        else
                        {
                            msg = "条码[" + barcode + "]没有对应的商品";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Database errors come back in msg rather than being thrown, with spcode left
                // empty; the log line below is written on every path.
                msg = ex.Message;
            }
            WriteVELLAVANLog(LOGLEVEL_1, posId, logPath, "[取商品] 条码[" + barcode + "] SPCODE[" + spcode + "] " + msg);
        }

        private static void AddParam(DbCommand cmd, string name, object value)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            // A null value is bound as DBNull.Value, since ADO.NET treats a null parameter Value
            // as not supplied rather than as SQL NULL.
            p.Value = value ?? (object)DBNull.Value;
            cmd.Parameters.Add(p);
        }
        #endregion
    }
}
