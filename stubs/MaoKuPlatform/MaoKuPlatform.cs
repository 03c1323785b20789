// Stand-in for the maoku (猫酷) open platform, which can't be reached from here: the coupon, sales-import and
// consumption-notice calls that ThirdPartyInterface's MaoKuProc (Trans) and Cynovia.OpenPlatform.Util's APIClient make. It speaks their protocol: a JSON POST
// with the headers AppID, PublicKey, TimeStamp and Sign, where Sign is the middle 16 characters of
// MD5("{publicKey:P,timeStamp:T,data:BODY,privateKey:K}") with K the private key of that app; it answers
// {Code, Message, Data}, Code 1 on success. It answers from the coupons and sales it holds in its own tables
// (MaoKuPlatform.sql): a used coupon is used, a cancelled one usable again.
// Run: mono MaoKuPlatform.exe [http://127.0.0.1:8094/] [MySQL connection string]
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using StandInHttpServer;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;

namespace MaoKuPlatform
{
    public static class MaoKuPlatformStandIn
    {
        private static string Conn = "Server=127.0.0.1;Port=3306;Database=backend;Uid=backend;Pwd=backend;CharSet=utf8mb4;SslMode=None";

        public static void Main(string[] args)
        {
            if (args.Length > 1) Conn = args[1];
            StandInHttp.Serve(args.Length > 0 ? args[0] : "http://127.0.0.1:8094/", "MaoKuPlatform", Answer);
        }

        private static void Answer(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                using (MySqlConnection db = new MySqlConnection(Conn))
                {
                    db.Open();
                    DataRow app = Rows(db, "select PUBLICKEY,PRIVATEKEY from MKPT_APP where APPID=@a", "a", context.Request.Headers["AppID"]).FirstOrDefault();
                    if (app == null) answer = Fail("AppID无效");
                    else if (app["PUBLICKEY"].ToString() != context.Request.Headers["PublicKey"]) answer = Fail("PublicKey错误");
                    else if (!string.Equals(Sign(app["PUBLICKEY"].ToString(), context.Request.Headers["TimeStamp"], body, app["PRIVATEKEY"].ToString()),
                        context.Request.Headers["Sign"], StringComparison.OrdinalIgnoreCase)) answer = Fail("签名错误");
                    else answer = Dispatch(db, context.Request.Url.AbsolutePath.Trim('/'), JObject.Parse(body));
                }
            }
            catch (Exception ex)
            {
                answer = Fail("系统异常:" + ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Sign(string publicKey, string timeStamp, string data, string privateKey)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes("{publicKey:" + publicKey + ",timeStamp:" + timeStamp + ",data:" + data + ",privateKey:" + privateKey + "}"));
                return BitConverter.ToString(hash).Replace("-", "").Substring(8, 16);
            }
        }

        private static JObject Fail(string message) => new JObject { ["Code"] = 0, ["Message"] = message, ["Data"] = null };

        private static JObject Success(JToken data) => new JObject { ["Code"] = 1, ["Message"] = "成功", ["Data"] = data };

        private static List<DataRow> Rows(MySqlConnection db, string sql, params object[] nameValues)
        {
            using (MySqlCommand cmd = Command(db, sql, nameValues))
            {
                DataTable dt = new DataTable();
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt.Rows.Cast<DataRow>().ToList();
            }
        }

        private static int Execute(MySqlConnection db, string sql, params object[] nameValues)
        {
            using (MySqlCommand cmd = Command(db, sql, nameValues))
                return cmd.ExecuteNonQuery();
        }

        private static MySqlCommand Command(MySqlConnection db, string sql, object[] nameValues)
        {
            MySqlCommand cmd = new MySqlCommand(sql, db);
            for (int i = 0; i < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue("@" + nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Why a coupon can't be used now, or null when it can.</summary>
        private static string Unusable(DataRow coupon)
        {
            if (coupon == null) return "券码不存在";
            if (Convert.ToInt32(coupon["USESTATE"]) == 1) return "该券已使用";
            if (coupon["ENABLETIME"] != DBNull.Value && Convert.ToDateTime(coupon["ENABLETIME"]) > DateTime.Now) return "该券未到使用时间";
            if (coupon["OVERDUETIME"] != DBNull.Value && Convert.ToDateTime(coupon["OVERDUETIME"]) < DateTime.Now) return "该券已过期";
            return null;
        }

        private static DataRow Coupon(MySqlConnection db, string vcode) => Rows(db, "select * from MKPT_COUPON where VCODE=@v", "v", vcode).FirstOrDefault();

        private static JObject Dispatch(MySqlConnection db, string path, JObject req)
        {
            switch (path)
            {
                case "Coupon/Code/v1/Check/ByVCode":
                    {
                        DataRow c = Coupon(db, (string)req["VCode"]);
                        if (c == null) return Fail("券码不存在");
                        return Success(new JObject
                        {
                            ["CouponID"] = Convert.ToInt64(c["COUPONID"] == DBNull.Value ? 0 : c["COUPONID"]),
                            ["CouponName"] = c["COUPONNAME"].ToString(),
                            ["CouponRuleNo"] = c["COUPONRULENO"].ToString(),
                            ["CouponSubtitle"] = c["COUPONSUBTITLE"].ToString(),
                            ["CouponType"] = Convert.ToInt32(c["COUPONTYPE"]),
                            ["UseState"] = Convert.ToInt32(c["USESTATE"]),
                            ["ReduceMoney"] = Convert.ToDouble(c["REDUCEMONEY"])
                        });
                    }
                case "Coupon/Code/v1/Use/ByVCode":
                case "Coupon/Code/v2/BatchUse/ByVCodes/Standard":
                    {
                        List<string> codes = req["UseInfoList"] != null
                            ? req["UseInfoList"].Select(u => (string)u["VCode"]).ToList() : new List<string> { (string)req["VCode"] };
                        foreach (string code in codes)
                        {
                            string reason = Unusable(Coupon(db, code));
                            if (reason != null) return Fail(code + reason);
                        }
                        foreach (string code in codes)
                            Execute(db, "update MKPT_COUPON set USESTATE=1,POSID=@p,TRADESERIALNO=@t,ORDERNO=@o,USETIME=now() where VCODE=@v",
                                "p", (string)req["POSID"], "t", (string)req["TradeSerialNo"], "o", (string)req["OrderNo"], "v", code);
                        JObject data = new JObject();
                        foreach (string name in new[] { "Verification", "McShopID", "CrmShopID", "DevShopID", "POSID", "TradeSerialNo", "OrderNo", "ThirdOperator" })
                            data[name] = req[name];
                        return Success(data);
                    }
                case "Coupon/Code/v2/CancelUse":
                    {
                        JArray results = new JArray();
                        string failed = null;
                        foreach (JToken item in req["CouponInfoList"] ?? new JArray())
                        {
                            DataRow c = Coupon(db, (string)item["VCode"]);
                            string msg = c == null ? "券码不存在" : Convert.ToInt32(c["USESTATE"]) != 1 ? "该券未使用" : null;
                            if (msg == null)
                                Execute(db, "update MKPT_COUPON set USESTATE=0,POSID=null,TRADESERIALNO=null,ORDERNO=null,USETIME=null where VCODE=@v", "v", (string)item["VCode"]);
                            failed = failed ?? (msg == null ? null : item["VCode"] + msg);
                            results.Add(new JObject
                            {
                                ["VCode"] = item["VCode"], ["IsSuccess"] = msg == null, ["Code"] = msg == null ? 1 : 0,
                                ["Msg"] = msg ?? "撤销成功", ["TraceID"] = item["TraceID"]
                            });
                        }
                        JObject answer = Success(new JObject { ["CouponInfoList"] = results });
                        if (failed != null)
                        {
                            answer["Code"] = 0;
                            answer["Message"] = failed;
                        }
                        return answer;
                    }
                case "BI/Event/v1/Data/Import":
                    {
                        if ((int?)req["EventType"] != 401002) return Fail("不支持的事件类型");
                        JObject sale = JObject.Parse(HttpUtility.UrlDecode((string)req["EventData"] ?? "", Encoding.UTF8));
                        string uniqueId = (string)sale["unique_id"];
                        if (string.IsNullOrEmpty(uniqueId)) return Fail("unique_id不能为空");
                        DataRow old = Rows(db, "select TRANSID from MKPT_SALE where UNIQUEID=@u", "u", uniqueId).FirstOrDefault();
                        string transId = old != null ? old["TRANSID"].ToString() : Guid.NewGuid().ToString("N");
                        if (old == null)
                            Execute(db, "insert into MKPT_SALE (TRANSID,UNIQUEID,EVENTDATA,IMPORTTIME) values (@t,@u,@e,now())",
                                "t", transId, "u", uniqueId, "e", sale.ToString(Newtonsoft.Json.Formatting.None));
                        return Success(new JObject { ["transID"] = transId });
                    }
                case "Consume/v2/Data/Inform":
                    {
                        if (Execute(db, "update MKPT_SALE set TRADETIME=@d,PAYAMOUNT=@a,CRMSHOPID=@s where TRANSID=@t",
                            "d", (DateTime?)req["TradeTime"], "a", (double?)req["payAmount"], "s", (string)req["CrmShopID"], "t", (string)req["transID"]) == 0)
                            return Fail("交易不存在");
                        return Success(null);
                    }
                case "Coupon/v1/GetCanUse/ByMallCardNo":
                case "Custom/Coupon/v1/GetCanUseVouchers/ByUser":
                    {
                        if (string.IsNullOrEmpty((string)req["CardNo"]) && string.IsNullOrEmpty((string)req["Mobile"])) return Fail("会员卡号和手机号不能都为空");
                        JArray list = new JArray();
                        foreach (DataRow c in Rows(db, "select * from MKPT_COUPON where (CARDNO=@c or MOBILE=@m) order by VCODE",
                            "c", (string)req["CardNo"], "m", (string)req["Mobile"]).Where(c => Unusable(c) == null))
                        {
                            JObject o = new JObject
                            {
                                ["CouponID"] = c["COUPONID"] == DBNull.Value ? 0 : Convert.ToInt32(c["COUPONID"]),
                                ["CouponName"] = c["COUPONNAME"].ToString(),
                                ["CouponRuleNo"] = c["COUPONRULENO"].ToString(),
                                ["CouponSubtitle"] = c["COUPONSUBTITLE"].ToString(),
                                ["CouponType"] = c["COUPONTYPE"].ToString(),
                                ["VCode"] = c["VCODE"].ToString(),
                                ["ReduceMoney"] = Convert.ToDouble(c["REDUCEMONEY"]),
                                ["Deductible"] = Convert.ToDouble(c["DEDUCTIBLE"]),
                                ["Subsidy"] = Convert.ToDouble(c["SUBSIDY"]),
                                ["SingleCosts"] = Convert.ToDouble(c["SINGLECOSTS"])
                            };
                            if (c["ENABLETIME"] != DBNull.Value) o["EnableTime"] = Convert.ToDateTime(c["ENABLETIME"]);
                            if (c["OVERDUETIME"] != DBNull.Value) o["OverdueTime"] = Convert.ToDateTime(c["OVERDUETIME"]);
                            list.Add(o);
                        }
                        return Success(new JObject { ["Count"] = list.Count, ["CouponInfoList"] = list });
                    }
            }
            return Fail("接口不存在:" + path);
        }
    }
}
