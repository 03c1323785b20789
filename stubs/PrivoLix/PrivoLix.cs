// Stand-in for the PRIVOLIX payment gateway (扫码付平台) that PosProcLibrary's O2OSaleProc_PrivoLix reaches through
// Core.submitToServer: one fixed-length GBK message per TCP connection, answered and closed. The real gateway
// can't be had here. It keeps the sales it gets and answers from them:
//   01 消费      the sale is recorded; unpaid (SUCCESS/INPROCESS, 等待用户付款) unless the buyer has paid it
//                (refused once cancelled)
//   02 查询      交易不存在 for an unknown order, 订单未支付 while unpaid, SUCCESS with the paid amount once paid
//                (TRADE_CLOSED once cancelled)
//   03 退款      a paid sale is refunded up to what is left of it and the refund is recorded under its refund no;
//                an unknown, unpaid or cancelled sale, or an amount beyond the rest, is refused (FAIL) with the reason
//   04 退款查询  answers a recorded refund, refuses an unknown refund no
//   05 撤销      closes an unpaid sale (the buyer can no longer pay it); a paid or unknown one is refused
//   other codes  refused (FAIL) with the reason
// The buyer's side is a test's own call on the same port: the line "PAY <商户订单号>\n" pays that recorded sale
// (answer "OK <金额分>" or "ERR <原因>").
// Request layout (SelfposType 0/1): length 6, 交易代码 2, 支付类型 2, 门店 15, 操作员 15, pos 15, 交易号 15,
// 商户订单号 64 (查询, 撤销: 原商户订单号; 退款, 退款查询: 商户退款单号), 消费: 付款码 30, 金额 12, ...;
// 退款, 退款查询: 原商户订单号 64, 原支付时间 14, 退款: 原金额 12, 退款金额 12, ...
// Answer: length 6, rspCode 16, status 16, rspMessage 300, then for 01/02: 支付时间 14, 商户订单号 64, 第三方订单号 64,
// 实付 12, 优惠 12, 其它优惠 12, 商户名称 32, 商户编号 40, 支付渠道 24, 买家账户 40; for 03: 商户退款单号 64,
// 原商户订单号 64, 退款金额 12, 商户名称 32, 商户编号 40, 支付类型 64, 支付明细数 6, 返券数 6 (04: the two order
// numbers the other way round, no counts).
// Run: mono PrivoLix.exe [127.0.0.1:8096]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrivoLix
{
    public static class PrivoLixStandIn
    {
        private class Sale
        {
            public string OutTradeNo, TradeNo, ErpCode, BuyerCode, OrderTime;
            public int TotalFee, Refunded;
            public bool Paid, Closed;
        }

        private class Refund
        {
            public string RefundNo;
            public Sale Sale;
            public int Fee;
        }

        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");
        private static readonly Dictionary<string, Sale> Sales = new Dictionary<string, Sale>();
        private static readonly Dictionary<string, Refund> Refunds = new Dictionary<string, Refund>();
        private static int tradeSeq;

        public static void Main(string[] args)
        {
            string[] address = (args.Length > 0 ? args[0] : "127.0.0.1:8096").Split(':');
            TcpListener listener = new TcpListener(IPAddress.Parse(address[0]), int.Parse(address[1]));
            listener.Start();
            Console.WriteLine("PRIVOLIX stand-in on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    client.ReceiveTimeout = 5000;
                    byte[] head = ReadBytes(stream, 6, 5000);
                    string answer;
                    if (Encoding.ASCII.GetString(head).StartsWith("PAY "))
                    {
                        string line = Encoding.ASCII.GetString(head) + new StreamReader(stream, Encoding.ASCII).ReadLine();
                        answer = Pay(line.Substring(4).Trim()) + "\n";
                        byte[] text = Encoding.ASCII.GetBytes(answer);
                        stream.Write(text, 0, text.Length);
                        return;
                    }
                    int length;
                    int.TryParse(Encoding.ASCII.GetString(head).Trim(), out length);
                    // The body is read up to the length in the header; a shorter body ends when the till stops sending.
                    byte[] body = ReadBytes(stream, length, 500);
                    byte[] reply = Gbk.GetBytes(Answer(body));
                    stream.Write(reply, 0, reply.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("PRIVOLIX stand-in: " + ex.Message);
                }
            }
        }

        private static byte[] ReadBytes(NetworkStream stream, int count, int idleMs)
        {
            MemoryStream got = new MemoryStream();
            byte[] buffer = new byte[4096];
            stream.ReadTimeout = idleMs;
            while (got.Length < count)
            {
                int n;
                try { n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count - got.Length)); }
                catch (IOException) { break; }
                if (n <= 0) break;
                got.Write(buffer, 0, n);
            }
            return got.ToArray();
        }

        /// <summary>A field of the request body (offsets in bytes after the 6-byte length).</summary>
        private static string Field(byte[] body, int start, int width)
        {
            if (start >= body.Length) return "";
            return Gbk.GetString(body, start, Math.Min(width, body.Length - start)).Trim();
        }

        private static string Answer(byte[] body)
        {
            string appType = Field(body, 0, 2);
            string erpCode = Field(body, 4, 15);
            string outTradeNo = Field(body, 64, 64);
            Sale sale;
            lock (Sales)
            {
                Sales.TryGetValue(outTradeNo, out sale);
                if (appType == "01")
                {
                    if (string.IsNullOrEmpty(outTradeNo))
                        return Reply("FAIL", "FAIL", "商户订单号为空", null);
                    if (sale == null)
                    {
                        int totalFee;
                        int.TryParse(Field(body, 158, 12), out totalFee);
                        sale = new Sale
                        {
                            OutTradeNo = outTradeNo, ErpCode = erpCode, BuyerCode = Field(body, 128, 30), TotalFee = totalFee,
                            OrderTime = DateTime.Now.ToString("yyyyMMddHHmmss"),
                            TradeNo = "PL" + DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref tradeSeq).ToString("D6")
                        };
                        Sales[outTradeNo] = sale;
                    }
                    if (sale.Closed)
                        return Reply("FAIL", "FAIL", "交易已关闭", null);
                    return sale.Paid ? Reply("SUCCESS", "SUCCESS", "支付成功", sale) : Reply("SUCCESS", "INPROCESS", "等待用户付款", sale);
                }
                if (appType == "02")
                {
                    if (sale == null)
                        return Reply("SUCCESS", "FAIL", "交易不存在", null);
                    if (sale.Closed)
                        return Reply("SUCCESS", "FAIL", "TRADE_CLOSED", null);
                    return sale.Paid ? Reply("SUCCESS", "SUCCESS", "Success", sale) : Reply("SUCCESS", "INPROCESS", "订单未支付", sale);
                }
                Refund refund;
                if (appType == "03")
                {
                    // A refund no already recorded answers that refund again.
                    if (!Refunds.TryGetValue(outTradeNo, out refund))
                    {
                        Sales.TryGetValue(Field(body, 128, 64), out sale);
                        int fee;
                        int.TryParse(Field(body, 218, 12), out fee);
                        int rest = sale == null ? 0 : sale.TotalFee - sale.Refunded;
                        string refused = string.IsNullOrEmpty(outTradeNo) ? "商户退款单号为空" : sale == null ? "交易不存在"
                            : !sale.Paid ? "订单未支付" : fee <= 0 || fee > rest ? "退款金额" + fee + "超过可退金额" + rest : null;
                        if (refused != null)
                            return Reply("FAIL", "FAIL", refused, null);
                        refund = new Refund { RefundNo = outTradeNo, Sale = sale, Fee = fee };
                        sale.Refunded += fee;
                        Refunds[outTradeNo] = refund;
                    }
                    return RefundReply(refund, true);
                }
                if (appType == "04")
                {
                    if (!Refunds.TryGetValue(outTradeNo, out refund))
                        return Reply("FAIL", "FAIL", "退款不存在", null);
                    return RefundReply(refund, false);
                }
                if (appType == "05")
                {
                    if (sale == null || sale.Paid)
                        return Reply("FAIL", "FAIL", sale == null ? "交易不存在" : "订单已支付，不能撤销", null);
                    sale.Closed = true;
                    return Reply("SUCCESS", "SUCCESS", "撤销成功", null);
                }
            }
            return Reply("FAIL", "FAIL", "不支持的交易类型" + appType, null);
        }

        private static string Pay(string outTradeNo)
        {
            lock (Sales)
            {
                Sale sale;
                if (!Sales.TryGetValue(outTradeNo, out sale))
                    return "ERR 交易不存在";
                if (sale.Closed)
                    return "ERR 交易已关闭";
                sale.Paid = true;
                return "OK " + sale.TotalFee;
            }
        }

        /// <summary>
        /// A refund's answer: 03 puts the refund no first and the original order no after it, then empty pay and
        /// voucher lists; 04 puts the original order no first.
        /// </summary>
        private static string RefundReply(Refund refund, bool refundNoFirst)
        {
            Sale sale = refund.Sale;
            string body = Pad(refundNoFirst ? refund.RefundNo : sale.OutTradeNo, 64) + Pad(refundNoFirst ? sale.OutTradeNo : refund.RefundNo, 64)
                + Pad(refund.Fee.ToString(), 12) + Pad(sale.ErpCode, 32) + Pad(sale.ErpCode, 40) + Pad(Channel(sale.BuyerCode), 64)
                + (refundNoFirst ? "000000000000" : "");
            return Reply("SUCCESS", "SUCCESS", "退款成功", null, body);
        }

        private static string Reply(string rspCode, string status, string message, Sale sale, string body = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Pad(rspCode, 16)).Append(Pad(status, 16)).Append(Pad(message, 300));
            if (sale != null)
            {
                int paid = sale.Paid ? sale.TotalFee : 0;
                sb.Append(Pad(sale.OrderTime, 14)).Append(Pad(sale.OutTradeNo, 64)).Append(Pad(sale.TradeNo, 64))
                  .Append(Pad(paid.ToString(), 12)).Append(Pad("0", 12)).Append(Pad("0", 12))
                  .Append(Pad(sale.ErpCode, 32)).Append(Pad(sale.ErpCode, 40))
                  .Append(Pad(Channel(sale.BuyerCode), 24)).Append(Pad(sale.BuyerCode, 40));
            }
            sb.Append(body);
            return Gbk.GetByteCount(sb.ToString()).ToString().PadLeft(6, '0') + sb;
        }

        /// <summary>The wallet a payment code belongs to, by its first two digits.</summary>
        private static string Channel(string buyerCode)
        {
            int prefix;
            if (buyerCode != null && buyerCode.Length > 2 && int.TryParse(buyerCode.Substring(0, 2), out prefix))
            {
                if (prefix >= 10 && prefix <= 15) return "06微信";
                if (prefix >= 25 && prefix <= 30) return "07支付宝";
            }
            return "99";
        }

        /// <summary>Pads to a width counted in GBK bytes.</summary>
        private static string Pad(string value, int width)
        {
            value = value ?? "";
            return value + new string(' ', Math.Max(0, width - Gbk.GetByteCount(value)));
        }
    }
}
