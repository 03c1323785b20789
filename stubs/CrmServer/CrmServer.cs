// Stand-in for the CRM server (CRM 前置机) behind CrmService, which can't be had here. CrmService's
// AppService.submitToServer opens a TCP connection to SKTCRMCFG.URL ("host:port", CRMMode not HTTP) and sends
// "BFCRMXML", a 10-digit header (2-digit verify length, 8-digit xml length), the request XML and the verify code; it
// reads the same frame back. A request root bfcrm_req (zalvivex_req) is answered by bfcrm_resp (zalvivex_resp) with
// success="Y", or "N" with message and fail_type ("session" for an unknown session id, which makes CrmService log in again
// with app 0000). Each app code that CrmService sends is answered from the stand-in's own state, the CRMSTUB_* tables of
// CrmServer.sql (users, members, coupons, coded coupons, gifts, point and full-reduction rules, vouchers bought with
// money and transactions), which a test or a user seeds and which each operation changes as its name says.
// Run: mono CrmServer.exe [127.0.0.1:8092] [MySQL connection string]
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using MySql.Data.MySqlClient;

namespace CrmServer
{
    /// <summary>An answer with success="N", its message and fail_type.</summary>
    public class Refusal : Exception
    {
        public readonly string FailType;
        public Refusal(string message, string failType = "data") : base(message) { FailType = failType; }
    }

    public static class Program
    {
        private const string Flag = "BFCRMXML";
        private const string VerifyCode = "12345678";
        public static string Connection = "Server=127.0.0.1;Port=3306;Database=backend;Uid=backend;Pwd=backend;CharSet=utf8mb4;SslMode=None";

        public static void Main(string[] args)
        {
            string endPoint = args.Length > 0 ? args[0] : "127.0.0.1:8092";
            if (args.Length > 1) Connection = args[1];
            int colon = endPoint.LastIndexOf(':');
            TcpListener listener = new TcpListener(IPAddress.Parse(endPoint.Substring(0, colon)), int.Parse(endPoint.Substring(colon + 1)));
            listener.Start();
            Console.WriteLine("CRM server stand-in on " + endPoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string head = Encoding.ASCII.GetString(Read(stream, 18));
                    if (!head.StartsWith(Flag)) return;
                    // CrmService writes the XML with Encoding.Default and reads the answer as gb2312.
                    string xml = Encoding.Default.GetString(Read(stream, int.Parse(head.Substring(10, 8))));
                    Read(stream, int.Parse(head.Substring(8, 2)));
                    string answer = Answer(xml);
                    Console.WriteLine(xml + Environment.NewLine + answer);
                    byte[] body = Encoding.GetEncoding("gb2312").GetBytes(answer);
                    byte[] frame = Encoding.ASCII.GetBytes(Flag + string.Format("{0:D2}{1:D8}", VerifyCode.Length, body.Length))
                        .Concat(body).Concat(Encoding.ASCII.GetBytes(VerifyCode)).ToArray();
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static byte[] Read(Stream stream, int length)
        {
            byte[] bytes = new byte[length];
            for (int got = 0, n; got < length; got += n)
            {
                if ((n = stream.Read(bytes, got, length - got)) <= 0) throw new EndOfStreamException();
            }
            return bytes;
        }

        /// <summary>The answer document to one request document.</summary>
        public static string Answer(string xml)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(xml);
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "GBK", null));
            XmlElement resp = doc.CreateElement(request.DocumentElement.Name.Replace("_req", "_resp"));
            doc.AppendChild(resp);
            using (Db db = new Db(Connection))
            {
                try
                {
                    new Call(db, request.DocumentElement, resp).Run();
                    db.Commit();
                    resp.SetAttribute("success", "Y");
                }
                catch (Exception e)
                {
                    resp.RemoveAll();
                    resp.SetAttribute("success", "N");
                    Call.Put(resp, "fail_type", e is Refusal r ? r.FailType : "error");
                    Call.Put(resp, "message", e.Message);
                }
            }
            return doc.OuterXml;
        }
    }

    /// <summary>One transaction on the stand-in's tables; what is not committed is rolled back.</summary>
    public class Db : IDisposable
    {
        private readonly MySqlConnection conn;
        private readonly MySqlTransaction tran;

        public Db(string connection)
        {
            conn = new MySqlConnection(connection);
            conn.Open();
            tran = conn.BeginTransaction();
        }

        private MySqlCommand Command(string sql, object[] args)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn, tran);
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        public DataRow[] Rows(string sql, params object[] args)
        {
            DataTable table = new DataTable();
            using (MySqlDataReader reader = Command(sql, args).ExecuteReader()) table.Load(reader);
            return table.Rows.Cast<DataRow>().ToArray();
        }

        public DataRow Row(string sql, params object[] args) => Rows(sql, args).FirstOrDefault();

        public int Exec(string sql, params object[] args) => Command(sql, args).ExecuteNonQuery();

        public long Insert(string sql, params object[] args)
        {
            MySqlCommand cmd = Command(sql, args);
            cmd.ExecuteNonQuery();
            return cmd.LastInsertedId;
        }

        public void Commit() => tran.Commit();

        public void Dispose() => conn.Dispose();
    }

    /// <summary>One request: dispatched by its app code, and by the elements it carries where a code serves two.</summary>
    public partial class Call
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly Db db;
        private readonly XmlElement req, resp;
        /// <summary>The store the session logged in for (app 0000's store).</summary>
        private string store;

        public Call(Db db, XmlElement req, XmlElement resp)
        {
            this.db = db;
            this.req = req;
            this.resp = resp;
        }

        public void Run()
        {
            string app = req.GetAttribute("app");
            if (app == "0000")
            {
                Login();
                return;
            }
            string session = req.HasAttribute("session_id") ? req.GetAttribute("session_id") : req.GetAttribute("sessionId");
            DataRow s = db.Row("SELECT STORE_CODE FROM CRMSTUB_SESSION WHERE SESSION_ID=@0", session);
            if (s == null) throw new Refusal("会话已失效，请重新登录", "session");
            store = s["STORE_CODE"] as string;
            switch (app)
            {
                case "0101": FindMember(); break;
                case "0103": SaveBill(); break;
                case "0104": Perform(Bill(), V("step")); break;
                case "0105": CashCard(); break;
                case "0106": PrepareCashCards(); break;
                case "0107": MemberCoupons(); break;
                case "0108": PrepareVouchers(); break;
                case "0109": Perform(Transaction(V("server_transaction_id")), V("step")); break;
                case "0114": MoneyBoughtVouchers(); break;
                case "0115": WaitCoupons(); break;
                case "0117": MoneyToBuyCent(); break;
                case "0118": MoneyToCent(); break;
                case "0120": BillDecMoney(); break;
                case "0121": AddMember(resp, Member()); break;
                case "0122": if (V("memberid") != null) CentRebate(); else CodedCoupon(); break;
                case "0123": PrepareCodedCoupons(); break;
                case "0133": CancelMoneyToCent(); break;
                case "0140": DiscountCoupon(); break;
                case "0142": CentToCoupon(); break;
                case "0146": MemberCodedCoupons(); break;
                case "0149": OpenCard(); break;
                case "0150": SavedMoneyOfDay(); break;
                case "0151": if (V("memberid_from") != null) MoveStoredValue(); else FinishMember(); break;
                case "0152": MemberGifts(); break;
                case "0153": ExchangeGifts(); break;
                case "0154": GiftCoupon(); break;
                case "0155": PrepareGiftCoupons(); break;
                case "0156": SendMessage(); break;
                case "0157": SaveMoney(); break;
                case "0158": GiftCards(); break;
                case "0401": MemberCouponCount(); break;
                default: throw new Refusal("不支持的交易[" + app + "]");
            }
        }

        #region 请求与应答
        /// <summary>The text of a child element (path) of the request, null when it is missing.</summary>
        private string V(string path) => req.SelectSingleNode(path)?.InnerText;

        private static decimal Num(string text) => string.IsNullOrEmpty(text) ? 0 : decimal.Parse(text, NumberStyles.Any, Inv);

        private static decimal Dec(object value) => value == DBNull.Value ? 0 : Convert.ToDecimal(value);

        private static string Text(object value)
        {
            if (value is decimal d) return d.ToString("0.00##", Inv);
            if (value is DateTime t) return t.ToString("yyyy-MM-dd");
            return Convert.ToString(value, Inv);
        }

        public static XmlElement El(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        /// <summary>Adds a child element with the value; a NULL adds nothing, so CrmService reads its default.</summary>
        public static void Put(XmlElement parent, string name, object value)
        {
            if (value != null && value != DBNull.Value) El(parent, name).InnerText = Text(value);
        }

        private static bool Near(decimal a, decimal b) => Math.Abs(a - b) < 0.005m;
        #endregion

        #region 登录与会员
        private void Login()
        {
            DataRow user = db.Row("SELECT PASSWD FROM CRMSTUB_USER WHERE USER_ID=@0", V("bfcrm_user"));
            if (user == null || (user["PASSWD"] as string ?? "") != (V("password") ?? "")) throw new Refusal("用户名或密码错误", "login");
            string session = Guid.NewGuid().ToString("N");
            db.Exec("INSERT INTO CRMSTUB_SESSION (SESSION_ID, USER_ID, STORE_CODE, POS_ID, LOGIN_TIME) VALUES (@0,@1,@2,@3,NOW())",
                session, V("bfcrm_user"), V("store"), V("machine"));
            Put(resp, "session_id", session);
        }

        /// <summary>The members the request names: member_id, else cond_type/cond_value (flag/track_data), 3 a phone, any other a card code.</summary>
        private DataRow[] Members()
        {
            string id = V("member_id") ?? V("memberid");
            if (id != null) return db.Rows("SELECT * FROM CRMSTUB_MEMBER WHERE MEMBER_ID=@0", Num(id));
            string type = V("cond_type") ?? V("flag"), value = V("cond_value") ?? V("track_data");
            return db.Rows("SELECT * FROM CRMSTUB_MEMBER WHERE " + (type == "3" ? "PHONE" : "CODE") + "=@0 ORDER BY MEMBER_ID", value);
        }

        private DataRow Member()
        {
            return Members().FirstOrDefault() ?? throw new Refusal("会员不存在");
        }

        private DataRow MemberById(object id)
        {
            return db.Row("SELECT * FROM CRMSTUB_MEMBER WHERE MEMBER_ID=@0", id) ?? throw new Refusal("会员[" + id + "]不存在");
        }

        private static void AddMember(XmlElement parent, DataRow m)
        {
            XmlElement e = El(parent, "member");
            e.SetAttribute("id", Text(m["MEMBER_ID"]));
            Put(e, "code", m["CODE"]);
            Put(e, "name", m["NAME"]);
            Put(e, "type_code", m["TYPE_CODE"]);
            Put(e, "type_name", m["TYPE_NAME"]);
            foreach (string permit in new[] { "permit_voucher", "permit_discount", "cumulate_cent", "permit_th" }) Put(e, permit, "Y");
            Put(e, "cent_available", m["CENT"]);
            Put(e, "sex", m["SEX"]);
            Put(e, "yxq", m["DATE_VALID"]);
            Put(e, "phone", m["PHONE"]);
            Put(e, "sfzbh", m["ID_NO"]);
            Put(e, "csrq", m["BIRTHDAY"]);
        }

        // 0101：单个会员（member）与同条件的全部会员（member_list）
        private void FindMember()
        {
            DataRow[] members = Members();
            if (members.Length == 0) throw new Refusal("会员不存在");
            AddMember(resp, members[0]);
            XmlElement list = El(resp, "member_list");
            foreach (DataRow m in members) AddMember(list, m);
        }

        // 0151：完善会员资料（姓名、性别、生日、卡号）
        private void FinishMember()
        {
            DataRow m = MemberById(Num(V("member_id")));
            string card = V("vip_card_code");
            if (!string.IsNullOrEmpty(card) && db.Row("SELECT 1 FROM CRMSTUB_MEMBER WHERE CODE=@0 AND MEMBER_ID<>@1", card, m["MEMBER_ID"]) != null)
                throw new Refusal("卡号[" + card + "]已被其他会员使用");
            db.Exec("UPDATE CRMSTUB_MEMBER SET NAME=COALESCE(NULLIF(@0,''),NAME), SEX=COALESCE(NULLIF(@1,''),SEX), " +
                "BIRTHDAY=COALESCE(NULLIF(@2,''),BIRTHDAY), CODE=COALESCE(NULLIF(@3,''),CODE) WHERE MEMBER_ID=@4",
                V("member_name"), V("gender"), V("birthday"), card, m["MEMBER_ID"]);
        }
        #endregion

        #region 交易
        /// <summary>A transaction row; billId, cashier and account date are taken from the request where it carries them.</summary>
        private long NewTrans(string kind, int status, object memberId, decimal amount = 0, decimal cent = 0, decimal cash = 0, decimal czk = 0,
            object memberId2 = null, object refId = null, string billId = null)
        {
            string cashier = V("cashier") ?? V("operator") ?? V("person_code") ?? V("sky_id") ?? V("bill/cashier");
            string accountDate = V("date_account") ?? V("account_date") ?? V("jzrq") ?? V("bill/date_account");
            return db.Insert("INSERT INTO CRMSTUB_TRANS (KIND, STATUS, STORE_CODE, POS_ID, CASHIER, BILL_ID, ACCOUNT_DATE, MEMBER_ID, MEMBER_ID2, " +
                "AMOUNT, CASH, CZK, CENT, REF_ID, SJ) VALUES (@0,@1,@2,@3,@4,@5,COALESCE(NULLIF(@6,''),CURDATE()),@7,@8,@9,@10,@11,@12,@13,NOW())",
                kind, status, store, V("pos_id"), cashier, billId, accountDate, memberId, memberId2, amount, cash, czk, cent, refId);
        }

        private DataRow Transaction(string id)
        {
            return db.Row("SELECT * FROM CRMSTUB_TRANS WHERE ID=@0", Num(id)) ?? throw new Refusal("交易[" + id + "]不存在");
        }

        private DataRow Bill()
        {
            string id = V("server_bill_id");
            return db.Row("SELECT * FROM CRMSTUB_TRANS WHERE ID=@0 AND KIND='BILL'", Num(id)) ?? throw new Refusal("单据[" + id + "]不存在");
        }

        /// <summary>The amount of the request's server_bill_id when it is a known bill.</summary>
        private decimal? BillAmount()
        {
            DataRow bill = db.Row("SELECT AMOUNT FROM CRMSTUB_TRANS WHERE ID=@0 AND KIND='BILL'", Num(V("server_bill_id")));
            return bill == null ? (decimal?)null : Dec(bill["AMOUNT"]);
        }

        // 0104/0109：确认（confirm）或撤销（cancel）一笔交易；已确认的撤销时收回它的结果
        private void Perform(DataRow t, string step)
        {
            int before = Convert.ToInt32(t["STATUS"]);
            string total = V("total_amount");
            if (total != null && !Near(Num(total), Dec(t["AMOUNT"]))) throw new Refusal("交易金额[" + total + "]与交易[" + t["ID"] + "]不符");
            if (step == "confirm")
            {
                if (before == 2) throw new Refusal("交易[" + t["ID"] + "]已撤销");
                if (before == 0) Effect(t, 1);
                if ((string)t["KIND"] == "BILL") Put(resp, "cent_gain", t["CENT"]);
            }
            else if (step == "cancel")
            {
                if (before == 1) Effect(t, -1);
                if (before == 0 && ((string)t["KIND"] == "GIFTCOUPON" || (string)t["KIND"] == "PAYCODED"))
                    db.Exec("UPDATE CRMSTUB_CODEDCOUPON SET STATUS=0 WHERE CODE IN (SELECT CODE FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID=@0)", t["ID"]);
            }
            else if (step == "prepare")
            {
                // 0104 预结算（PrepareCheckOutRSaleBill）：答单据的积分，不改变状态
                Put(resp, "cent_gain", t["CENT"]);
                return;
            }
            else
            {
                throw new Refusal("操作步骤[" + step + "]无效");
            }
            db.Exec("UPDATE CRMSTUB_TRANS SET STATUS=@0 WHERE ID=@1", step == "confirm" ? 1 : 2, t["ID"]);
            Put(resp, "status_before_perform", before);
        }

        /// <summary>What confirming a transaction does to the state (sign 1), or takes back (sign -1).</summary>
        private void Effect(DataRow t, int sign)
        {
            string kind = (string)t["KIND"];
            if (kind == "BILL")
            {
                db.Exec("UPDATE CRMSTUB_MEMBER SET CENT=CENT+@0 WHERE MEMBER_ID=@1", sign * Dec(t["CENT"]), t["MEMBER_ID"]);
                db.Exec("UPDATE CRMSTUB_CODEDCOUPON SET STATUS=@0 WHERE CODE IN (SELECT I.CODE FROM CRMSTUB_TRANS_ITEM I, CRMSTUB_TRANS T " +
                    "WHERE I.TRANS_ID=T.ID AND T.KIND='DISCCODED' AND T.REF_ID=@1)", sign > 0 ? 2 : 0, t["ID"]);
            }
            else if (kind == "PAYVOUCHER" || kind == "VOUCHER2CASH")
            {
                foreach (DataRow item in db.Rows("SELECT * FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID=@0", t["ID"]))
                {
                    decimal amount = sign * Dec(item["AMOUNT"]);
                    if (db.Exec("UPDATE CRMSTUB_COUPON SET BALANCE=BALANCE-@0 WHERE MEMBER_ID=@1 AND VOUCHER_ID=@2 AND BALANCE>=@0",
                            amount, item["MEMBER_ID"], item["VOUCHER_ID"]) != 1)
                        throw new Refusal("会员[" + item["MEMBER_ID"] + "]的券[" + item["VOUCHER_ID"] + "]余额不足");
                    if (kind == "VOUCHER2CASH")
                        db.Exec("UPDATE CRMSTUB_M2V SET STATUS=@0 WHERE MEMBER_ID=@1 AND VOUCHER_ID=@2 AND PROMOTION_ID=@3",
                            sign > 0 ? 1 : 0, item["MEMBER_ID"], item["VOUCHER_ID"], t["REF_ID"]);
                }
            }
            else if (kind == "PAYCZK")
            {
                foreach (DataRow item in db.Rows("SELECT * FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID=@0", t["ID"]))
                {
                    decimal amount = sign * Dec(item["AMOUNT"]);
                    if (db.Exec("UPDATE CRMSTUB_MEMBER SET BALANCE=BALANCE-@0 WHERE MEMBER_ID=@1 AND BALANCE>=@0", amount, item["MEMBER_ID"]) != 1)
                        throw new Refusal("储值卡[" + item["MEMBER_ID"] + "]余额不足");
                }
            }
            else if (kind == "GIFTCOUPON" || kind == "PAYCODED")
            {
                db.Exec("UPDATE CRMSTUB_CODEDCOUPON SET STATUS=@0 WHERE CODE IN (SELECT CODE FROM CRMSTUB_TRANS_ITEM WHERE TRANS_ID=@1)",
                    sign > 0 ? 2 : 0, t["ID"]);
            }
        }
        #endregion

        #region 优惠券、编码券
        private DataRow[] Coupons(object memberId)
        {
            return db.Rows("SELECT * FROM CRMSTUB_COUPON WHERE MEMBER_ID=@0 AND BALANCE>0 AND (DATE_VALID IS NULL OR DATE_VALID>=CURDATE()) " +
                "ORDER BY VOUCHER_ID", memberId);
        }

        /// <summary>What a coupon of this balance may pay: no more than coupon_money (when given) nor the known bill.</summary>
        private decimal Payable(decimal balance)
        {
            decimal payable = balance;
            decimal money = Num(V("coupon_money"));
            if (money > 0) payable = Math.Min(payable, money);
            return Math.Min(payable, BillAmount() ?? payable);
        }

        // 0107：会员的券（结算时 server_bill_id > 0，另给可付金额）
        private void MemberCoupons()
        {
            DataRow m = Member();
            Put(resp, "member_id", m["MEMBER_ID"]);
            Put(resp, "member_code", m["CODE"]);
            DataRow[] coupons = Coupons(m["MEMBER_ID"]);
            XmlElement list = El(resp, "voucher_list");
            foreach (DataRow c in coupons)
            {
                XmlElement v = El(list, "voucher");
                v.SetAttribute("id", Text(c["VOUCHER_ID"]));
                v.SetAttribute("date_valid", Text(c["DATE_VALID"]));
                Put(v, "name", c["NAME"]);
                Put(v, "balance", c["BALANCE"]);
            }
            if (Num(V("server_bill_id")) > 0)
            {
                XmlElement payable = El(resp, "payable_voucher_list");
                decimal all = 0;
                foreach (DataRow c in coupons)
                {
                    XmlElement v = El(payable, "voucher");
                    v.SetAttribute("id", Text(c["VOUCHER_ID"]));
                    Put(v, "name", c["NAME"]);
                    decimal pay = Payable(Dec(c["BALANCE"]));
                    Put(v, "payable", pay);
                    all += pay;
                }
                Put(resp, "payable_all_member", Math.Min(all, BillAmount() ?? all));
            }
        }

        // 0115：会员的在途券（待发券累计金额）
        private void WaitCoupons()
        {
            DataRow m = Member();
            Put(resp, "member_id", m["MEMBER_ID"]);
            Put(resp, "member_code", m["CODE"]);
            XmlElement list = El(resp, "amount_list_waiting_grant_voucher");
            foreach (DataRow w in db.Rows("SELECT * FROM CRMSTUB_WAITCOUPON WHERE MEMBER_ID=@0", m["MEMBER_ID"]))
            {
                XmlElement item = El(list, "item");
                Put(item, "add_up_type", w["ADD_UP_TYPE"]);
                Put(item, "voucher", w["VOUCHER"]);
                Put(item, "promotion", w["PROMOTION"]);
                Put(item, "grant_rule", w["GRANT_RULE"]);
                Put(item, "amount", w["AMOUNT"]);
            }
        }

        /// <summary>A coded coupon that can be used (unused, within its dates, of the department when it names one).</summary>
        private DataRow UsableCoded(string code, string dept = null)
        {
            DataRow c = db.Row("SELECT *, (BEGIN_DATE IS NULL OR BEGIN_DATE<=CURDATE()) AND (DATE_VALID IS NULL OR DATE_VALID>=CURDATE()) AS IN_DATE " +
                "FROM CRMSTUB_CODEDCOUPON WHERE CODE=@0", code) ?? throw new Refusal("券号[" + code + "]不存在");
            if (Convert.ToInt32(c["STATUS"]) != 0) throw new Refusal("券[" + code + "]已使用");
            if (Convert.ToInt32(c["IN_DATE"]) == 0) throw new Refusal("券[" + code + "]不在有效期内");
            string couponDept = c["DEPT_CODE"] as string;
            if (dept != null && !string.IsNullOrEmpty(couponDept) && couponDept != dept) throw new Refusal("券[" + code + "]不能在部门[" + dept + "]使用");
            return c;
        }

        // 0122（带 code）：不记名编码券
        private void CodedCoupon()
        {
            DataRow c = UsableCoded(V("code"));
            decimal pay = Payable(Dec(c["BALANCE"]));
            Put(resp, "voucher_id", c["VOUCHER_ID"]);
            Put(resp, "code_coupon_id", c["CODE_COUPON_ID"]);
            Put(resp, "coupon_code", c["CODE"]);
            Put(resp, "code_coupon_name", c["NAME"]);
            Put(resp, "valid_date", c["DATE_VALID"]);
            Put(resp, "balance", c["BALANCE"]);
            Put(resp, "payable", pay);
            Put(resp, "limit_number", c["LIMIT_NUMBER"]);
            Put(resp, "member_id", c["MEMBER_ID"]);
            Put(resp, "payable_all_member", pay);
        }

        // 0123：编码券支付预处理（code_list/item 的 code 与 amount，不超过券的可付金额），确认（0109）时记为已使用
        private void PrepareCodedCoupons()
        {
            long id = NewTrans("PAYCODED", 0, null, billId: V("server_bill_id"));
            decimal total = 0;
            foreach (XmlElement item in req.SelectNodes("code_list/item"))
            {
                string code = item.SelectSingleNode("code")?.InnerText;
                decimal amount = Num(item.SelectSingleNode("amount")?.InnerText), payable = Payable(Dec(UsableCoded(code)["BALANCE"]));
                if (amount <= 0 || amount > payable) throw new Refusal("券[" + code + "]可付" + Text(payable) + "，不能付" + Text(amount));
                db.Exec("UPDATE CRMSTUB_CODEDCOUPON SET STATUS=1 WHERE CODE=@0", code);
                db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, CODE, AMOUNT) VALUES (@0,@1,@2,@3)", id, item.GetAttribute("inx"), code, amount);
                total += amount;
            }
            if (total == 0) throw new Refusal("券列表为空");
            db.Exec("UPDATE CRMSTUB_TRANS SET AMOUNT=@0 WHERE ID=@1", total, id);
            Put(resp, "server_transaction_id", id);
        }

        // 0146：会员名下可用的编码券
        private void MemberCodedCoupons()
        {
            DataRow m = Member();
            Put(resp, "member_id", m["MEMBER_ID"]);
            Put(resp, "member_code", m["CODE"]);
            XmlElement codes = El(resp, "voucher_code_list"), payables = El(resp, "payable_voucher_list");
            decimal all = 0;
            foreach (DataRow c in db.Rows("SELECT * FROM CRMSTUB_CODEDCOUPON WHERE MEMBER_ID=@0 AND STATUS=0 AND RATE=0 " +
                "AND (BEGIN_DATE IS NULL OR BEGIN_DATE<=CURDATE()) AND (DATE_VALID IS NULL OR DATE_VALID>=CURDATE()) ORDER BY CODE", m["MEMBER_ID"]))
            {
                decimal pay = Payable(Dec(c["BALANCE"]));
                XmlElement item = El(codes, "item");
                item.SetAttribute("code", (string)c["CODE"]);
                Put(item, "voucher_id", c["VOUCHER_ID"]);
                Put(item, "code_coupon_id", c["CODE_COUPON_ID"]);
                Put(item, "code_coupon_name", c["NAME"]);
                Put(item, "valid_date", c["DATE_VALID"]);
                Put(item, "balance", c["BALANCE"]);
                Put(item, "payable", pay);
                Put(item, "limit_number", c["LIMIT_NUMBER"]);
                XmlElement limit = El(payables, "item");
                limit.SetAttribute("voucher_id", Text(c["VOUCHER_ID"]));
                limit.SetAttribute("code_coupon_id", Text(c["CODE_COUPON_ID"]));
                Put(limit, "code_coupon_name", c["NAME"]);
                Put(limit, "payable", pay);
                Put(limit, "limit_number", c["LIMIT_NUMBER"]);
                all += pay;
            }
            Put(resp, "payable_all_member", Math.Min(all, BillAmount() ?? all));
        }

        // 0140：折扣券与它打折的商品
        private void DiscountCoupon()
        {
            string code = V("voucher_code");
            DataRow c = UsableCoded(code);
            if (Dec(c["RATE"]) <= 0) throw new Refusal("券[" + code + "]不是折扣券");
            XmlElement v = El(resp, "voucher");
            v.SetAttribute("id", Text(c["VOUCHER_ID"]));
            v.SetAttribute("code", code);
            v.SetAttribute("name", Text(c["NAME"]));
            v.SetAttribute("begin_date", Text(c["BEGIN_DATE"]));
            v.SetAttribute("end_date", Text(c["DATE_VALID"]));
            XmlElement list = El(resp, "article_list");
            string dept = c["DEPT_CODE"] as string;
            foreach (XmlElement a in req.SelectNodes("article_list/article"))
            {
                if (!string.IsNullOrEmpty(dept) && a.SelectSingleNode("dept_sale")?.InnerText != dept) continue;
                XmlElement item = El(list, "article");
                item.SetAttribute("inx", a.GetAttribute("inx"));
                Put(item, "rate_discount", c["RATE"]);
                Put(item, "zkjd", c["ZKJD"]);
                Put(item, "discount_bill_id", c["CODE_COUPON_ID"]);
            }
            if (!list.HasChildNodes) throw new Refusal("本单没有可用券[" + code + "]的商品");
        }

        // 0108：券支付（type pay）或钱买券回收（type voucher2cash）的预处理，确认时扣券
        private void PrepareVouchers()
        {
            bool recycle = V("type") == "voucher2cash";
            long id = NewTrans(recycle ? "VOUCHER2CASH" : "PAYVOUCHER", 0, null, refId: recycle ? V("promotion_id") : null,
                billId: recycle ? V("bill/bill_id") : V("server_bill_id"));
            decimal total = 0;
            int inx = 0;
            foreach (XmlElement card in req.SelectNodes("card_list/card"))
            {
                foreach (XmlElement voucher in card.SelectNodes("voucher_list/voucher"))
                {
                    decimal amount = Num(voucher.SelectSingleNode("amount")?.InnerText);
                    DataRow c = db.Row("SELECT BALANCE FROM CRMSTUB_COUPON WHERE MEMBER_ID=@0 AND VOUCHER_ID=@1",
                        card.GetAttribute("member_id"), voucher.GetAttribute("id"));
                    if (c == null || Dec(c["BALANCE"]) < amount)
                        throw new Refusal("会员[" + card.GetAttribute("member_id") + "]的券[" + voucher.GetAttribute("id") + "]余额不足");
                    db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, MEMBER_ID, VOUCHER_ID, AMOUNT) VALUES (@0,@1,@2,@3,@4)",
                        id, ++inx, card.GetAttribute("member_id"), voucher.GetAttribute("id"), amount);
                    total += amount;
                }
            }
            if (inx == 0) throw new Refusal("券列表为空");
            db.Exec("UPDATE CRMSTUB_TRANS SET AMOUNT=@0 WHERE ID=@1", total, id);
            Put(resp, "server_transaction_id", id);
        }

        // 0106：储值卡消费预处理（card_list/card 的 member_id 与 amount），确认（0109）时扣储值余额
        private void PrepareCashCards()
        {
            long id = NewTrans("PAYCZK", 0, null, billId: V("server_bill_id") ?? V("bill_id"));
            decimal total = 0;
            int inx = 0;
            foreach (XmlElement card in req.SelectNodes("card_list/card"))
            {
                decimal amount = Num(card.SelectSingleNode("amount")?.InnerText);
                DataRow m = db.Row("SELECT BALANCE FROM CRMSTUB_MEMBER WHERE MEMBER_ID=@0", card.GetAttribute("member_id"));
                if (m == null || Dec(m["BALANCE"]) < amount) throw new Refusal("储值卡[" + card.GetAttribute("member_id") + "]余额不足");
                db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, MEMBER_ID, AMOUNT) VALUES (@0,@1,@2,@3)", id, ++inx, card.GetAttribute("member_id"), amount);
                total += amount;
            }
            if (inx == 0) throw new Refusal("储值卡列表为空");
            db.Exec("UPDATE CRMSTUB_TRANS SET AMOUNT=@0, CZK=@0 WHERE ID=@1", total, id);
            Put(resp, "server_transaction_id", id);
        }

        // 0114：用钱买的券（按卡 track_data，或按原单 pos_id/bill_id）
        private void MoneyBoughtVouchers()
        {
            string track = V("track_data");
            DataRow[] rows = db.Rows("SELECT B.*, M.CODE, C.NAME, C.BALANCE, C.DATE_VALID FROM CRMSTUB_M2V B " +
                "JOIN CRMSTUB_MEMBER M ON M.MEMBER_ID=B.MEMBER_ID LEFT JOIN CRMSTUB_COUPON C ON C.MEMBER_ID=B.MEMBER_ID AND C.VOUCHER_ID=B.VOUCHER_ID " +
                "WHERE B.STATUS=0 AND " + (track != null ? "M.CODE=@0" : "B.POS_ID=@1 AND B.BILL_ID=@2") + " ORDER BY B.VOUCHER_ID",
                track, V("pos_id"), Num(V("bill_id")));
            if (rows.Length == 0) throw new Refusal("没有用钱买的券");
            Put(resp, "member_id", rows[0]["MEMBER_ID"]);
            Put(resp, "member_code", rows[0]["CODE"]);
            Put(resp, "promotion_id", rows[0]["PROMOTION_ID"]);
            Put(resp, "promotion_name", rows[0]["PROMOTION_NAME"]);
            XmlElement list = El(resp, "voucher_list");
            foreach (DataRow r in rows)
            {
                XmlElement v = El(list, "voucher");
                v.SetAttribute("id", Text(r["VOUCHER_ID"]));
                v.SetAttribute("date_valid", Text(r["DATE_VALID"]));
                Put(v, "name", r["NAME"]);
                Put(v, "cash_to_voucher", r["CASH_TO_VOUCHER"]);
                Put(v, "balance", r["BALANCE"]);
            }
        }
        #endregion

        #region 积分
        private DataRow Rule(string kind)
        {
            return db.Row("SELECT * FROM CRMSTUB_CENTRULE WHERE STORE_CODE=@0 AND KIND=@1", store, kind)
                ?? throw new Refusal("门店[" + store + "]没有" + kind + "积分规则");
        }

        private void TakeCent(DataRow m, decimal cent)
        {
            if (Dec(m["CENT"]) < cent) throw new Refusal("会员积分不足");
            db.Exec("UPDATE CRMSTUB_MEMBER SET CENT=CENT-@0 WHERE MEMBER_ID=@1", cent, m["MEMBER_ID"]);
        }

        // 0117：买回 thjf 积分要付的钱，和会员的储值余额
        private void MoneyToBuyCent()
        {
            DataRow m = Member();
            Put(resp, "buy_money", Num(V("thjf")) * Dec(Rule("BUYCENT")["RATE"]));
            Put(El(resp, "member"), "czkye", m["BALANCE"]);
        }

        // 0118：用现金、储值、券买积分
        private void MoneyToCent()
        {
            DataRow m = Member();
            decimal cent = Num(V("thjf")), cash = Num(V("xj")), czk = Num(V("czkje")), paid = cash + czk + Num(V("yhqje"));
            decimal need = cent * Dec(Rule("BUYCENT")["RATE"]);
            if (paid < need - 0.005m) throw new Refusal("买" + Text(cent) + "积分需付" + Text(need) + "，只付了" + Text(paid));
            if (czk > Dec(m["BALANCE"])) throw new Refusal("储值余额不足");
            db.Exec("UPDATE CRMSTUB_MEMBER SET CENT=CENT+@0, BALANCE=BALANCE-@1 WHERE MEMBER_ID=@2", cent, czk, m["MEMBER_ID"]);
            Put(resp, "jlbh", NewTrans("MONEY2CENT", 1, m["MEMBER_ID"], paid, cent, cash, czk, billId: V("bill_id_old")));
        }

        // 0133：钱买分冲正：收回积分，退回储值，答应退的现金
        private void CancelMoneyToCent()
        {
            DataRow t = db.Row("SELECT * FROM CRMSTUB_TRANS WHERE ID=@0 AND KIND='MONEY2CENT'", Num(V("jlbh")))
                ?? throw new Refusal("钱买分记录[" + V("jlbh") + "]不存在");
            if (Convert.ToInt32(t["STATUS"]) == 2) throw new Refusal("钱买分记录[" + t["ID"] + "]已冲正");
            if (!Near(Num(V("total_amount")), Dec(t["AMOUNT"]))) throw new Refusal("金额与原记录[" + Text(t["AMOUNT"]) + "]不符");
            DataRow m = MemberById(t["MEMBER_ID"]);
            TakeCent(m, Dec(t["CENT"]));
            db.Exec("UPDATE CRMSTUB_MEMBER SET BALANCE=BALANCE+@0 WHERE MEMBER_ID=@1", t["CZK"], m["MEMBER_ID"]);
            db.Exec("UPDATE CRMSTUB_TRANS SET STATUS=2 WHERE ID=@0", t["ID"]);
            Put(resp, "jlbh", NewTrans("CANCELM2C", 1, m["MEMBER_ID"], Dec(t["AMOUNT"]), Dec(t["CENT"]), Dec(t["CASH"]), Dec(t["CZK"]), refId: t["ID"]));
            Put(resp, "xj", t["CASH"]);
            Put(resp, "member_code", m["CODE"]);
        }

        // 0122（带 memberid）：积分返利，不到下限时 jlbh 为 0
        private void CentRebate()
        {
            DataRow m = Member(), rule = Rule("JFFL");
            decimal cent = Num(V("fljf"));
            if (cent < Dec(rule["MIN_CENT"]))
            {
                Put(resp, "jlbh", 0);
                Put(resp, "jf_used", 0);
                Put(resp, "flje", 0);
                return;
            }
            TakeCent(m, cent);
            decimal money = cent * Dec(rule["RATE"]);
            Put(resp, "jlbh", NewTrans("JFFL", 1, m["MEMBER_ID"], money, cent, money));
            Put(resp, "jf_used", cent);
            Put(resp, "flje", money);
        }

        // 0142：积分换券，券额记入规则的券种
        private void CentToCoupon()
        {
            DataRow m = Member(), rule = Rule("CENT2COUPON");
            decimal cent = Num(V("fljf"));
            if (cent <= 0 || cent < Dec(rule["MIN_CENT"])) throw new Refusal("积分未达到兑换下限" + Text(rule["MIN_CENT"]));
            TakeCent(m, cent);
            decimal money = cent * Dec(rule["RATE"]);
            db.Exec("INSERT INTO CRMSTUB_COUPON (MEMBER_ID, VOUCHER_ID, NAME, BALANCE, DATE_VALID) VALUES (@0,@1,@2,@3,@4) " +
                "ON DUPLICATE KEY UPDATE BALANCE=BALANCE+@3", m["MEMBER_ID"], rule["VOUCHER_ID"], rule["VOUCHER_NAME"], money, rule["DATE_VALID"]);
            NewTrans("CENT2COUPON", 1, m["MEMBER_ID"], money, cent, billId: V("bill_id"));
        }
        #endregion

        #region 礼品、礼品券
        // 0152：本店会员积分够换、还有库存的礼品
        private void MemberGifts()
        {
            DataRow m = Member();
            Put(resp, "valid_points", m["CENT"]);
            XmlElement list = El(resp, "gift_list");
            int inx = 0;
            foreach (DataRow g in db.Rows("SELECT * FROM CRMSTUB_GIFT WHERE STORE_CODE=@3 AND DEC_POINTS<=@0 AND STOCK>0 " +
                "AND (@1='' OR NAME LIKE CONCAT('%',@1,'%')) AND (@2='' OR BARCODE=@2) ORDER BY GIFT_ID", m["CENT"], V("gift_name") ?? "", V("gift_barcode") ?? "", store))
            {
                XmlElement item = El(list, "item");
                item.SetAttribute("inx", (++inx).ToString());
                Put(item, "gift_id", g["GIFT_ID"]);
                Put(item, "gift_name", g["NAME"]);
                Put(item, "dec_points", g["DEC_POINTS"]);
                Put(item, "gift_number", g["STOCK"]);
            }
        }

        // 0153：用积分换礼品
        private void ExchangeGifts()
        {
            DataRow m = Member();
            decimal total = 0;
            foreach (XmlElement item in req.SelectNodes("gift_list/item"))
            {
                string giftId = item.SelectSingleNode("gift_id")?.InnerText;
                int number = (int)Num(item.SelectSingleNode("gift_number")?.InnerText);
                DataRow g = db.Row("SELECT * FROM CRMSTUB_GIFT WHERE GIFT_ID=@0 AND STORE_CODE=@1", Num(giftId), store) ?? throw new Refusal("礼品[" + giftId + "]不存在");
                if (number <= 0 || Convert.ToInt32(g["STOCK"]) < number) throw new Refusal("礼品[" + g["NAME"] + "]库存不足");
                db.Exec("UPDATE CRMSTUB_GIFT SET STOCK=STOCK-@0 WHERE GIFT_ID=@1", number, g["GIFT_ID"]);
                total += number * Dec(g["DEC_POINTS"]);
            }
            if (total == 0) throw new Refusal("礼品列表为空");
            TakeCent(m, total);
            Put(resp, "crm_bill_id", NewTrans("GIFT", 1, m["MEMBER_ID"], 0, total));
            Put(resp, "total_dec_points", total);
            Put(resp, "valid_points", Dec(m["CENT"]) - total);
        }

        // 0154：礼品券查询
        private void GiftCoupon()
        {
            string code = V("code");
            DataRow c = db.Row("SELECT * FROM CRMSTUB_CODEDCOUPON WHERE CODE=@0", code) ?? throw new Refusal("券号[" + code + "]不存在");
            bool canUse = true;
            try { UsableCoded(code, V("dept_code")); } catch (Refusal) { canUse = false; }
            Put(resp, "code", code);
            Put(resp, "code_coupon_id", c["CODE_COUPON_ID"]);
            Put(resp, "coupon_type", c["COUPON_TYPE"]);
            Put(resp, "code_coupon_name", c["NAME"]);
            Put(resp, "valid_date", c["DATE_VALID"]);
            Put(resp, "can_use", canUse ? "Y" : "N");
        }

        // 0155：礼品券预核销，确认（0109）时记为已使用
        private void PrepareGiftCoupons()
        {
            long id = NewTrans("GIFTCOUPON", 0, null, billId: V("bill_id"));
            decimal total = 0;
            foreach (XmlElement item in req.SelectNodes("coupon_list/item"))
            {
                string code = item.SelectSingleNode("code")?.InnerText;
                DataRow c = UsableCoded(code, V("dept_code"));
                db.Exec("UPDATE CRMSTUB_CODEDCOUPON SET STATUS=1 WHERE CODE=@0", code);
                db.Exec("INSERT INTO CRMSTUB_TRANS_ITEM (TRANS_ID, INX, CODE, AMOUNT) VALUES (@0,@1,@2,@3)",
                    id, Num(item.SelectSingleNode("inx")?.InnerText), code, c["BALANCE"]);
                total += Dec(c["BALANCE"]);
            }
            db.Exec("UPDATE CRMSTUB_TRANS SET AMOUNT=@0 WHERE ID=@1", total, id);
            Put(resp, "server_transaction_id", id);
        }
        #endregion

        #region 储值与礼品卡
        // 0105：储值卡（有密码的卡须给对密码）
        private void CashCard()
        {
            DataRow m = Member();
            string password = m["PASSWD"] as string;
            if (!string.IsNullOrEmpty(password) && password != V("member_password")) throw new Refusal("储值卡密码错误");
            Put(resp, "member_id", m["MEMBER_ID"]);
            Put(resp, "member_code", m["CODE"]);
            Put(resp, "balance", m["BALANCE"]);
            Put(resp, "bottom", m["BOTTOM"]);
            Put(resp, "hyktype", m["TYPE_CODE"]);
            Put(resp, "date_valid", m["DATE_VALID"]);
            Put(resp, "permit_th", "Y");
        }

        // 0157：储值存款（ckje 为负时取款），付款合计须等于存款额
        private void SaveMoney()
        {
            DataRow m = Member();
            decimal money = Num(V("ckje")), paid = 0;
            foreach (XmlElement pay in req.SelectNodes("pay_list/pay")) paid += Num(pay.SelectSingleNode("amount")?.InnerText);
            if (!Near(paid, money)) throw new Refusal("付款合计" + Text(paid) + "与存款金额" + Text(money) + "不符");
            decimal balance = Dec(m["BALANCE"]) + money;
            if (balance < 0) throw new Refusal("储值余额不足");
            db.Exec("UPDATE CRMSTUB_MEMBER SET BALANCE=@0 WHERE MEMBER_ID=@1", balance, m["MEMBER_ID"]);
            Put(resp, "jlbh", NewTrans("SAVE", 1, m["MEMBER_ID"], money));
            Put(resp, "ckje", money);
            Put(resp, "ye", balance);
        }

        // 0150：款台收款员某会计日的存款合计
        private void SavedMoneyOfDay()
        {
            DataRow sum = db.Row("SELECT COALESCE(SUM(AMOUNT),0) AS CKJE FROM CRMSTUB_TRANS WHERE KIND='SAVE' AND STATUS=1 AND STORE_CODE=@0 " +
                "AND POS_ID=@1 AND CASHIER=@2 AND ACCOUNT_DATE=@3", store, V("pos_id"), V("cashier"), V("date_account"));
            Put(resp, "ckje", sum["CKJE"]);
        }

        // 0151（带 memberid_from）：储值转储，转出卡的余额全部转入另一张卡
        private void MoveStoredValue()
        {
            DataRow from = MemberById(Num(V("memberid_from"))), to = MemberById(Num(V("memberid_to")));
            if (Convert.ToInt32(from["MEMBER_ID"]) == Convert.ToInt32(to["MEMBER_ID"])) throw new Refusal("转出卡与转入卡相同");
            decimal money = Dec(from["BALANCE"]);
            if (money <= 0) throw new Refusal("转出卡没有余额");
            db.Exec("UPDATE CRMSTUB_MEMBER SET BALANCE=BALANCE-@0 WHERE MEMBER_ID=@1", money, from["MEMBER_ID"]);
            db.Exec("UPDATE CRMSTUB_MEMBER SET BALANCE=BALANCE+@0 WHERE MEMBER_ID=@1", money, to["MEMBER_ID"]);
            NewTrans("DUMP", 1, from["MEMBER_ID"], money, memberId2: to["MEMBER_ID"]);
            Put(resp, "je", money);
        }

        // 0158：礼品卡（按卡号），amount 为本次可付
        private void GiftCards()
        {
            string code = V("req_data");
            DataRow m = db.Row("SELECT * FROM CRMSTUB_MEMBER WHERE CODE=@0", code) ?? throw new Refusal("卡号[" + code + "]不存在");
            XmlElement card = El(El(resp, "gift_card_list"), "card");
            card.SetAttribute("id", Text(m["MEMBER_ID"]));
            Put(card, "code", m["CODE"]);
            Put(card, "balance", m["BALANCE"]);
            Put(card, "amount", Math.Min(Dec(m["BALANCE"]), Num(V("total_amount"))));
            Put(card, "date_valid", m["DATE_VALID"]);
            Put(card, "hyktype", m["TYPE_CODE"]);
        }
        #endregion

        // 0156：短信
        private void SendMessage()
        {
            db.Exec("INSERT INTO CRMSTUB_MESSAGE (STORE_CODE, POS_ID, USER_ID, MESSAGE, SJ) VALUES (@0,@1,@2,@3,NOW())",
                V("store_code"), V("pos_id"), V("user_id"), V("message"));
        }
    }
}
