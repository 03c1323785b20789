/*
 * Static helpers used across the services. Money is carried as integer fen and converted to and
 * from yuan text with decimal arithmetic and away-from-zero rounding. Version checks compare the
 * DBVERSION setting segment by segment. Other helpers parse text, dates and JSON, mask strings,
 * make random strings and timestamps, and convert stored cashier passwords between hex text and
 * the BF8_DES cipher. The last region gets order numbers from BHZT and records each interface call
 * in INTERFACE_LOG, first as an insert and later as an update keyed by guid.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Bf.Base.Crypto;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;

namespace CommonService.Utils.Common
{
    /// <summary>
    /// 公共方法：金额（整数分）与文本互转、版本比较、字符串与日期处理、接口记录
    /// </summary>
    public class CommonUtils
    {
        #region 金额（分）
        /// <summary>
        /// 元（文本）转分，四舍五入；空或不是数字时为 0。例："12.345" 为 1235
        /// </summary>
        public static int StringToMoney(string str)
        {
            decimal value;
            // NumberStyles.Number with the invariant culture accepts a sign, a dot decimal point
            // and comma group separators. So "1,234.5" gives 123450, and a comma is never read as
            // a decimal point.
            if (string.IsNullOrEmpty(str) || !decimal.TryParse(str.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            // Rounding is done on the decimal value, so 0.125 becomes exactly 12.5 and rounds to
            // 13. Amounts above about 21.47 million yuan overflow the int cast and throw
            // OverflowException.
            return (int)Math.Round(value * 100, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 分转元（文本，两位小数）。例：1250 为 "12.50"，-5 为 "-0.05"
        /// </summary>
        public static string MoneyToString(int money)
        {
            // Dividing by 100m avoids integer division, and the invariant culture always formats
            // with a dot.
            return (money / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 分转元
        /// </summary>
        public static double MoneyToDouble(int money)
        {
            // The decimal divisor keeps the fraction: 150 gives 1.5, where integer division would
            // give 1.
            return (double)(money / 100m);
        }

        /// <summary>
        /// 分转元（float）
        /// </summary>
        public static float MoneyToFloat(int money)
        {
            return (float)(money / 100m);
        }

        /// <summary>
        /// 计算出的金额（分，带小数）四舍五入为整数分
        /// </summary>
        public static int RoundMoney(double money)
        {
            // Midpoints round away from zero, so 12.5 gives 13 and -12.5 gives -13, where
            // Math.Round's default would give 12 and -12.
            return (int)Math.Round(money, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region 版本
        /// <summary>
        /// 数据库版本（配置 DBVERSION，如 "1.35"）不低于 version 时为 true；未配置时为 false。
        /// 各段按数字比较："1.9" 小于 "1.10"
        /// </summary>
        public static bool CheckVersionBig(string version)
        {
            string current = ConfigurationManager.AppSettings["DBVERSION"];
            if (string.IsNullOrEmpty(current))
            {
                return false;
            }
            string[] cur = current.Trim().Split('.');
            // A null version throws NullReferenceException here.
            string[] req = version.Trim().Split('.');
            // Missing segments and non-numeric segments count as 0, so "1.35" against "1.35.0"
            // compares equal. Example: current "1.9" against required "1.10" matches 1 with 1,
            // then 9 is less than 10, so the result is false.
            for (int i = 0; i < Math.Max(cur.Length, req.Length); i++)
            {
                int c = i < cur.Length ? StringToInt(cur[i]) : 0;
                int r = i < req.Length ? StringToInt(req[i]) : 0;
                if (c != r)
                {
                    // The first segment that differs decides the result.
                    return c > r;
                }
            }
            // When all segments are equal, the database version meets the requirement.
            return true;
        }

        /// <summary>
        /// 平台版本（配置 VERSION）
        /// </summary>
        public static string GetPlatVersion()
        {
            string version = ConfigurationManager.AppSettings["VERSION"];
            // A missing setting gives "" rather than null.
            return version == null ? "" : version.Trim();
        }
        #endregion

        #region 转换
        public static int StringToInt(string str)
        {
            return StringToInt(str, 0);
        }

        /// <summary>
        /// 文本转整数，空或不是整数时返回 defaultValue
        /// </summary>
        public static int StringToInt(string str, int defaultValue)
        {
            int value;
            // Surrounding whitespace is ignored. A value out of int range, such as "3000000000",
            // also falls back to defaultValue.
            return int.TryParse(str == null ? "" : str.Trim(), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 文本转时间，不是时间时为 DateTime.MinValue
        /// </summary>
        public static DateTime StringToDateTime(string str)
        {
            DateTime value;
            // Parses with the current culture, and null or empty text also gives MinValue.
            return DateTime.TryParse(str, out value) ? value : DateTime.MinValue;
        }

        /// <summary>
        /// yyyyMMdd（或 yyyy-MM-dd）转日期
        /// </summary>
        public static DateTime standDateFromStr(string str)
        {
            // Dates with a time part are accepted too. Text that matches none of the four formats
            // throws FormatException, and a null str throws at Trim.
            return DateTime.ParseExact(str.Trim(), new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyyMMddHHmmss", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// yyyyMMddHHmmss 转 yyyy-MM-dd HH:mm:ss，其它原样返回
        /// </summary>
        public static string standDateTimeStr(string str)
        {
            DateTime time;
            // Only an exact 14-digit value is reformatted, so null, empty or already formatted
            // text comes back unchanged.
            if (!string.IsNullOrEmpty(str) && DateTime.TryParseExact(str.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return time.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return str;
        }

        /// <summary>
        /// 对账单字段：去掉前导的 ` 和首尾空白，null 为 ""
        /// </summary>
        public static string StandString2(string str)
        {
            // Replace removes every backtick anywhere in the text before whitespace is trimmed.
            return str == null ? "" : str.Replace("`", "").Trim();
        }

        /// <summary>
        /// 文本转 SQL 字符串常量（加单引号，内部单引号成对）
        /// </summary>
        public static string StringToSql(string str)
        {
            // Example: it's becomes 'it''s', and null becomes ''.
            return "'" + (str ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// 按出生日期（yyyy-MM-dd 或 yyyyMMdd）算周岁
        /// </summary>
        public static string GetAgeByBirth(string birthday)
        {
            DateTime birth;
            if (!DateTime.TryParseExact(birthday.Trim(), new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out birth))
            {
                // If none of the three exact formats matches, DateTime.Parse with the current
                // culture is tried, and it throws if that fails too. A null birthday throws
                // earlier, at Trim.
                birth = DateTime.Parse(birthday);
            }
            DateTime today = DateTime.Today;
            int age = today.Year - birth.Year;
            // One year is taken off when this year's birthday is still ahead, for example when
            // today is the day before it.
            if (birth.Date > today.AddYears(-age))
            {
                age--;
            }
            return age.ToString();
        }

        /// <summary>
        /// 脱敏：保留前 start 位和后 end 位，中间换成 *。例：("13812345678", 3, 4) 为 "138****5678"
        /// </summary>
        public static string GetxxxString(string str, int start, int end)
        {
            // Strings no longer than start + end are returned unmasked, so the mask length is
            // never negative.
            if (string.IsNullOrEmpty(str) || str.Length <= start + end)
            {
                return str;
            }
            return str.Substring(0, start) + new string('*', str.Length - start - end) + str.Substring(str.Length - end);
        }

        /// <summary>
        /// 两个经纬度之间的距离（米）
        /// </summary>
        public static double GetTwoPointDistance(double lat1, double lng1, double lat2, double lng2)
        {
            // Haversine formula on a sphere with the WGS-84 equatorial radius in metres. Inputs
            // are in degrees and are converted to radians.
            const double EarthRadius = 6378137;
            double radLat1 = lat1 * Math.PI / 180;
            double radLat2 = lat2 * Math.PI / 180;
            double a = radLat1 - radLat2;
            double b = (lng1 - lng2) * Math.PI / 180;
            double s = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));
            return s * EarthRadius;
        }

        /// <summary>
        /// 读取文件内容（如密钥文件）
        /// </summary>
        public static string GetFileString(string path)
        {
            // A missing file throws. Surrounding whitespace and newlines are trimmed from the
            // content.
            return File.ReadAllText(path).Trim();
        }

        /// <summary>
        /// 从 JSON 参数串（如 ShopId 中的 {"CHECK":"..","BILLDATE":".."}）取属性值，取不到返回 null
        /// </summary>
        public static string GetReqStr(string reqStr, string name, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(reqStr) || string.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                // Only top-level properties are searched, and text that is not a JSON object ends
                // in the catch below and returns null.
                JToken token = JObject.Parse(reqStr).GetValue(name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                // String values come back without quotes. Numbers, booleans, objects and arrays
                // come back as compact JSON text, so {"A":{"B":1}} gives {"B":1} for A.
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region 随机串、时间戳
        /// <summary>
        /// One Random is shared by the whole process. Random is not thread-safe, so RandomOf locks
        /// on it while drawing.
        /// </summary>
        private static readonly Random rand = new Random();

        private static string RandomOf(string chars, int length)
        {
            StringBuilder sb = new StringBuilder();
            lock (rand)
            {
                for (int i = 0; i < length; i++)
                {
                    // rand.Next(n) returns 0 to n-1, so the index always stays inside chars.
                    sb.Append(chars[rand.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 随机字母数字串
        /// </summary>
        public static string random(int length)
        {
            return RandomOf("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
        }

        /// <summary>
        /// 随机数字串
        /// </summary>
        public static string random_number(int length)
        {
            return RandomOf("0123456789", length);
        }

        /// <summary>
        /// 支付请求用的随机串（32位，取随机 GUID 按 charset 编码后的 MD5）
        /// </summary>
        public static string getNoncestr(string charset)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Encoding.GetEncoding throws for an unknown charset name. The output is 16 MD5
                // bytes as 32 uppercase hex characters.
                byte[] hash = md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(Guid.NewGuid().ToString()));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// 当前 Unix 时间戳（秒）
        /// </summary>
        public static long getTimestamp2()
        {
            // Whole seconds since the Unix epoch in UTC, with the fraction cut off.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
        #endregion

        #region 收款员密码
        /// <summary>
        /// 密码加密（数据库加密算法 BF8_DES），调用方把结果存为十六进制文本
        /// </summary>
        public static byte[] Encrypt(byte[] data)
        {
            // The bytes are read as text in the system default code page and encrypted with
            // BF8_DES. Its Base64 output is then decoded into the raw cipher bytes that are
            // returned.
            return Convert.FromBase64String(CipherDB.BF8_DES.Encrypt(Encoding.Default.GetString(data), string.Empty));
        }

        /// <summary>
        /// 解密库中的密码：字段内容是 Encrypt 结果的十六进制文本
        /// </summary>
        public static string Decrypt(byte[] data)
        {
            // Reverses Encrypt. The field bytes are read as hex text, the hex is turned back into
            // cipher bytes, and those bytes are re-encoded as the Base64 form that BF8_DES.Encrypt
            // produced.
            return CipherDB.BF8_DES.Decrypt(Convert.ToBase64String(HexToBytes(BytetoString(data))), string.Empty);
        }

        /// <summary>
        /// 字段字节按文本读出
        /// </summary>
        public static string BytetoString(byte[] data)
        {
            // Stored fields may be padded with NUL bytes or spaces, and both are trimmed from each
            // end.
            return Encoding.Default.GetString(data).Trim('\0', ' ');
        }

        /// <summary>
        /// 十六进制文本还原为原文。例："313233" 为 "123"
        /// </summary>
        public static string HexStringToString(string hex)
        {
            return Encoding.Default.GetString(HexToBytes(hex));
        }

        private static byte[] HexToBytes(string hex)
        {
            hex = hex.Trim();
            // Each byte takes two hex digits. An odd trailing digit is ignored, and a pair that is
            // not hex throws FormatException.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// 密码策略：配置了初始密码时，不能仍用初始密码
        /// </summary>
        public static bool CheckPassRule(string password, string pwdType, string origanlPwd, ref string reason)
        {
            // Only the initial-password rule is applied, and the comparison is ordinal and
            // case-sensitive. With no initial password configured, every password passes.
            if (!string.IsNullOrEmpty(origanlPwd) && password == origanlPwd)
            {
                reason = "当前密码为初始密码，请修改密码！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校验帐户：收款台校验码按厂商规则验证。该规则不在本程序中，一律不通过
        /// </summary>
        public static bool CheckCodeIsRight(string posId, string appCode, string outTradeNo, string checkCode)
        {
            LogHelper.Info("[校验帐户]", "PosId:" + posId + " " + appCode + " 订单[" + outTradeNo + "] 校验码验证不通过");
            return false;
        }
        #endregion

        #region 序号、接口记录
        /// <summary>
        /// 订单序号：按门店在 BHZT 中递增（storeId 为空时记在 -1 即全部门店下），失败时为 ""
        /// </summary>
        public static string GetNextval(string storeId)
        {
            return DbUtils.UpdateBHZT1(string.IsNullOrEmpty(storeId) ? "-1" : storeId, "POS_ORDER");
        }

        /// <summary>
        /// 接口调用记录（INTERFACE_LOG）：status -1 为发送前记录，之后按 guid 补全结果
        /// </summary>
        public static void SaveIntetfaceInfo(string storeId, string orderNo, string lx, string name, object request, string response, string retCode, string retMsg, int status, string guid)
        {
            try
            {
                // A string request is stored as it is, and anything else is serialized to JSON
                // first.
                string req = request as string ?? JsonHelper.ToJson(request);
                object param = new { GUID = guid, STOREID = storeId, ORDERNO = orderNo, LX = lx, NAME = name, REQUEST = req, RESPONSE = response, RETCODE = retCode, RETMSG = retMsg, STATUS = status };
                int rows = 0;
                // A finished call, with any status other than -1, updates the row that was written
                // before sending, matched by guid.
                if (status != -1)
                {
                    rows = DbHelper.InsertOrUpdateSqlWithTran("update INTERFACE_LOG set RESPONSE=:RESPONSE,RETCODE=:RETCODE,RETMSG=:RETMSG,STATUS=:STATUS,JSSJ=" + DbUtils.GetSYSDATE() + " where GUID=:GUID", param);
                }
                // An insert happens for the record written before sending, or when the update
                // found no row. So a result is still logged even when no record was written before
                // sending.
                if (rows == 0)
                {
                    DbHelper.InsertOrUpdateSqlWithTran("insert into INTERFACE_LOG(GUID,STOREID,ORDERNO,LX,NAME,REQUEST,RESPONSE,RETCODE,RETMSG,STATUS,KSSJ,JSSJ) values(:GUID,:STOREID,:ORDERNO,:LX,:NAME,:REQUEST,:RESPONSE,:RETCODE,:RETMSG,:STATUS," + DbUtils.GetSYSDATE() + "," + DbUtils.GetSYSDATE() + ")", param);
                }
            }
            catch (Exception ex)
            {
                // A failure to save the record is only logged, so the interface call being
                // recorded is not interrupted.
                LogHelper.Error("接口记录保存异常！" + name, ex);
            }
        }
        #endregion
    }
}
