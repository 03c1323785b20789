/*
 * Client for a group-buying coupon open API. It reads app credentials from the POSDZDPCFG table,
 * builds signed form-style request bodies, posts them over HTTP and maps the JSON replies into
 * response classes or MsgInfo errors. Prepare and Consume each call GetConfig first. They then
 * fill a SortedDictionary with common fields plus request fields, sign it with GenerateSign,
 * append the sign, flatten the map with MakeRequestString and send it through httpPost. Token
 * exchanges an auth code for an access token without a signature. UpdateSession writes that token
 * into the sessionid column, which GetConfig later reads as the session for signed calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using System.Data;
using Newtonsoft.Json.Linq;

namespace ThirdPartyInterface.dianping
{
    /// <summary>
    /// 大众点评团购接口
    /// </summary>
    public class tuangou
    {
        /// <summary>
        /// Credentials that GetConfig fills from the first row of POSDZDPCFG; session comes from
        /// the sessionid column that UpdateSession overwrites.
        /// </summary>
        public class TuangouConfig
        {

            public string app_key;
            public string session;
            public string appSecret;
            public string open_shop_uuid;





        }

        /// <summary>
        /// Base class of P_Consume. Consume takes the common signing values from TuangouConfig and
        /// the clock rather than from these fields.
        /// </summary>
        public class Req_public
        {
            public string app_key;
            public string timestamp;
            public string session;
            public string format;
            public string Version;
            public string sign_method;
            public string sign;
        }

        /// <summary>
        /// Shape of a voucher from the prepare call; Prepare fills only count in its R_Prepare
        /// subclass and leaves every other field at its default.
        /// </summary>
        public class Resp_prepare
        {
            /// <summary>
            /// 订单数量
            /// </summary>
            public int count;
            /// <summary>
            /// 优惠券码，在点评小程序中展示的原始优惠券码
            /// </summary>
            public string receipt_code;
            /// <summary>
            /// 团单子ID
            /// </summary>
            public long deal_id;
            /// <summary>
            /// 团单ID
            /// </summary>
            public long dealgroup_id;
            /// <summary>
            ///团单品项Id
            /// </summary>
            public long product_item_id;
            /// <summary>
            /// 产品类型 0: 单品 1: 购物卡 2: 饭票 3: 代金券
            /// </summary>
            public int product_type;
            /// <summary>
            /// 团购名称，如果是多品组合，如“烤肉双拼套餐”
            /// </summary>
            public string deal_title;
            /// <summary>
            /// 团购价格，原价
            /// </summary>
            public double deal_price;
            /// <summary>
            /// 团购市场价格，原价
            /// </summary>
            public double deal_marketprice;
            /// <summary>
            /// 业务类型，0: 团购  1: 代金券
            /// </summary>
            public int biz_type;
            /// <summary>
            /// 券有效期
            /// </summary>
            public DateTime receiptEndDate;
            /// <summary>
            /// 消费者手机号
            /// </summary>
            public string mobile;

        }

        #region 签名
        /// <summary>
        /// Sends body as a UTF-8 form-encoded POST and returns the whole response body, read as
        /// UTF-8. Connection failures and non-success HTTP statuses surface as exceptions from
        /// GetRequestStream or GetResponse, and every caller here catches them.
        /// </summary>
        public static string httpPost(string url, string body)
        {
            HttpWebRequest

            req = null;
            UTF8Encoding encoding = new UTF8Encoding();

            byte[] bytes = encoding.GetBytes(body);
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {

                req = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                req = WebRequest.Create(url) as HttpWebRequest;
            }

            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count, not body.Length, so a multi-byte value such
            // as a Chinese cashier name is still measured correctly.
            req.ContentLength = bytes.Length;

            Stream reqstream = req.GetRequestStream();

            reqstream.Write(bytes, 0, bytes.Length);

            reqstream.Close();

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();



            string resContent = string.Empty;



            System.Text.Encoding enc;



            enc = System.Text.Encoding.GetEncoding("UTF-8");



            Stream stm = resp.GetResponseStream();

            StreamReader sr = new StreamReader(stm, enc);

            resContent = sr.ReadToEnd();

            return resContent;
        }


        /// <summary>
        /// Joins the entries as key=value pairs separated by '&amp;', in the dictionary's key
        /// order, using each value's ToString() text as is. For example, {a:1, b:2} first builds
        /// "a=1&amp;b=2&amp;", then drops the last character. An empty map would make Remove(-1, 1)
        /// throw; every caller adds several entries first.
        /// </summary>
        private static String MakeRequestString(SortedDictionary<string, object> paramsMap)
        {


            StringBuilder response = new StringBuilder();


            foreach (KeyValuePair<string, object> dic in paramsMap)
            {
                response.Append(dic.Key + "=" + dic.Value.ToString() + "&");

            }
            int i = response.Length;
            response.Remove(i - 1, 1);
            return response.ToString();



        }

        /// <summary>
        /// Replaces each occurrence of secret with *** before a string is logged. A null or empty
        /// text or secret returns text unchanged, so a blank secret cannot mangle the log.
        /// </summary>
        private static String MaskSecret(String text, String secret)
        {
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(secret))
            {
                return text;
            }
            return text.Replace(secret, "***");
        }

        /// <summary>
        /// Builds secret + key1value1 + key2value2 ... + secret and returns the lowercase hex MD5
        /// of its UTF-8 bytes. For example, secret s with params {a:1, b:2} hashes "sa1b2s". Any
        /// signmethod other than exactly "MD5" yields an empty string.
        /// </summary>
        public static String GenerateSign(SortedDictionary<string, object> param, String secret, String signmethod)
        {
            if (!signmethod.Equals("MD5"))
            {
                return "";
            }
            List<String> keys = new List<String>();

            foreach (KeyValuePair<string, object> paramKey in param)
            {

                keys.Add(paramKey.Key);
            }
            // Uses the default string comparer, the same one the SortedDictionary already orders
            // by, so the key order matches the order MakeRequestString later writes.
            keys.Sort();


            StringBuilder signBuilder = new StringBuilder();
            signBuilder.Append(secret);
            foreach (String sortkey in keys)
            {

                // Values are appended through their ToString(), so an int count of 2 contributes
                // "count2".
                signBuilder.Append(sortkey).Append(param[sortkey]);
            }
            signBuilder.Append(secret);
            return GenMd5(signBuilder.ToString());

        }


        /**
         * 对字符串进行md5加密
         */

        public static String GenMd5(String info)
        {
            // MD5 yields 16 bytes, which ByteArrayToHex renders as 32 lowercase hex characters.
            byte[] sourceBytes = System.Text.UTF8Encoding.UTF8.GetBytes(info);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] resultBytes = md5.ComputeHash(sourceBytes);

            return ByteArrayToHex(resultBytes);
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff"; a null array
        /// gives an empty string.
        /// </summary>
        public static String ByteArrayToHex(byte[] bytes)
        {
            String result = "";

            if (bytes != null)
            {

                for (int i = 0; i < bytes.Length; i++)
                {

                    result += bytes[i].ToString("x2");

                }
            }
            return result;
        }
        #endregion


        #region  对接大众点评接口动作  

        /**
         * 从数据库读取配置
         */

        public static bool GetConfig(out TuangouConfig config, out MsgInfo msgInfo)
        {
            msgInfo = null;
            config = null;




            StringBuilder writeSql = new StringBuilder();

            try
            {
                Object paras = new Object();



                // Only row zero is read, so if the table holds several rows, the configuration
                // comes from whichever row the database returns first.
                writeSql.Append("select * from POSDZDPCFG ");



                DataTable dt = DbHelper.SelectAll(writeSql.ToString(), paras);
                // An empty or null result is reported through E2002 with false. Exceptions from
                // the query are caught below and reported through E1002.
                if (dt != null && dt.Rows.Count > 0)
                {
                    config = new TuangouConfig();
                    config.app_key = DbUtils.GetString(dt.Rows[0]["app_key"]);
                    config.session = DbUtils.GetString(dt.Rows[0]["sessionid"]);
                    config.appSecret = DbUtils.GetString(dt.Rows[0]["appSecret"]);
                    config.open_shop_uuid = DbUtils.GetString(dt.Rows[0]["open_shop_uuid"]);

                }
                else
                {

                    msgInfo = ErrorMsg.E2002("GetConfig", "没有查到配置", "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetConfig", "", ex);
                return false;
            }

            return true;

        }

        public class P_Prepare
        {

            public string receipt_code;

        }

        public class R_Prepare : Resp_prepare
        {
            
        }
        public class CouponItem
        {

            public string receipt_code;

            public string deal_title;

            public double deal_marketprice;

        }
        /// <summary>
        /// 验券
        /// </summary>
        public static bool Prepare(P_Prepare req, ref R_Prepare resp, ref MsgInfo msgInfo)
        {
            resp = null;
            msgInfo = null;
            LogHelper.Info("dianping", "tuangou", "Prepare", "");
            // This instance is replaced by GetConfig's out value; when GetConfig fails, the method
            // returns before config is used.
            TuangouConfig config = new TuangouConfig();


            try
            {
                if (!GetConfig(out config, out msgInfo))
                {
                    LogHelper.Info("dianping", "tuangou", "初始化参数失败1：" + msgInfo.msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "初始化参数失败：" + ex.Message, "");
                return false;
            }

            string url = "https://openapi.dianping.com/router/tuangou/receipt/prepare";
            SortedDictionary<string, object> paramap = new SortedDictionary<string, object>();
            paramap.Add("app_key", config.app_key);
            // Local clock time at second precision; it is part of the signed text, so it must be
            // added before GenerateSign runs.
            paramap.Add("timestamp", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            paramap.Add("session", config.session);
            paramap.Add("format", "json");
            // The version goes out under the key "v", which is both sent and signed under that
            // name.
            paramap.Add("v", "1");
            paramap.Add("sign_method", "MD5");

            paramap.Add("receipt_code", req.receipt_code);
            paramap.Add("open_shop_uuid", config.open_shop_uuid);



            // The signature is computed before "sign" is added, so it covers every other
            // parameter. Any parameter added after this point would be sent but left out of the
            // signature.
            string sign = GenerateSign(paramap, config.appSecret, "MD5");
            paramap.Add("sign", sign);
            string reqstr = MakeRequestString(paramap);

            // Only session is masked here; appSecret never appears in the request string, only
            // inside the hashed text.
            LogHelper.Info("dianping", "tuangou", "reqStr：" + MaskSecret(reqstr, config.session), "");
            String result = string.Empty;

            try
            {
                result = httpPost(url, reqstr);
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "Prepare err----" + ex.Message, "");
                msgInfo = ErrorMsg.E1002("dianping", "tuangou", ex);
                return false;
            }
            LogHelper.Info("dianping", "tuangou", "resStr：" + result, "");

            // httpPost returns an empty string for an empty body, which is treated as a failed
            // call rather than parsed.
            if (result == "")
            {
                LogHelper.Info("dianping", "tuangou", "resStr 为空", "");

                msgInfo = ErrorMsg.E2002("dianping", "接口调用失败");
                return false;
            }
            JObject jo = null;
            try
            {

                jo = Newtonsoft.Json.Linq.JObject.Parse(result);

            }
            catch (Exception ex)
            {
                String msg = "接口调用失败" + ex.Message;
                LogHelper.Info("dianping", "tuangou", "Prepare 1.3 err----" + msg, "");

                msgInfo = ErrorMsg.E2002("dianping", "接口调用失败");
                return false;
            }
            string code = jo["code"].ToString();
            String remsg = jo["msg"].ToString();
            // Success is the string "200" in code; any other value returns false, with the
            // service's msg wrapped in E2002.
            if (code.Equals("200"))
            {
                Newtonsoft.Json.Linq.JToken jtaa = jo["data"];

                // Only data.count is copied into the response, parsed as an int.
                int cs = int.Parse(jtaa["count"].ToString());
                resp = new R_Prepare();
                resp.count = cs;
                LogHelper.Info("dianping", "tuangou", "Prepare 1.4 count----" + cs, "");
                return true;

            }
            else
            {
                msgInfo = ErrorMsg.E2002("dianping", remsg);
                return false;
            }



        }
        public class P_Token
        {

            public string auth_code;

        }
        public class R_Token
        {

            public string access_token;
            /// <summary>
            /// access_token的有效期，秒。当前默认为24小时。
            /// </summary>
            public string expires_in;
            public string remain_refresh_count;
            public string msg;


        }
        /// <summary>
        /// 获取access_token
        /// </summary>
        public static bool Token(P_Token req, ref R_Token resp, ref MsgInfo msgInfo)
        {
            resp = null;
            msgInfo = null;
            LogHelper.Info("dianping", "tuangou", "Token", "");
            TuangouConfig config = new TuangouConfig();


            try
            {
                if (!GetConfig(out config, out msgInfo))
                {
                    LogHelper.Info("dianping", "tuangou", "初始化参数失败1：" + msgInfo.msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "初始化参数失败：" + ex.Message, "");
                return false;
            }

            string url = "https://openapi.dianping.com/router/oauth/token";
            SortedDictionary<string, object> paramap = new SortedDictionary<string, object>();
            paramap.Add("app_key", config.app_key);
            // This call sends app_secret directly and carries no sign, timestamp or session, so it
            // works before any access token is stored.
            paramap.Add("app_secret", config.appSecret);

            paramap.Add("auth_code", req.auth_code);
            paramap.Add("grant_type", "authorization_code");

            string reqstr = MakeRequestString(paramap);

            // Both the app secret and the one-time auth code are masked before logging, and the
            // reply is logged only by length because it carries the token.
            LogHelper.Info("dianping", "tuangou", "Token reqStr：" + MaskSecret(MaskSecret(reqstr, config.appSecret), req.auth_code), "");
            String result = string.Empty;

            try
            {
                result = httpPost(url, reqstr);
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "Token err----" + ex.Message, "");
                msgInfo = ErrorMsg.E1002("MBYZ", "", ex);
                return false;
            }
            LogHelper.Info("dianping", "tuangou", "Token resStr length：" + result.Length, "");

            if (result == "")
            {
                LogHelper.Info("dianping", "tuangou", "resStr 为空", "");

                msgInfo = ErrorMsg.E2002("dianping", "接口调用失败");
                return false;
            }
            JObject jo = null;
            try
            {

                jo = Newtonsoft.Json.Linq.JObject.Parse(result);

            }
            catch (Exception ex)
            {
                String msg = "接口调用失败" + ex.Message;
                LogHelper.Info("dianping", "tuangou", "token 1.3 err----" + msg, "");

                msgInfo = ErrorMsg.E2002("dianping", "接口调用失败");
                return false;
            }
            string code = jo["code"].ToString();
            String remsg = jo["msg"].ToString();
            if (code.Equals("200"))
            {
                resp = new R_Token();

                // access_token and expires_in are read from the top level of the reply, not from a
                // data object as in Prepare. remain_refresh_count and msg are left unset.
                resp.access_token = jo["access_token"].ToString();
                resp.expires_in = jo["expires_in"].ToString();
                LogHelper.Info("dianping", "tuangou", "token 1.4 access_token received", "");
                return true;

            }
            else
            {
                msgInfo = ErrorMsg.E2002("dianping", remsg);
                return false;
            }
        }

        /// <summary>
        /// 保存access_token
        /// </summary>
        public static bool UpdateSession(R_Token req, out MsgInfo msgInfo)
        {
            int i = -1;
            msgInfo = null;

            StringBuilder writeSql = new StringBuilder();
            try
            {
                Object paras = new Object();


                writeSql.Length = 0;
                // The statement has no WHERE clause, so every row of POSDZDPCFG gets the new
                // sessionid, and GetConfig reads it as session for the next signed call. The
                // :sessionid placeholder is bound by name from the anonymous object below.
                writeSql.Append(" UPDATE POSDZDPCFG SET sessionid=:sessionid ");

                paras = new
                {
                    sessionid = req.access_token
                };


                i = DbHelper.InsertOrUpdateSqlWithTran(writeSql.ToString(), paras);

                // Zero affected rows, as with an empty table, is reported as a failure through
                // E2001.
                if (!(i > 0))
                {
                    msgInfo = ErrorMsg.E2001("dianping", "UpdateSession 保存失败！");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("dianping", "UpdateSession", ex);
                return false;
            }

            return true;
        }



        /// <summary>
        /// Consume sends guid as requestid and casherid/cashername as
        /// app_shop_account/app_shop_accountname; receipt_code and count are sent under their own
        /// names.
        /// </summary>
        public class P_Consume : Req_public
        {
            public string requestid;
            public string receipt_code;
            public int count;
            public string open_shop_uuid;
            public string app_shop_account;
            public string app_shop_accountname;

            public string guid;
            public string casherid;
            public string cashername;
        }

        /// <summary>
        /// Filled by deserializing the reply; Consume decides success from code and reports msg on
        /// failure.
        /// </summary>
        public class R_Consume
        {
            public string code;
            public string msg;
            private List<CouponItem> data;

        }

        public static bool Consume(P_Consume req, ref R_Consume resp, ref MsgInfo msgInfo)
        {

            resp = null;
            msgInfo = null;
            LogHelper.Info("dianping", "tuangou", "Consume", "");
            TuangouConfig config = new TuangouConfig();


            try
            {
                if (!GetConfig(out config, out msgInfo))
                {
                    LogHelper.Info("dianping", "tuangou", "初始化参数失败1：" + msgInfo.msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "初始化参数失败：" + ex.Message, "");
                return false;
            }

            // Uses the consume endpoint, with requestid, count and the cashier fields added to the
            // signed parameters.
            string url = "https://openapi.dianping.com/router/tuangou/receipt/consume";
            SortedDictionary<string, object> paramap = new SortedDictionary<string, object>();
            paramap.Add("app_key", config.app_key);
            paramap.Add("timestamp", String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
            paramap.Add("session", config.session);
            paramap.Add("format", "json");
            paramap.Add("v", "1");
            paramap.Add("sign_method", "MD5");

            paramap.Add("receipt_code", req.receipt_code);

            paramap.Add("requestid", req.guid);
            // count is stored as an int and enters both the signed text and the body through its
            // ToString().
            paramap.Add("count", req.count);

            paramap.Add("open_shop_uuid", config.open_shop_uuid);
            paramap.Add("app_shop_account", req.casherid);
            paramap.Add("app_shop_accountname", req.cashername);

            string sign = GenerateSign(paramap, config.appSecret, "MD5");
            paramap.Add("sign", sign);
            string reqstr = MakeRequestString(paramap);

            // As in Prepare, only session is masked, and the full reply is logged after the call.
            LogHelper.Info("dianping", "tuangou", "reqStr：" + MaskSecret(reqstr, config.session), "");
            String result = string.Empty;

            try
            {
                result = httpPost(url, reqstr);
            }
            catch (Exception ex)
            {
                LogHelper.Info("dianping", "tuangou", "consume err----" + ex.Message, "");
                msgInfo = ErrorMsg.E1002("dianping", "tuangou", ex);
                return false;
            }
            LogHelper.Info("dianping", "tuangou", "consume resStr：" + result, "");

            if (result == "")
            {
                LogHelper.Info("dianping", "tuangou", " consume resStr 为空", "");

                msgInfo = ErrorMsg.E2002("dianping", "接口调用失败");
                return false;
            }
            resp = new R_Consume();
            // The whole reply is mapped onto R_Consume, replacing the instance created just
            // before. Success again means code equals the string "200", and any other code returns
            // the service's msg through E2002.
            resp = JsonHelper.FromJson<R_Consume>(result);
            if (resp.code.Equals("200"))
            {
                return true;
            }
            else
            {
                msgInfo = ErrorMsg.E2002("dianping", resp.msg);
                return false;
            }


        }
        #endregion
    }
}
