/*
 * Loads a GBK-encoded CSV export into a list of AliPayDetail records. Blank lines and lines
 * starting with '#' are skipped. The first remaining line is the header, which maps each column
 * title to its index. Every later line becomes one record, and each field is looked up by its
 * title through Col, so the column order in the file does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PosProcLibrary.Data;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 读支付宝对帐单 CSV (GBK; # 开头为说明行; 表头行后为明细)
    /// </summary>
    public class CsvFunc
    {
        public static void OpenCSV(string filePath, out List<AliPayDetail> list)
        {
            list = new List<AliPayDetail>();
            Dictionary<string, int> head = null;
            foreach (string line in File.ReadAllLines(filePath, Encoding.GetEncoding("GBK")))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // Cells are split on every comma and quotes are not interpreted, so a cell that
                // contains a comma spreads over two columns.
                string[] cols = line.Split(',');
                for (int i = 0; i < cols.Length; i++)
                {
                    // Trimming runs as whitespace, then tabs and backticks, then whitespace again,
                    // so " `2088 " becomes "2088".
                    cols[i] = cols[i].Trim().Trim('\t', '`').Trim();
                }
                if (head == null)
                {
                    head = new Dictionary<string, int>();
                    for (int i = 0; i < cols.Length; i++)
                    {
                        // If two header titles are the same, the later column's index wins.
                        head[cols[i]] = i;
                    }
                    continue;
                }
                AliPayDetail d = new AliPayDetail();
                d.TradeNo = Col(cols, head, "支付宝交易号");
                d.OutTradeNo = Col(cols, head, "商户订单号");
                d.BizType = Col(cols, head, "业务类型");
                d.GoodsName = Col(cols, head, "商品名称");
                d.CreateTime = Col(cols, head, "创建时间");
                d.FinishTime = Col(cols, head, "完成时间");
                d.StoreId = Col(cols, head, "门店编号");
                d.TerminalId = Col(cols, head, "终端号");
                d.OrderAmount = Col(cols, head, "订单金额（元）");
                d.ReceiptAmount = Col(cols, head, "商家实收（元）");
                d.Memo = Col(cols, head, "备注");
                list.Add(d);
            }
        }

        private static string Col(string[] cols, Dictionary<string, int> head, string name)
        {
            int i;
            // A title missing from the header, or a row shorter than the header, yields "" instead
            // of an exception. For example, if the header has 11 titles and a row has 9 cells,
            // index 10 returns "".
            return head.TryGetValue(name, out i) && i < cols.Length ? cols[i] : "";
        }
    }
}
