using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using PaymentLib;
using PaymentLib.ICBC;
using PaymentLib.MAli;
using PaymentLib.Union;
using PaymentLib.Wx;
using Xunit;

namespace BackEnd.Tests
{
    public class PaymentLibTests
    {
        /// <summary>WeChat Pay sign: fields sorted by name, empty ones and sign left out, "&amp;key=" appended, MD5 upper-case.
        /// Expected value: the example of the WeChat Pay signing documentation (and md5 of the joined text).</summary>
        [Fact]
        public void WeChatSignIsMd5OverSortedNonEmptyParameters()
        {
            var para = new Dictionary<string, string>
            {
                { "nonce_str", "ibuaiVcKdpRxkhJA" }, { "mch_id", "10000100" }, { "body", "test" },
                { "device_info", "1000" }, { "appid", "wxd930ea5d5a258f4f" }, { "attach", "" }, { "sign", "X" }
            };
            Assert.Equal("9A0A8659F005D6984697E2CA0A9CF3B7", CommonUtil.GetSign(para, "192006250b4c09247ec02edce69f6a2d"));
        }

        private static string Notify(string totalFee, string sign)
        {
            return "<xml><appid><![CDATA[wx1]]></appid><mch_id>m1</mch_id><out_trade_no>20261213001</out_trade_no>"
                + "<result_code>SUCCESS</result_code><return_code>SUCCESS</return_code><time_end>20261213120000</time_end>"
                + "<total_fee>" + totalFee + "</total_fee><transaction_id>T1</transaction_id><sign>" + sign + "</sign></xml>";
        }

        private static PayLib Lib()
        {
            return new PayLib(new PayBaseInfo { BankType = BankType.WXMINI, MerId = "m1", Sign = "k1" });
        }

        /// <summary>A signed payment notice is read as paid, with amount and transaction id (md5 of the sorted fields + "&amp;key=k1").</summary>
        [Fact]
        public void SignedWeChatNoticeIsReadAsPaid()
        {
            CallBackInfo cbi = Lib().GetPost(Notify("1250", "4A6ECD03CDC02AFF2A0F9F41C86FC526"), BankType.WxPay);
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(1250, cbi.OrderAmount);
            Assert.Equal("T1", cbi.Qid);
            Assert.Equal("20261213001", cbi.OrderNumber);
        }

        /// <summary>A notice whose amount was changed after signing is refused.</summary>
        [Fact]
        public void TamperedWeChatNoticeIsRefused()
        {
            CallBackInfo cbi = Lib().GetPost(Notify("1", "4A6ECD03CDC02AFF2A0F9F41C86FC526"), BankType.WxPay);
            Assert.Equal(SuccessType.Error, cbi.Type);
        }

        /// <summary>Two ALiPay2 instances for two merchants: the first one's payment string carries its own app id.</summary>
        [Fact]
        public void AliPay2PaysWithItsOwnMerchant()
        {
            var gen = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            gen.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            string key = System.Convert.ToBase64String(Org.BouncyCastle.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(gen.GenerateKeyPair().Private).GetEncoded());
            System.Func<string, PaymentLib.ALiPay2.ALiPay2> make = app => new PaymentLib.ALiPay2.ALiPay2(new PaymentLib.ALiPay2.AliBaseInfo
                { Appid = app, PrivateKey = key, Sign_type = "RSA2", Input_charset = "utf-8", GateUri = "http://127.0.0.1:1/gateway.do" });
            PaymentLib.ALiPay2.ALiPay2 first = make("2021000000000001");
            make("2021000000000002");
            string body = first.Ali2_Pay(new PaymentLib.ALiPay2.AliPayInfo { Out_trade_no = "20261213001", Subject = "s", Total_amount = 1m });
            Assert.Contains("app_id=2021000000000001", body);
        }

        /// <summary>A refund form built on an ALiPay instance leaves its payment form on the payment service.</summary>
        [Fact]
        public void AliPayFormAfterRefundUsesPayService()
        {
            var pay = new PaymentLib.Ali.ALiPay(new PaymentLib.Ali.AliBaseInfo { Partner = "p1", Sign = "k1", Sign_type = "MD5", Input_charset = "utf-8", GateUri = "http://127.0.0.1:1/gateway.do?" });
            pay.Ali_Refund(new PaymentLib.Ali.AliRefundInfo { Batch_no = "20261213001", Detail_data = new PaymentLib.Ali.AliRefundItemInfo { Qid_old = "T1", Je = 1m, Msg = "r" } });
            string form = pay.Ali_Pay(new PaymentLib.Ali.AliPayInfo { Out_trade_no = "20261213002", Subject = "s", Total_fee = 1m });
            Assert.Contains("name='service' value='create_direct_pay_by_user'", form);
        }

        /// <summary>CCB payment address for TYPE 0 carries the order, amount and merchant fields before the MAC.</summary>
        [Fact]
        public void CcbPayAddressCarriesOrder()
        {
            string page = new PaymentLib.CCB.CCBPay(new PaymentLib.CCB.CCBBaseInfo { MERCHANTID = "M1", POSID = "P1", BRANCHID = "B1", TYPE = "0", URL = "http://127.0.0.1:1/ccb" })
                .Pay(new PaymentLib.CCB.CCBPayInfo { Orderid = "20261213001", Je = 1250 });
            Assert.Contains("ccb?MERCHANTID=M1&POSID=P1&BRANCHID=B1&ORDERID=20261213001&PAYMENT=12.5", page);
        }

        /// <summary>ChinaPay's payment form keeps a commodity name with an apostrophe inside its field.</summary>
        [Fact]
        public void ChinaPayFormKeepsApostropheInValue()
        {
            string form = new PaymentLib.ChinaPay2016.ChinaPay(new PaymentLib.ChinaPay2016.ChinaBaseInfo { Payuri = "http://127.0.0.1:1/pay" })
                .BuildRequest(new System.Collections.Hashtable { { "CommodityMsg", "Tom's tea" } }, "POST", "submit");
            Assert.Contains("name='CommodityMsg' value='Tom&#39;s tea'", form);
        }

        /// <summary>A bank's address on 127.0.0.1 for one test: answer(path, body) gives each request's reply.</summary>
        private static HttpListener Gateway(Func<string, string, string> answer, out string url)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = listener.GetContext();
                        string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] reply = Encoding.UTF8.GetBytes(answer(c.Request.Url.AbsolutePath, body));
                        c.Response.OutputStream.Write(reply, 0, reply.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>An ICBC refund: the signing service's Base64 text (with '+', '/' and '=') reaches the bank as reqData unchanged.</summary>
        [Fact]
        public void IcbcRefundSendsTheSignedTextUnchanged()
        {
            string url;
            using (Gateway((path, body) => path.EndsWith("/sign") ? "<r><sign>MIIB+k/9Qw==</sign></r>" : HttpUtility.ParseQueryString(body)["reqData"], out url))
            {
                var pay = new ICBCPay(new ICBCBaseInfo { SignUri = url + "sign", NCuri = url.TrimEnd('/'), Id = "u1", Cis = "c1" });
                CallBackInfo cb = pay.ICBC_Refund(new ICBCRefundInfo { PackageID = "p1", OrderNum = "20261213001", PayAmt = "100" });
                Assert.Equal("MIIB+k/9Qw==", cb.Msg);
            }
        }

        /// <summary>A mobile Alipay order with no timeout set and an ampersand in its subject: well-formed req_data, valid for the day ("1c").</summary>
        [Fact]
        public void MobileAlipayOrderWithoutTimeoutIsValidForTheDay()
        {
            string url, reqData = null;
            using (Gateway((path, body) =>
            {
                reqData = HttpUtility.ParseQueryString(body)["req_data"];
                return "res_data=<direct_trade_create_res><request_token>T1</request_token></direct_trade_create_res>";
            }, out url))
            {
                new MALiPay(new MAliBaseInfo { GATEWAY_NEW = url + "gateway?" }).MAli_Pay(new MAliPayInfo { Req_id = "r1", Out_trade_no = "20261213001", Subject = "Tea & Cake", Total_fee = "0.01" });
            }
            var doc = new XmlDocument();
            doc.LoadXml(reqData);
            Assert.Equal("Tea & Cake", doc.SelectSingleNode("/direct_trade_create_req/subject").InnerText);
            Assert.Equal("1c", doc.SelectSingleNode("/direct_trade_create_req/it_b_pay").InnerText);
        }

        /// <summary>The CCB signing service's reply arrives in two TCP segments: the whole reply, up to its CR LF, is returned.</summary>
        [Fact]
        public void CcbSigningReplyInTwoSegmentsIsReadWhole()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var serve = new Thread(() =>
            {
                try
                {
                    using (Socket s = server.AcceptSocket())
                    {
                        s.Receive(new byte[2048]);
                        s.Send(Encoding.ASCII.GetBytes("Y"));
                        Thread.Sleep(300);
                        s.Send(Encoding.ASCII.GetBytes("0123456789abcdef\r\n"));
                        s.Receive(new byte[16]);
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true };
            serve.Start();
            try
            {
                Assert.Equal("Y0123456789abcdef\r\n", new NetPaySocketUtil().exeSign("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port, "ORDERID=1"));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>UnionPay declines a back-end card payment with a reply that has no qid or cupReserved: the result is an error with the code.</summary>
        [Fact]
        public void DeclinedUnionPayBackPaymentIsAnError()
        {
            string url;
            using (Gateway((path, body) => "respCode=51&respMsg=declined", out url))
            {
                var pay = new UnionPay(new UnionBaseInfo { BackPayURL = url, MerId = "m1", SecurityKey = "k1" });
                CallBackInfo cb = pay.Union_PayBack(new UnionPayInfo { OrderNumber = "20261213001", OrderAmount = 100, OrderTime = DateTime.Now });
                Assert.Equal(SuccessType.Error, cb.Type);
                Assert.Contains("[51]", cb.Msg);
            }
        }

        /// <summary>A CMBC refund, sealed to the bank's certificate (written where CMBPay reads it), carries its refund time as yyyyMMddHHmmss,
        /// as the payment carries its date and time. CMBPay is internal and no route reaches it: it is called by reflection.</summary>
        [Fact]
        public void CmbRefundSendsTheRefundTimeAsDigits()
        {
            var gen = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            gen.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair key = gen.GenerateKeyPair();
            var cert = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            cert.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            cert.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=bank"));
            cert.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=bank"));
            cert.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cert.SetNotAfter(DateTime.UtcNow.AddDays(1));
            cert.SetPublicKey(key.Public);
            Directory.CreateDirectory("D:/支付接口/民生银行/公钥证书/测试环境");
            File.WriteAllBytes("D:/支付接口/民生银行/公钥证书/测试环境/2048new.cer",
                cert.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WithRSA", key.Private)).GetEncoded());
            string url, sent = null;
            try
            {
                using (Gateway((path, body) => { sent = body; return "cryptograph=x"; }, out url))
                {
                    Type cmb = typeof(PaymentLib.CMB.CMBPayInfo).Assembly.GetType("PaymentLib.CMB.CMBPay");
                    object pay = Activator.CreateInstance(cmb, new PaymentLib.CMB.CMBBaseInfo { RefoundUri = url });
                    cmb.GetMethod("CMB_Refund").Invoke(pay, new object[] { new PaymentLib.CMB.CMBRefundInfo { RefundTime = new DateTime(2026, 12, 13, 9, 5, 7) } });
                }
            }
            finally
            {
                Directory.Delete("D:", true);
            }
            var sealedText = new Org.BouncyCastle.Cms.CmsEnvelopedData(Convert.FromBase64String(sent));
            byte[] text = sealedText.GetRecipientInfos().GetRecipients().Cast<Org.BouncyCastle.Cms.RecipientInformation>().First().GetContent(key.Private);
            Assert.Equal("20261213090507", Encoding.UTF8.GetString(text).Split('|')[2]);
        }
    }
}
