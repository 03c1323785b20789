using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PosProcLibrary.Proc;
using Xunit;

namespace BackEnd.Tests
{
    public class PosProcLibraryTests
    {
        private static string Md5Upper(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        /// <summary>Yipay MAC: "&amp;KEY=" + key appended to the parameter string, MD5 in upper-case hex.</summary>
        [Fact]
        public void YipaySignIsUpperMd5OverParametersAndKey()
        {
            string mac = "MERCHANTID=043101180050000&ORDERNO=20261213001&ORDERREQNO=20261213001&ORDERDATE=20261213120000&BARCODE=510000000000000000&ORDERAMT=1250";
            Assert.Equal(Md5Upper(mac + "&KEY=k1"), YipayMD5.Sign(mac, "k1", "UTF-8"));
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return gen.GenerateKeyPair();
        }

        private static string PrivatePem(AsymmetricCipherKeyPair k)
        {
            return Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(k.Private).GetDerEncoded());
        }

        private static string PublicPem(AsymmetricCipherKeyPair k)
        {
            return Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(k.Public).GetDerEncoded());
        }

        private static RSACryptoServiceProvider Rsa(AsymmetricCipherKeyPair k)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)k.Private));
            return rsa;
        }

        /// <summary>
        /// Plays the gateway once on 127.0.0.1: gives back what was posted and answers with the body made by reply.
        /// </summary>
        private static NameValueCollection Gateway(Func<string> reply, Action<string> call)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/gateway.do";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                NameValueCollection got = new NameValueCollection();
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    got.Add(HttpUtility.ParseQueryString(ctx.Request.Url.Query, Encoding.UTF8));
                    using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        got.Add(HttpUtility.ParseQueryString(r.ReadToEnd(), Encoding.UTF8));
                    }
                    byte[] body = Encoding.UTF8.GetBytes(reply());
                    ctx.Response.ContentType = "application/json;charset=utf-8";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                try
                {
                    call(url);
                }
                finally
                {
                    Assert.True(server.Wait(10000));
                }
                return got;
            }
        }

        /// <summary>
        /// alipay.trade.pay as the o2o sale sends it: every parameter but sign, sorted by name and joined as k=v&amp;...,
        /// is signed SHA256withRSA (RSA2) with the app key; the answer node is checked with the Alipay public key.
        /// </summary>
        [Fact]
        public void AlipayRequestIsSignedRsa2OverSortedParametersAndAnswerSignIsChecked()
        {
            AsymmetricCipherKeyPair app = NewKey(), alipay = NewKey();
            string node = "{\"code\":\"10000\",\"msg\":\"Success\",\"trade_no\":\"2026121322001\",\"out_trade_no\":\"T1\",\"total_amount\":\"12.50\"}";
            string nodeSign;
            using (RSACryptoServiceProvider rsa = Rsa(alipay))
            {
                nodeSign = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(node), "SHA256"));
            }
            AlipayTradePayResponse rsp = null;
            NameValueCollection got = Gateway(() => "{\"alipay_trade_pay_response\":" + node + ",\"sign\":\"" + nodeSign + "\"}", url =>
            {
                IAopClient client = new DefaultAopClient(url, "2026001", PrivatePem(app), "", "1.0", "RSA2", PublicPem(alipay), "UTF-8", true);
                AlipayTradePayRequest request = new AlipayTradePayRequest();
                request.BizContent = "{\"out_trade_no\":\"T1\",\"scene\":\"bar_code\",\"auth_code\":\"281234\",\"total_amount\":\"12.50\"}";
                rsp = client.Execute(request);
            });

            Assert.Equal("alipay.trade.pay", got["method"]);
            Assert.Equal("RSA2", got["sign_type"]);
            string signed = string.Join("&", got.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + got[k]));
            Assert.Contains("biz_content={\"out_trade_no\":\"T1\"", signed);
            using (RSACryptoServiceProvider rsa = Rsa(app))
            {
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(signed), "SHA256", Convert.FromBase64String(got["sign"])));
            }
            Assert.False(rsp.IsError);
            Assert.Equal("2026121322001", rsp.TradeNo);
        }

        /// <summary>An answer whose sign does not match its node is refused (here: the amount was changed after signing).</summary>
        [Fact]
        public void AlipayAnswerWithBadSignIsRefused()
        {
            AsymmetricCipherKeyPair app = NewKey(), alipay = NewKey();
            string node = "{\"code\":\"10000\",\"msg\":\"Success\",\"trade_no\":\"2026121322001\",\"total_amount\":\"12.50\"}";
            string nodeSign;
            using (RSACryptoServiceProvider rsa = Rsa(alipay))
            {
                nodeSign = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(node), "SHA256"));
            }
            Exception ex = null;
            Gateway(() => "{\"alipay_trade_query_response\":" + node.Replace("12.50", "0.01") + ",\"sign\":\"" + nodeSign + "\"}", url =>
            {
                IAopClient client = new DefaultAopClient(url, "2026001", PrivatePem(app), "", "1.0", "RSA2", PublicPem(alipay), "UTF-8", true);
                ex = Record.Exception(() => client.Execute(new AlipayTradeQueryRequest { BizContent = "{\"out_trade_no\":\"T1\"}" }));
            });
            Assert.IsType<AopException>(ex);
            Assert.StartsWith("sign check fail", ex.Message);
        }
    }
}
