/*
 * Drives the partner routes over HTTP the way a till does, and checks both the JSON answers and
 * the rows they leave behind. Each test opens a Shop and seeds rows keyed on its Id or Till. It
 * then calls the routes in the order the exchange needs: use before cancel, sale before refund,
 * authorise before save. Finally it deletes its rows. Rows turns a query's first column into one
 * comma-joined string so several rows can be checked in one assertion. Get builds the same signed
 * form for the GET actions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Http;
using CommonService.PubData;
using CommonService.Utils.Crypto;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The partner interfaces posted to the started site as a till does: cyapi/pos/interface, zalbevo/pos/maoku (the maoku
    /// platform's replacement on 127.0.0.1:8094), cyapi/pos/mbyz (the 墨博云舟 replacement in stubs/CYInterface_MBYZ) and
    /// cyapi/pos/savetowechatcards (the WeChat API's replacement on 127.0.0.1:8095).
    /// </summary>
    public class PartnerInterfaceTests
    {
        /// <summary>thirdPay 收到的是 CYInterface_Request，按 InterfaceId 分派；ztf 等路由把参数错误照常报给收银机。</summary>
        [Fact]
        public void ThirdPayDispatchesByInterfaceIdAndParameterErrorsReachTheTill()
        {
            using (var shop = new Shop())
            {
                // InterfaceId 2 gets Code -1 and the unsupported-interface message, while 9 gets
                // its own unavailability message, so the dispatch tells these ids apart.
                JObject res = shop.Post("cyapi/pos/interface/thirdPay", new { InterfaceId = "2", TradeType = "1", Sktno = shop.Till });
                Assert.Equal("-1", (string)res["Code"]);
                Assert.Contains("暂不支持此接口", (string)res["Msg"]);
                res = shop.Post("cyapi/pos/interface/thirdPay", new { InterfaceId = "9", TradeType = "1", Sktno = shop.Till });
                Assert.Equal("U付平台接口不可用", (string)res["Msg"]);

                foreach (string route in new[] { "ztf", "hdcheckcard", "FJCZK" })
                {
                    // The static Post gets "wrong" as its last argument. Each of the three routes
                    // must answer Code -1 with the E1005 message.
                    res = Shop.Post("cyapi/pos/interface/" + route, new { InterfaceId = "814" }, shop.SysKey, "wrong");
                    Assert.Equal("-1", (string)res["Code"]);
                    Assert.Equal(ErrorMsg.E1005().msg, (string)res["Msg"]);
                }
            }
        }

        /// <summary>
        /// 猫酷券核销两张：各写一行付款明细（SKJE 为券的减免金额），平台上券变为已用，再用被拒；两张一起退券：各写一行
        /// ORDERNO "0" 的退券明细并回写 STATUS 3，券重新可用。缺 VCode 时是代码自己的提示。
        /// </summary>
        [Fact]
        public void MaokuCouponsAreUsedOnceAndCancelledTogether()
        {
            using (var shop = new Shop())
            {
                // INSERT IGNORE returns 1 only when the config row was new. cfg keeps that count,
                // so the finally block removes the config only if this test added it and leaves an
                // existing one in place.
                int cfg = shop.Db.ExecuteNonQuery("INSERT IGNORE INTO POSMAOKUCFG (appID, publicKey, privateKey, apiUrl) VALUES (:APPID, :PUB, :PRI, :URL)",
                    new { APPID = Setting("appID"), PUB = Setting("publicKey"), PRI = Setting("privateKey"), URL = Setting("apiUrl") });
                // Two coupons worth 20 and 10, with CARDNO set to the till, so later queries and
                // the cleanup find them through :SKTNO.
                shop.Sql("INSERT INTO MKPT_COUPON (VCODE, COUPONNAME, REDUCEMONEY, CARDNO) VALUES (CONCAT('A', :ID), '满100减20', 20, :SKTNO), (CONCAT('B', :ID), '10元券', 10, :SKTNO)");
                try
                {
                    foreach (string c in new[] { "A", "B" })
                    {
                        // Each use sends its own guid, and both must succeed before the reuse
                        // below is tried.
                        JObject used = shop.Post("zalbevo/pos/maoku/processVoucher", new { VCode = c + shop.Id, BMDM = "B01", Verification = 1, POSID = shop.Till, TradeSerialNo = "1", OrderNo = "O" + shop.Id, guid = c + "G" + shop.Id });
                        Assert.Equal("0", (string)used["Code"]);
                    }
                    // Coupon A again, under a fresh guid, is refused as already used.
                    JObject res = shop.Post("zalbevo/pos/maoku/processVoucher", new { VCode = "A" + shop.Id, Verification = 1, POSID = shop.Till, TradeSerialNo = "1", OrderNo = "O" + shop.Id, guid = "X" + shop.Id });
                    Assert.Equal("该优惠券已使用", (string)res["Msg"]);
                    res = shop.Post("zalbevo/pos/maoku/processVoucher", new { Verification = 1, POSID = shop.Till, TradeSerialNo = "2", OrderNo = "O" + shop.Id, guid = "Y" + shop.Id });
                    Assert.Equal("VCode数据缺失", (string)res["Msg"]);
                    // Exactly two paid rows of LX 14, ordered by KH, hold the reduce money 20 and
                    // 10. The two refused calls added none.
                    Assert.Equal("20,10", Rows(shop, "SELECT SKJE FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO AND STATUS = 1 AND LX = 14 ORDER BY KH"));
                    // Both coupons are marked used (1).
                    Assert.Equal("1,1", Rows(shop, "SELECT USESTATE FROM MKPT_COUPON WHERE CARDNO = :SKTNO ORDER BY VCODE"));
                    // With both coupons used, the till's card has nothing left to offer for an
                    // amount of 100.
                    res = shop.Post("zalbevo/pos/maoku/GetCanUseVouchersByUser", new { McShopID = "0", CrmShopID = "0", CardNo = shop.Till, Mobile = "", Amount = 100 });
                    Assert.Empty(res["Data"]["CouponInfoList"]);

                    // Both coupons go back in one call, each with its own TraceID, under the
                    // TradeSerialNo they were taken with.
                    res = shop.Post("zalbevo/pos/maoku/cancelVoucher", new
                    {
                        POSID = shop.Till, TradeSerialNo = "1",
                        ReturnCouponList = new[] { new { VCode = "A" + shop.Id, TraceID = "TA" + shop.Id }, new { VCode = "B" + shop.Id, TraceID = "TB" + shop.Id } }
                    });
                    Assert.Equal("0", (string)res["Code"]);
                    // One return row per coupon, each with ORDERNO "0" and JYTYPE -1, both at
                    // STATUS 3.
                    Assert.Equal("3,3", Rows(shop, "SELECT STATUS FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO AND ORDERNO = '0' AND JYTYPE = -1 ORDER BY KH"));
                    // USESTATE is back to 0 for both, so the coupons can be used again.
                    Assert.Equal("0,0", Rows(shop, "SELECT USESTATE FROM MKPT_COUPON WHERE CARDNO = :SKTNO ORDER BY VCODE"));
                }
                finally
                {
                    shop.Sql("DELETE FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO");
                    shop.Sql("DELETE FROM MKPT_COUPON WHERE CARDNO = :SKTNO");
                    if (cfg == 1) shop.Db.ExecuteNonQuery("DELETE FROM POSMAOKUCFG WHERE appID = :APPID", new { APPID = Setting("appID") });
                }
            }
        }

        /// <summary>
        /// 猫酷 V2 退券：券不带 TraceID 时退券明细回写不到行（GUID 为空），退券不算成功，明细仍是待回退（STATUS 2）。
        /// </summary>
        [Fact]
        public void MaokuV2CancelWhoseReturnRowIsNotWrittenFails()
        {
            using (var shop = new Shop())
            {
                // One coupon worth 15, bound to the till like those above.
                shop.Sql("INSERT INTO MKPT_COUPON (VCODE, COUPONNAME, REDUCEMONEY, CARDNO) VALUES (CONCAT('A', :ID), '15元券', 15, :SKTNO)");
                try
                {
                    JObject res = shop.Post("zalbevo/pos/maoku/processVoucher_V2", new { VCode = "A" + shop.Id, BMDM = "B01", Verification = 1, POSID = shop.Till, TradeSerialNo = "1", OrderNo = "O" + shop.Id, guid = "G" + shop.Id });
                    Assert.Equal("0", (string)res["Code"]);
                    // This version takes posId and jlbh where the first one takes POSID and
                    // TradeSerialNo. The coupon here is sent with no TraceID.
                    res = shop.Post("zalbevo/pos/maoku/cancelVoucher_V2", new { posId = shop.Till, jlbh = "2", ReturnCouponList = new[] { new { VCode = "A" + shop.Id } } });
                    Assert.Equal("-1", (string)res["Code"]);
                    // Exactly one JYTYPE 1 row must exist, and the failed cancel left its status
                    // unchanged.
                    Assert.Equal("2", Rows(shop, "SELECT STATUS FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO AND JYTYPE = 1"));
                }
                finally
                {
                    shop.Sql("DELETE FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO");
                    shop.Sql("DELETE FROM MKPT_COUPON WHERE CARDNO = :SKTNO");
                }
            }
        }

        /// <summary>猫酷销售导入得到平台的 transID，消费通知带上收银机给的交易时间；缺 transID 时是代码自己的提示。</summary>
        [Fact]
        public void MaokuSaleIsImportedAndInformedWithItsTradeTime()
        {
            using (var shop = new Shop())
            {
                try
                {
                    // The two payment details, 60.5 and 40.0, add up to the 100.5 sent as both
                    // total and paid amount.
                    JObject res = shop.Post("zalbevo/pos/maoku/importSaleData", new
                    {
                        time = "2026-01-02 03:04:05", unique_id = "U" + shop.Id, shop_code = shop.Store, order_total_price = 100.5, payment_amount = 100.5,
                        payment_details = new[] { new { pay_method = "cash", pay_amount = 60.5 }, new { pay_method = "wechat", pay_amount = 40.0 } }
                    });
                    // The TransID handed back ties the later inform call to this sale.
                    string transId = (string)res["Data"]["TransID"];
                    res = shop.Post("zalbevo/pos/maoku/inform", new { transID = transId, TradeTime = "2026-01-02 03:04:05", payAmount = 100.5, CrmShopID = shop.Store });
                    Assert.Equal("0", (string)res["Code"]);
                    // The stored row is found by this sale's unique id and TransID, and PAYAMOUNT
                    // reads back with two decimals as 100.50.
                    Assert.Equal("2026-01-02 03:04:05|100.50", Rows(shop, "SELECT CONCAT(TRADETIME, '|', PAYAMOUNT) FROM MKPT_SALE WHERE UNIQUEID = CONCAT('U', :ID) AND TRANSID = '" + transId + "'"));
                    res = shop.Post("zalbevo/pos/maoku/inform", new { transID = "", payAmount = 1 });
                    Assert.Equal("唯一订单ID数据缺失", (string)res["Msg"]);
                }
                finally
                {
                    // The sale row is removed by its unique id, whatever TransID it got.
                    shop.Sql("DELETE FROM MKPT_SALE WHERE UNIQUEID = CONCAT('U', :ID)");
                }
            }
        }

        /// <summary>
        /// 墨博云舟礼品卡两张各消费一笔：余额减少，付款明细按 INX 写两行并回写金额与墨博交易号；退货后余额恢复，状态查询为已退，
        /// 退货明细改为已退货（STATUS 3）。卡号为空时墨博云舟拒绝，原因到收银机。
        /// </summary>
        [Fact]
        public void MbyzGiftCardSalesLowerBalancesAndARefundRestoresOne()
        {
            using (var shop = new Shop())
            {
                // Card A holds 100 and card B holds 50.
                shop.Sql("INSERT INTO MBYZ_LPK (CARDNO, BALANCE) VALUES (CONCAT('A', :ID), 100), (CONCAT('B', :ID), 50)");
                try
                {
                    // Only the first sale's trade number is kept (card A's), because the refund
                    // below is for card A.
                    string tradeNo = null;
                    foreach (var sale in new[] { new { card = "A" + shop.Id, amount = "30.00" }, new { card = "B" + shop.Id, amount = "20.00" } })
                    {
                        // Both sales share order O plus the id and jlbh 1; each card has its own
                        // guid.
                        JObject sold = shop.Post("cyapi/pos/mbyz/lpksale", new { posId = shop.Till, jlbh = "1", orderNo = "O" + shop.Id, cardNo = sale.card, tradeAmount = sale.amount, guid = "G" + sale.card });
                        tradeNo = tradeNo ?? (string)sold["Data"]["tradeNo"];
                    }
                    // 100 − 30 = 70 and 50 − 20 = 30. The LIKE pattern matches one character
                    // before the id, so it picks up both cards.
                    Assert.Equal("70.00,30.00", Rows(shop, "SELECT BALANCE FROM MBYZ_LPK WHERE CARDNO LIKE CONCAT('_', :ID) ORDER BY CARDNO"));
                    // Rows read INX:SKJE:STATUS, so the two sales got INX 1 and 2 in sale order,
                    // both at status 1.
                    Assert.Equal("1:30.00:1,2:20.00:1", Rows(shop, "SELECT CONCAT(INX, ':', SKJE, ':', STATUS) FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = CONCAT('O', :ID) ORDER BY INX"));

                    // Refunding card A's 30.00 against the first trade number brings it back to 70
                    // + 30 = 100.00.
                    JObject res = shop.Post("cyapi/pos/mbyz/lpkrefund", new { posId = shop.Till, jlbh = "2", orderNo = "R" + shop.Id, tradeNo, cardNo = "A" + shop.Id, refundAmount = "30.00", guid = "R" + shop.Id });
                    Assert.Equal("100.00", (string)res["Data"]["balance"]);
                    // Queried by the refund's order number together with the original trade
                    // number.
                    res = shop.Post("cyapi/pos/mbyz/lpkquery", new { posId = shop.Till, jlbh = "2", orderNo = "R" + shop.Id, tradeNo });
                    Assert.Equal("1", (string)res["Data"]["payStatus"]);
                    Assert.Equal("30.00:3", Rows(shop, "SELECT CONCAT(SKJE, ':', STATUS) FROM ORDER_PAYMENT_DETAIL WHERE ORDERNO = CONCAT('R', :ID) AND JYTYPE = 1"));

                    // Card, amount and guid are all empty, and the reason comes back in Tips, not
                    // in Msg.
                    res = shop.Post("cyapi/pos/mbyz/lpksale", new { posId = shop.Till, jlbh = "3", orderNo = "E" + shop.Id, cardNo = "", tradeAmount = "", guid = "" });
                    Assert.Equal("卡号不能为空", (string)res["Tips"]);
                }
                finally
                {
                    shop.Sql("DELETE FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO");
                    // Trade rows for both cards go first, then the cards themselves.
                    shop.Sql("DELETE FROM MBYZ_LPKTRADE WHERE CARDNO LIKE CONCAT('_', :ID)");
                    shop.Sql("DELETE FROM MBYZ_LPK WHERE CARDNO LIKE CONCAT('_', :ID)");
                }
            }
        }

        /// <summary>
        /// 墨博云舟柜台券核销：核销金额为券面额、最多到核销金额，回写付款明细，券变为已核销；会员二维码查到会员卡号。
        /// </summary>
        [Fact]
        public void MbyzCounterCouponIsWrittenOffOnceAndAMemberCodeFindsItsCard()
        {
            using (var shop = new Shop())
            {
                // Coupon A has face value 30 and B has 10. The member row links QR text Q plus the
                // id to card M plus the id.
                shop.Sql("INSERT INTO MBYZ_COUPON (COUPONSN, NAME, VALUE) VALUES (CONCAT('A', :ID), '30元券', 30), (CONCAT('B', :ID), '10元券', 10)");
                shop.Sql("INSERT INTO MBYZ_MEMBER (ID, CARDNO, QRCODE) VALUES (:ID, CONCAT('M', :ID), CONCAT('Q', :ID))");
                try
                {
                    foreach (string c in new[] { "A", "B" })
                    {
                        // Each write-off is for a 100.00 sale allowing up to 20.00. A gives
                        // min(30, 20) = 20.00, and B gives its full 10.00.
                        JObject res = shop.Post("cyapi/pos/mbyz/writeBack", new { posId = shop.Till, amount = "100.00", veriftAmount = "20.00", jlbh = "1", couponSn = c + shop.Id, guid = c + "G" + shop.Id });
                        Assert.Equal("0", (string)res["Code"]);
                    }
                    // LX 13 rows, ordered by KH and read as SKJE:STATUS.
                    Assert.Equal("20.00:1,10.00:1", Rows(shop, "SELECT CONCAT(SKJE, ':', STATUS) FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO AND LX = 13 ORDER BY KH"));
                    // Status 1 marks coupon A as written off.
                    JObject info = shop.Post("cyapi/pos/mbyz/info", new { posId = shop.Till, couponSn = "A" + shop.Id });
                    Assert.Equal("1", (string)info["Data"]["status"]);
                    // The QR text is sent Base64-encoded, with encrypteType N.
                    JObject member = shop.Post("cyapi/pos/mbyz/cardInquery", new { posId = shop.Till, code = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Q" + shop.Id)), encrypteType = "N" });
                    Assert.Equal("M" + shop.Id, (string)member["Data"]["cardNo"]);
                }
                finally
                {
                    shop.Sql("DELETE FROM ORDER_PAYMENT_DETAIL WHERE SKTNO = :SKTNO");
                    shop.Sql("DELETE FROM MBYZ_COUPON WHERE COUPONSN LIKE CONCAT('_', :ID)");
                    shop.Sql("DELETE FROM MBYZ_MEMBER WHERE ID = :ID");
                }
            }
        }

        /// <summary>
        /// 发票存入微信卡包：收银机取 ticket、授权页链接（GET），用户授权后查到已授权；保存时取出该款台该流水号的电子发票，
        /// 建卡、上传 PDF、插入卡包，之后查到已开票。order_id 为空时是代码自己的失败。
        /// </summary>
        [Fact]
        public void TheInvoiceOfATillReceiptGoesIntoTheWeChatCardWallet()
        {
            using (var shop = new Shop())
            {
                // sktno is W plus the id's last five digits, zero-padded, and orderId appends the
                // JLBH 21 of the order below. An id of 1234567 gives W34567 and W3456721.
                string sktno = "W" + (shop.Id % 100000).ToString("00000"), orderId = sktno + "21", pdf = Path.Combine(Path.GetTempPath(), "inv" + shop.Id + ".pdf");
                // A minimal PDF in the temp folder, for the upload step.
                File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
                // The order ties this till and JLBH 21 to order number O plus the id, which is the
                // key the invoice is stored under.
                shop.Db.ExecuteNonQuery("INSERT INTO POS_ORDER (ORDERNO, SKTNO, JLBH) VALUES (:ORDERNO, :SKTNO, 21)", new { ORDERNO = "O" + shop.Id, SKTNO = sktno });
                // PDF_KEY points at the temp file as a file URI.
                shop.Db.ExecuteNonQuery("INSERT INTO IMP_ORDER_INVOICE_RESULT (ORDER_NUM, FP_DM, FP_HM, KPRQ, JYM, JSHJ, HJJE, HJSE, GMF_MC, PDF_KEY)"
                    + " VALUES (:ORDER_NUM, '044001900111', '12345678', :KPRQ, '1234', 12.50, 11.06, 1.44, '张三', :PDF_KEY)",
                    new { ORDER_NUM = "O" + shop.Id, KPRQ = DateTime.Now, PDF_KEY = new Uri(pdf).AbsoluteUri });
                try
                {
                    Assert.NotEmpty((string)Get(shop, "getticket2", new { })["Data"]["ticket_wxcard"]);
                    string authUrl = (string)Get(shop, "getauthurl", new { order_id = orderId, money = "12.50", redirect_url = "http://127.0.0.1/" })["Data"]["auth_url"];
                    // Opening the authorisation link performs the authorisation, after which
                    // getauthdata reports status 1.
                    using (var client = new HttpClient()) client.GetStringAsync(authUrl).Wait();
                    Assert.Equal("1", (string)Get(shop, "getauthdata", new { order_id = orderId })["Data"]["invoice_status"]);

                    JObject saved = shop.Post("cyapi/pos/savetowechatcards/savewxcard", new { order_id = orderId, appid = "wx" + shop.Id });
                    Assert.Equal("0", (string)saved["Data"]["errcode"]);
                    Assert.NotEmpty((string)saved["Data"]["code"]);
                    // The status moves from 1 after authorising to 2 after saving.
                    Assert.Equal("2", (string)Get(shop, "getauthdata", new { order_id = orderId })["Data"]["invoice_status"]);

                    saved = shop.Post("cyapi/pos/savetowechatcards/savewxcard", new { order_id = "", appid = "wx" + shop.Id });
                    Assert.Equal("失败", (string)saved["Msg"]);
                }
                finally
                {
                    shop.Sql("DELETE FROM POS_ORDER WHERE ORDERNO = CONCAT('O', :ID)");
                    shop.Sql("DELETE FROM IMP_ORDER_INVOICE_RESULT WHERE ORDER_NUM = CONCAT('O', :ID)");
                    // The temp PDF is removed along with the rows.
                    File.Delete(pdf);
                }
            }
        }

        /// <summary>
        /// Reads an appSettings value; a missing key gives null.
        /// </summary>
        private static string Setting(string key) => ConfigurationManager.AppSettings[key];

        /// <summary>The first column of every row, joined with ",".</summary>
        private static string Rows(Shop shop, string sql)
        {
            // ID and SKTNO are bound on every call, so a query may use either one or neither. No
            // rows give an empty string.
            DataTable dt = shop.Db.ExecuteTable(sql, new { ID = shop.Id, SKTNO = shop.Till });
            var values = new List<string>();
            foreach (DataRow row in dt.Rows) values.Add(Convert.ToString(row[0]));
            return string.Join(",", values);
        }

        /// <summary>A savetowechatcards GET route (Get* actions), the signed form in the body as a till sends it.</summary>
        private static JObject Get(Shop shop, string action, object param)
        {
            // The secret goes into BaseParamInfo only to compute the signature. The form below
            // sends sys_key, timestamp, format, version, the compact Params_json and the sign, but
            // not the secret.
            var info = new BaseParamInfo
            {
                sys_key = shop.SysKey, timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), format = "json", version = "1.0",
                Params_json = JObject.FromObject(param).ToString(Newtonsoft.Json.Formatting.None), secretkey = shop.Secret
            };
            var form = new Dictionary<string, string>
            {
                { "sys_key", info.sys_key }, { "timestamp", info.timestamp }, { "format", info.format },
                { "version", info.version }, { "Params_json", (string)info.Params_json }, { "sign", EncryptUtils.GetSignStr(info) }
            };
            using (var client = new HttpClient())
            {
                // The form is URL-encoded, and each call uses a new HttpClient.
                var req = new HttpRequestMessage(HttpMethod.Get, Shop.Site + "cyapi/pos/savetowechatcards/" + action) { Content = new FormUrlEncodedContent(form) };
                // Blocks on Result and parses the body whatever the status code.
                return JObject.Parse(client.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
