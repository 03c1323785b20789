// Stand-in for the tax-order platform (中台, dest=BFPLAT) that the order backflow posts to: POS_DDHL of
// cyapi/pos/common and order_ddhl's S_Auto_Order_DDHL, both through PlatformService.Proc.PlatformProc.TaxOrderCreate /
// TaxOrderRefundCreate and CommonService NetUtils.PlatformBase_Util. The real platform can't be had here.
// It takes POST URL?source=APPKEY&dest=BFPLAT&op=OP&verifycode=MD5(secret+body+secret) with the body
// {token, data}, checks source and verifycode against the app key and secret it is given, keeps each order it
// receives in its table TAXORDER_PLATFORM (TaxOrderPlatform.sql) and answers
// {RetCode "0", RetMsg, SubRetCode, SubRetMsg, Data{tradeNo}} with a tradeNo of its own ("TO" + its row id).
// An order posted again gets the tradeNo it got the first time; a refund needs the sale it refunds.
// The same platform protocol (PlatformBase_UtilHT, dest = the row's VAL1) carries order_ddhl's appliance orders to the
// appliance ERP (op BFERP/SaveORDERINFO, POS_INTERFACE row 102; answer Data{XSDDBH[]}) and its promotion orders to
// the promotion service (op BFPLAT.CXSRV.CXRESULT.SAVECX_ORDER, row 101; answer Data{orderno}): rows that point
// here are kept and numbered the same way. The appliance ERP's stock (op BFERP/GetJDSPKC) is answered from its table
// JDERP_KC and a group-buy voucher's goods (op BFPLAT.CXSRV.CXRESULT.GET_TGD) from CX_TGD (OrderQuery.sql); the
// promotion service's calculation (op BFPLAT.CXSRV.CXRESULT.QUERY, PromotionService's PlatformDiscountProc) from the
// goods promotions CX_SPCX and the presale rules CX_YSD of the goods' store (OrderQuery.sql); other lookups
// (BFERP/GetJDSALEDDSQTK) are refused with the reason.
// Run: mono TaxOrderPlatform.exe [http://127.0.0.1:8093/] [APPKEY] [APPSECRET] [connection string]
//   (a store's POS_INTERFACE row id 99 points here with the same app key and secret; README)
using System;
using System.IO;
using System.Net;
using StandInHttpServer;
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;

namespace TaxOrderPlatform
{
    public static class TaxOrderPlatformStandIn
    {
        private const string OpCreate = "BFPLAT.B2CINT.TAXORDER.CREATE";
        private const string OpRefund = "BFPLAT.B2CINT.TAXORDEREFUNDPARTIAL.CREATE";
        private const string OpSaveJD = "BFERP/SaveORDERINFO";
        private const string OpSaveCX = "BFPLAT.CXSRV.CXRESULT.SAVECX_ORDER";
        private const string OpStock = "BFERP/GetJDSPKC";
        private const string OpGroupBuy = "BFPLAT.CXSRV.CXRESULT.GET_TGD";
        private const string OpPromotion = "BFPLAT.CXSRV.CXRESULT.QUERY";

        private static string AppKey = "POSKEY";
        private static string AppSecret = "POSSECRET";
        private static string ConnectionString = "Server=127.0.0.1;Port=3306;Database=backend;Uid=root;SslMode=None;CharSet=utf8mb4";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8093/";
            if (args.Length > 2) { AppKey = args[1]; AppSecret = args[2]; }
            if (args.Length > 3) ConnectionString = args[3];
            StandInHttp.Serve(prefix, "TaxOrderPlatform", Answer);
        }

        private static void Answer(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                answer = Handle(context.Request.QueryString["source"], context.Request.QueryString["op"],
                    context.Request.QueryString["verifycode"], body);
            }
            catch (Exception ex)
            {
                answer = Result("-1", "平台处理异常：" + ex.Message, null);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JObject Handle(string source, string op, string verifycode, string body)
        {
            if (source != AppKey)
                return Result("-1", "应用[" + source + "]不存在", null);
            if (!string.Equals(verifycode, Md5(AppSecret + body + AppSecret), StringComparison.OrdinalIgnoreCase))
                return Result("-1", "verifycode校验失败", null);
            JObject data = JObject.Parse(body)["data"] as JObject;
            if (data == null)
                return Result("-1", "data不能为空", null);
            if (op == OpStock)
                return Stock(data);
            if (op == OpGroupBuy)
                return GroupBuy(data);
            if (op == OpPromotion)
                return Promotion(data);
            if (op.StartsWith("BFERP/Get"))
                return Result("-1", "不支持的操作[" + op + "]", null);
            // Appliance and promotion orders name the order ORDERNO and the store FDBH (promotion: in Cx_OrderModel).
            JObject order = op == OpSaveCX ? data["Cx_OrderModel"] as JObject : data;
            bool erpOrder = op == OpSaveJD || op == OpSaveCX;
            string orderNum = order == null ? null : (string)order[erpOrder ? "ORDERNO" : "orderNum"];
            if (string.IsNullOrEmpty(orderNum))
                return Result("-1", (erpOrder ? "ORDERNO" : "orderNum") + "不能为空", null);
            string refundOrderNum = null;
            if (op == OpRefund)
            {
                refundOrderNum = (string)data["refundOrderNum"];
                if (string.IsNullOrEmpty(refundOrderNum))
                    return Result("-1", "refundOrderNum不能为空", null);
                if (TradeNo(OpCreate, orderNum, null) == null)
                    return Result("-1", "原订单[" + orderNum + "]不存在", null);
            }
            else if (op != OpCreate && !erpOrder)
                return Result("-1", "不支持的操作[" + op + "]", null);

            string tradeNo = TradeNo(op, orderNum, refundOrderNum);
            if (tradeNo == null)
                tradeNo = Keep(op, orderNum, refundOrderNum, (string)order[erpOrder ? "FDBH" : "storeCode"], body);
            if (op == OpSaveJD)
                return Result("0", "成功", new JObject { ["XSDDBH"] = new JArray(tradeNo) });
            if (op == OpSaveCX)
                return Result("0", "成功", new JObject { ["orderno"] = tradeNo });
            return Result("0", "成功", new JObject { ["tradeNo"] = tradeNo });
        }

        /// <summary>家电库存：每个请求的商品（部门、商品、机型、仓库）在销售部门与配送中心的库存，一组返回。</summary>
        private static JObject Stock(JObject data)
        {
            JArray goods = new JArray();
            foreach (JToken item in data["List"] ?? new JArray())
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT XSBMKC, PSZXKC FROM JDERP_KC WHERE BMDM = @BMDM AND SPCODE = @SPCODE AND SPJX = @SPJX"
                        + " AND (@CKDD IS NULL OR CKDD = @CKDD)", conn);
                    cmd.Parameters.AddWithValue("@BMDM", (string)item["BMDM"]);
                    cmd.Parameters.AddWithValue("@SPCODE", (string)item["SPCODE"]);
                    cmd.Parameters.AddWithValue("@SPJX", (int?)item["SPJX"] ?? 0);
                    cmd.Parameters.AddWithValue("@CKDD", (string)item["CKDD"]);
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                            goods.Add(new JObject { ["BMDM"] = item["BMDM"], ["SPCODE"] = item["SPCODE"], ["SPJX"] = item["SPJX"],
                                ["XSBMKC"] = r.GetInt32(0), ["PSZXKC"] = r.GetInt32(1) });
                    }
                }
            }
            return new JObject { ["RetCode"] = "0", ["RetMsg"] = "成功", ["SubRetCode"] = "", ["SubRetMsg"] = "",
                ["Data"] = new JArray(new JObject { ["pageNo"] = 1, ["pageSize"] = goods.Count, ["totalCount"] = goods.Count, ["List"] = goods }) };
        }

        /// <summary>团购单：单号（JLBH）的商品与团购价，没有时拒绝。</summary>
        private static JObject GroupBuy(JObject data)
        {
            JArray goods = new JArray();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("SELECT FDBH, SP_ID, LSDJ, TGDJ, XSSL FROM CX_TGD WHERE JLBH = @JLBH ORDER BY SP_ID", conn);
                cmd.Parameters.AddWithValue("@JLBH", (string)data["JLBH"]);
                using (MySqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        decimal sl = r.GetDecimal(4), tgdj = r.GetDecimal(3), lsdj = r.GetDecimal(2);
                        goods.Add(new JObject { ["FDBH"] = r.GetInt32(0), ["JLBH"] = data["JLBH"], ["SP_ID"] = r.GetInt32(1), ["LSDJ"] = lsdj,
                            ["TGDJ"] = tgdj, ["XSSL"] = sl, ["XSJE"] = tgdj * sl, ["ZKJE"] = (lsdj - tgdj) * sl });
                    }
                }
            }
            if (goods.Count == 0)
                return Result("-1", "团购单[" + data["JLBH"] + "]不存在", null);
            return Result("0", "成功", new JObject { ["goodList"] = goods });
        }

        /// <summary>
        /// 促销计算：送来的每个商品（goodList：inx、goodId、门店 shopId、金额 amount，分）在其门店的促销（CX_SPCX，
        /// 优惠 = 金额 × (1 − ZKL)，分），以及这些商品在门店的预售规则（CX_YSD，SP_ID 为空时为全店；给了 pYSDBH 时只取该单）。
        /// </summary>
        private static JObject Promotion(JObject data)
        {
            JArray goodsDiscounts = new JArray(), dates = new JArray(), rules = new JArray();
            string store = null, ids = "";
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                foreach (JToken goods in data["goodList"] ?? new JArray())
                {
                    store = (string)goods["shopId"];
                    ids += "," + (string)goods["goodId"];
                    JArray details = new JArray();
                    MySqlCommand cmd = new MySqlCommand("SELECT CXDBH, CXDINX, CXFAID, ZKL, CXCONTENT FROM CX_SPCX WHERE FDBH = @FDBH AND SP_ID = @SP_ID ORDER BY CXDBH, CXDINX", conn);
                    cmd.Parameters.AddWithValue("@FDBH", store);
                    cmd.Parameters.AddWithValue("@SP_ID", (string)goods["goodId"]);
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                            details.Add(new JObject { ["cxdbh"] = r.GetInt64(0).ToString(), ["cxhdbh"] = r.GetInt64(0).ToString(), ["cxdInx"] = r.GetInt32(1).ToString(),
                                ["cxfaid"] = r.GetInt64(2).ToString(), ["cxcontent"] = r["CXCONTENT"] as string,
                                ["discountFee"] = Math.Round((long)goods["amount"] * (1 - r.GetDecimal(3)), MidpointRounding.AwayFromZero).ToString("0") });
                    }
                    if (details.Count > 0)
                        goodsDiscounts.Add(new JObject { ["inx"] = goods["inx"], ["discountDetailInfoList"] = details });
                }
                MySqlCommand ysd = new MySqlCommand("SELECT DISTINCT YSDBH, BJ_KDJ, DESCRIPTION, DATE_FORMAT(JZRQ, '%Y-%m-%d') FROM CX_YSD WHERE FDBH = @FDBH"
                    + " AND (SP_ID IS NULL OR FIND_IN_SET(SP_ID, @IDS)) AND (@YSDBH = '' OR YSDBH = @YSDBH) ORDER BY 1, 4", conn);
                ysd.Parameters.AddWithValue("@FDBH", store);
                ysd.Parameters.AddWithValue("@IDS", ids.TrimStart(','));
                ysd.Parameters.AddWithValue("@YSDBH", (string)data["pYSDBH"] ?? "");
                using (MySqlDataReader r = ysd.ExecuteReader())
                {
                    JObject rule = null;
                    while (r.Read())
                    {
                        JObject date = new JObject { ["JLBH"] = r.GetInt64(0), ["JZRQ"] = r.GetString(3) };
                        if (rule == null || (long)rule["YSDBH"] != r.GetInt64(0))
                            rules.Add(rule = new JObject { ["YSDBH"] = r.GetInt64(0), ["BJ_KDJ"] = r.GetInt32(1), ["description"] = r["DESCRIPTION"] as string,
                                ["CXYSD_JZRQInfoList"] = new JArray() });
                        dates.Add(date);
                        ((JArray)rule["CXYSD_JZRQInfoList"]).Add(date);
                    }
                }
            }
            return Result("0", "成功", new JObject { ["goodDiscountDetailInfoList"] = goodsDiscounts,
                ["CXYSD_JZRQInfo"] = new JObject { ["CXYSD_JZRQInfoList"] = dates }, ["CXYSDExtInfoList"] = rules });
        }

        /// <summary>The tradeNo that an order already got, or null.</summary>
        private static string TradeNo(string op, string orderNum, string refundOrderNum)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("SELECT TRADENO FROM TAXORDER_PLATFORM WHERE APPKEY = @APPKEY AND OP = @OP"
                    + " AND ORDERNUM = @ORDERNUM AND (@REFUNDORDERNUM IS NULL OR REFUNDORDERNUM = @REFUNDORDERNUM) ORDER BY ID LIMIT 1", conn);
                cmd.Parameters.AddWithValue("@APPKEY", AppKey);
                cmd.Parameters.AddWithValue("@OP", op);
                cmd.Parameters.AddWithValue("@ORDERNUM", orderNum);
                cmd.Parameters.AddWithValue("@REFUNDORDERNUM", refundOrderNum);
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>Keeps the order and gives it the platform's own tradeNo.</summary>
        private static string Keep(string op, string orderNum, string refundOrderNum, string storeCode, string body)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("INSERT INTO TAXORDER_PLATFORM (APPKEY, OP, ORDERNUM, REFUNDORDERNUM, STORECODE, BODY, CREATED)"
                    + " VALUES (@APPKEY, @OP, @ORDERNUM, @REFUNDORDERNUM, @STORECODE, @BODY, NOW())", conn);
                cmd.Parameters.AddWithValue("@APPKEY", AppKey);
                cmd.Parameters.AddWithValue("@OP", op);
                cmd.Parameters.AddWithValue("@ORDERNUM", orderNum);
                cmd.Parameters.AddWithValue("@REFUNDORDERNUM", refundOrderNum);
                cmd.Parameters.AddWithValue("@STORECODE", storeCode);
                cmd.Parameters.AddWithValue("@BODY", body);
                cmd.ExecuteNonQuery();
                long id = cmd.LastInsertedId;
                string tradeNo = "TO" + id.ToString("D10");
                cmd = new MySqlCommand("UPDATE TAXORDER_PLATFORM SET TRADENO = @TRADENO WHERE ID = @ID", conn);
                cmd.Parameters.AddWithValue("@TRADENO", tradeNo);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.ExecuteNonQuery();
                return tradeNo;
            }
        }

        private static JObject Result(string retCode, string retMsg, JObject data)
        {
            return new JObject { ["RetCode"] = retCode, ["RetMsg"] = retMsg, ["SubRetCode"] = "", ["SubRetMsg"] = "", ["Data"] = data };
        }

        private static string Md5(string source)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(source)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
