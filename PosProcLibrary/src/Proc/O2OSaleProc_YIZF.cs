/*
 * Handles barcode payment, query, cancel and refund against one gateway. Each operation builds an
 * ordered parameter list, marking with "*" the names that enter the MAC. Send strips the marks,
 * joins the marked pairs as UPPERCASE=value in list order, signs that with YipayMD5.Sign and
 * Req_Base.Key_o2o, posts the form with Core.Post and reads a JSON YiResponse. The returned code
 * follows ENUM_PAY_METHOD_DETAIL: 0 paid, 1 still paying, -1 failed.
 */
using System;
using System.Collections.Generic;
using PosProcLibrary.Data;
using PosProcLibrary.Utils;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// 翼支付(条码支付): 参数按接口顺序拼 MAC 串, YipayMD5.Sign 加 KEY 签名, 表单 POST, 返回 YiResponse (JSON)
    /// </summary>
    public class O2OSaleProc_YIZF
    {
        private const string input_charset = "UTF-8";

        public static int PosPay_o2o_YIZF(PosO2ORequest request, out PosO2OResponse response)
        {
            string desc = "[翼支付]";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());
            // AppType is matched after ToUpper, so "sale" and "Sale" both reach Sale. CANCEL and
            // REFUND share one builder and differ only in URL and log label.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    return Sale(request, out response);
                case "QUERY":
                    return Query(request, out response);
                case "CANCEL":
                    return Refund(request, Config.GetURLYIZFCancel, "<撤销>", out response);
                case "REFUND":
                    return Refund(request, Config.GetURLYIZFRefund, "<退款>", out response);
                default:
                    // An unknown type returns -1 before any request is built.
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    return -1;
            }
        }

        /// <summary>
        /// 条码付款: MAC = MERCHANTID&amp;ORDERNO&amp;ORDERREQNO&amp;ORDERDATE&amp;BARCODE&amp;ORDERAMT
        /// </summary>
        private static int Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string orderAmt = CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString();
            List<KeyValuePair<string, string>> p = new List<KeyValuePair<string, string>>();
            Add(p, "merchantId", request.Req_Base.Mch_Id, true);
            Add(p, "orderNo", request.Req_Work.OutTradeNo, true);
            // orderNo and orderReqNo both carry OutTradeNo.
            Add(p, "orderReqNo", request.Req_Work.OutTradeNo, true);
            // The order date is local time as yyyyMMddHHmmss.
            Add(p, "orderDate", DateTime.Now.ToString("yyyyMMddHHmmss"), true);
            Add(p, "barcode", request.Req_Work.BuyerCode, true);
            Add(p, "orderAmt", orderAmt, true);
            // productAmt repeats the order amount and attachAmt is fixed at 0. These and the
            // fields after them are sent but left out of the MAC.
            Add(p, "productAmt", orderAmt, false);
            Add(p, "attachAmt", "0", false);
            Add(p, "goodsName", request.Req_Work.Desc, false);
            Add(p, "storeId", request.Req_Work.ShopId, false);
            return Send(request, Config.GetURLYIZFSale, "<付款>", p, out response);
        }

        /// <summary>
        /// 查询: MAC = MERCHANTID&amp;ORDERNO&amp;ORDERREQNO&amp;ORDERDATE
        /// </summary>
        private static int Query(PosO2ORequest request, out PosO2OResponse response)
        {
            List<KeyValuePair<string, string>> p = new List<KeyValuePair<string, string>>();
            Add(p, "merchantId", request.Req_Base.Mch_Id, true);
            Add(p, "orderNo", request.Req_Work.OutTradeNo, true);
            Add(p, "orderReqNo", request.Req_Work.OutTradeNo, true);
            // The query sends OrderTime_Old, not the current time, as orderDate.
            Add(p, "orderDate", request.Req_Work.OrderTime_Old, true);
            return Send(request, Config.GetURLYIZFQuery, "<查询>", p, out response);
        }

        /// <summary>
        /// 撤销/退款: MAC = MERCHANTID&amp;MERCHANTPWD&amp;OLDORDERNO&amp;OLDORDERREQNO&amp;REFUNDREQNO&amp;REFUNDREQDATE&amp;TRANSAMT
        /// </summary>
        private static int Refund(PosO2ORequest request, string url, string work, out PosO2OResponse response)
        {
            List<KeyValuePair<string, string>> p = new List<KeyValuePair<string, string>>();
            Add(p, "merchantId", request.Req_Base.Mch_Id, true);
            // merchantPwd is taken from Req_Base.Seller and both old order numbers come from
            // OutTradeNo_Old, while the new OutTradeNo is the refund request number.
            Add(p, "merchantPwd", request.Req_Base.Seller, true);
            Add(p, "oldOrderNo", request.Req_Work.OutTradeNo_Old, true);
            Add(p, "oldOrderReqNo", request.Req_Work.OutTradeNo_Old, true);
            Add(p, "refundReqNo", request.Req_Work.OutTradeNo, true);
            // The refund date carries the day only, as yyyyMMdd.
            Add(p, "refundReqDate", DateTime.Now.ToString("yyyyMMdd"), true);
            Add(p, "transAmt", CommonUtils.StringToMoney(request.Req_Work.TotalFee).ToString(), true);
            return Send(request, url, work, p, out response);
        }

        // 参与 MAC 的参数名前加 *
        private static void Add(List<KeyValuePair<string, string>> p, string name, string value, bool inMac)
        {
            // A null value is stored as "", so neither the MAC nor the form sees null; e.g.
            // goodsName=null is sent as goodsName=.
            p.Add(new KeyValuePair<string, string>((inMac ? "*" : "") + name, value ?? ""));
        }

        private static int Send(PosO2ORequest request, string url, string work, List<KeyValuePair<string, string>> p, out PosO2OResponse response)
        {
            string desc = "[翼支付]" + work;
            response = new PosO2OResponse();
            O2OSaleProc_BestPay3.IniData(out response);
            try
            {
                // MAC 串: 参与签名的参数按顺序 大写参数名=值, 以 & 连接
                List<string> mac = new List<string>();
                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> kv in p)
                {
                    string name = kv.Key.TrimStart('*');
                    if (kv.Key.StartsWith("*"))
                    {
                        // merchantId=M1 then orderNo=A gives MERCHANTID=M1&ORDERNO=A. Values go in
                        // unencoded, in the order of the list.
                        mac.Add(name.ToUpper() + "=" + kv.Value);
                    }
                    // A repeated name would make Add throw, and the catch below turns that into
                    // -1.
                    form.Add(name, kv.Value);
                }
                // mac is added after the loop, so it is not part of its own input.
                form.Add("mac", YipayMD5.Sign(string.Join("&", mac), request.Req_Base.Key_o2o, input_charset));

                string dataIn = Core.CreateLinkString_url(form);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.3>请求[" + url + "]:" + dataIn);
                string dataOut = Core.Post(url, dataIn);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<2.4>返回:" + dataOut);

                YiResponse yi = PbUtil.Deserialize<YiResponse>(dataOut);
                // A success of false or a missing result both return -1 with the gateway's
                // errorCode and errorMsg.
                if (!yi.success || yi.result == null)
                {
                    response.ReturnMsg = "翼支付:[" + yi.errorCode + "]" + yi.errorMsg;
                    return -1;
                }
                response.OutTradeNo = yi.result.orderNo;
                response.TransactionId = yi.result.ourTransNo;
                response.ActTotalFee = CommonUtils.StringToMoney1(yi.result.transAmt);
                // transStatus B is paid (0), A is still paying (1), and any other value is a
                // failure (-1).
                switch (yi.result.transStatus)
                {
                    case "B":
                        response.TradeState = "支付成功";
                        response.ReturnMsg = "交易成功";
                        return 0;
                    case "A":
                        response.TradeState = "用户支付中";
                        response.ReturnMsg = "等待付款中";
                        return 1;
                    default:
                        response.TradeState = "支付失败";
                        response.ReturnMsg = "交易失败[" + yi.result.transStatus + "]";
                        return -1;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the network, parsing or a missing field, is reported
                // as -1 with its message and logged.
                response.ReturnMsg = "异常：" + ex.Message;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, desc + "<4.1> 错误:" + response.ReturnMsg);
                return -1;
            }
        }
    }
}
