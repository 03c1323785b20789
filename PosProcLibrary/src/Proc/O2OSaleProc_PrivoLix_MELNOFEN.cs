/*
 * Bridges POS requests to a fixed-width text protocol. The dispatcher picks one of five operations
 * by AppType, and each public wrapper resets the log path from app settings, times its private
 * worker and logs the result. Each worker checks required fields and overwrites AppType and
 * AppCode with protocol codes. It then pads fields in place to fixed widths, prefixes a six-digit
 * body length and sends the string through Core.submitToServer. Replies are cut by column offsets
 * with SubComment, whose wide-character count shifts later offsets. Workers return 0 on success, 1
 * for INPROCESS where handled, and -1 otherwise.
 */
namespace PosProcLibrary.Proc
{
    using PosProcLibrary.Data;
    using PosProcLibrary.Utils;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;

    /// <summary>
    /// Every member is static and works only on the request passed in. The workers modify that
    /// request in place, so a caller that reuses it after a call sees protocol codes and
    /// space-padded values instead of its own inputs.
    /// </summary>
    public class O2OSaleProc_PrivoLix_MELNOFEN
    {
        private const string THIRDPARTY = "PrivoLix_MELNOFEN";
        private const string appSale = "PrivoLix_MELNOFEN Sale";
        private const string appQuery = "PrivoLix_MELNOFEN Query";
        private const string appRefund = "PrivoLix_MELNOFEN Refund";
        private const string appCancel = "PrivoLix_MELNOFEN Cancel";

        /// <summary>
        /// Routes on the upper-cased AppType, so "sale" and "Sale" both reach the sale path.
        /// AppType must not be null: ToUpper runs before any check and outside any try block, so a
        /// null throws to the caller. The return value and response come straight from the chosen
        /// wrapper.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_MELNOFEN(PosO2ORequest request, out PosO2OResponse response)
        {
            int num = -1;
            string functionName = "[石基_PRIVOLIX_MELNOFEN]";
            string posId = request.Req_Work.PosId;
            // Logged before any wrapper runs, so it goes to whatever LogPath the caller supplied;
            // the wrappers replace LogPath with the configured value only afterwards.
            CommonUtils.WriteVELLAVANLog(1, posId, request.Req_Base.LogPath, functionName + "<2.1>开始处理: 操作类型:" + request.Req_Work.AppType.ToUpper());
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    return PosPay_o2o_PrivoLix_MELNOFEN_Sale(request, out response);
                case "SALEQUERY":
                    return PosPay_o2o_PrivoLix_MELNOFEN_saleQuery(request, out response);
                case "REFUND":
                    return PosPay_o2o_PrivoLix_MELNOFEN_Refund(request, out response);
                case "REFUNDQUERY":
                    return PosPay_o2o_PrivoLix_MELNOFEN_refundQuery(request, out response);
                case "CANCEL":
                    return PosPay_o2o_PrivoLix_MELNOFEN_Cancel(request, out response);
            }
            // Reached only for an AppType outside the five cases. The response is freshly created,
            // so every field except ReturnMsg keeps its default.
            num = -1;
            response = new PosO2OResponse();
            response.ReturnMsg = "交易类型[AppType]错误";
            return num;
        }

        /// <summary>
        /// Logs the input, times the call and logs the elapsed ms with the result. The real work
        /// happens in DoPosPay_o2o_PrivoLix_MELNOFEN_Sale.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_MELNOFEN_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Built from the caller's raw inputs before the worker pads or clears them, so the log
            // shows the payment code even though the worker later sends that field blank.
            string str = "收款台[" + request.Req_Work.PosId + "] 外部订单号[" + request.Req_Work.OutTradeNo + "] 消费金额[" + request.Req_Work.TotalFee + "] ShopId[" + request.Req_Work.ShopId + "] 操作人[" + request.Req_Work.PersonId + "] 付款码[" + request.Req_Work.BuyerCode + "] 支付渠道类型[" + request.Req_Work.Channel + "] 收单机构编码[" + request.Req_Work.Terminal_Params + "]";
            // Every wrapper overwrites LogPath from the logPath app setting, so the worker and all
            // later logs ignore any path the caller set. A missing key leaves it null, and the log
            // helpers then receive null.
            request.Req_Base.LogPath = ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Sale", "PrivoLix_MELNOFEN Sale", str);
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<消费>";
            string posId = request.Req_Work.PosId;
            CommonUtils.WriteVELLAVANLog(1, posId, request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + str);
            // The measured time spans the whole worker, including the server round trip, and is
            // logged together with the return code.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            int num = DoPosPay_o2o_PrivoLix_MELNOFEN_Sale(request, out response);
            watch.Stop();
            string timeconsuming = watch.ElapsedMilliseconds.ToString() + "ms";
            string dataout = "";
            // ReturnMsg can be null here, because the sale worker's empty-reply branch sets
            // TradeState rather than ReturnMsg.
            dataout = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Sale", timeconsuming, num, dataout);
            return num;
        }

        /// <summary>
        /// Checks Channel first, then the acquirer code for channel 27, then ReceiptNo. The first
        /// failed check sets ReturnMsg and returns -1 before anything is sent. Every later failure,
        /// including item parsing, padding of a null field, parse errors and short replies, lands
        /// in the catch block.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_MELNOFEN_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<消费>";
            string posId = request.Req_Work.PosId;
            string logPath = request.Req_Base.LogPath;
            try
            {
                if (string.IsNullOrEmpty(request.Req_Work.Channel))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的支付渠道类型";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // Only channel 27 demands Terminal_Params here. For other channels it may be
                // empty, but it is still padded to 54 columns before sending. An empty string
                // therefore goes out as spaces, while a null one throws and is returned as -1 by
                // the catch block.
                if (request.Req_Work.Channel.Equals("27") && string.IsNullOrEmpty(request.Req_Work.Terminal_Params))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的收单机构编码";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.ReceiptNo))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的交易号[JLBH]";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // lengthPayload starts as the fixed column count of the request; commodity_payload
                // stays empty unless item details are given.
                string commodity_payload = "";
                string lengthPayload = "250";
                string lengthCommodity = "";
                string commodity = "";
                //商品明细
                string attach = request.Req_Work.Attach;
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, functionName + "<2.3.1> 【传入商品明细】 [ " + attach + " ]");
                CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Sale", "PrivoLix_MELNOFEN Sale", attach);
                // With no item details, lengthCommodity and commodity stay empty. lengthPayload
                // then counts the 250 fixed columns alone and is sent as "000250".
                if (attach != null && !attach.Equals(""))
                {
                    List<RespDataWozf> lsRespGood = new List<RespDataWozf>();
                    // Attach holds a serialized list of RespDataWozf. Any exception raised while
                    // reading it, or a null list reaching Count, ends in the catch block before
                    // anything is sent.
                    lsRespGood = PbUtil.Deserialize<List<RespDataWozf>>(attach);
                    CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Sale", "PrivoLix_MELNOFEN Sale", "商品:" + lsRespGood.Count.ToString());
                    CommonUtils.WriteVELLAVANLog(1, posId, logPath, functionName + "<2.3.3> [ 商品计数:" + lsRespGood.Count.ToString() + " ]");
                    // Builds the six-character block header: the record width 180 followed by the
                    // item count padded to three digits. For example, 2 items give "180002".
                    lengthCommodity = "180" + lsRespGood.Count.ToString().PadLeft(3, '0');
                    // Body length is records plus fixed columns plus the six-character block
                    // header. With 2 items that is 2*180 + 250 + 6 = 616, which is sent later as
                    // "000616".
                    lengthPayload = (lsRespGood.Count * 180 + 250 + 6).ToString();
                    // Each record is 20+20+40+12+20+20+12+10+10+16 = 180 columns, in the order the
                    // server reads them. A null spcode, spbarcode, splm, spsb, lsdj, quantity or
                    // obligate throws while the record is built and aborts the sale through the
                    // catch block.
                    foreach (RespDataWozf data in lsRespGood)
                    {
                        // Name, category name and unit go through CommonUtils.PadRight_GBK to 40,
                        // 20 and 10. The other record fields use string.PadRight, which counts
                        // characters and never shortens, so a value longer than its width pushes
                        // every later column of the record and of the message.
                        data.spname = CommonUtils.PadRight_GBK(data.spname, 40, ' ');
                        data.splmmc = CommonUtils.PadRight_GBK(data.splmmc, 20, ' ');
                        data.unit = CommonUtils.PadRight_GBK(data.unit, 10, ' ');
                        //内容
                        commodity = commodity + data.spcode.PadRight(20, ' ') +
                        data.spbarcode.PadRight(20, ' ') +
                        data.spname +
                        data.splm.PadRight(12, ' ') +
                        data.splmmc +
                        data.spsb.PadRight(20, ' ') +
                        data.lsdj.PadRight(12, ' ') +
                        data.quantity.PadRight(10, ' ') +
                        data.unit +
                        data.obligate.PadRight(16, ' ');
                    }
                }
                // With items, this is the six-character block header plus all records; without
                // items it is empty, so nothing follows the acquirer code.
                commodity_payload = lengthCommodity + commodity;
                lengthPayload = lengthPayload.ToString().PadLeft(6, '0');
                // Protocol codes replace the caller's values in the request itself: 01 marks a
                // sale, and every operation in this class sends 33 as AppCode. The four-space Desc
                // fills the reserved field, and BuyerCode is blanked so the 30-column payment-code
                // field goes out as spaces.
                request.Req_Work.AppType = "01";
                request.Req_Work.AppCode = "33";
                request.Req_Work.Desc = "    ";
                request.Req_Work.BuyerCode = "";
                // A readable form of the message, used for the log only. Its timestamp comes from
                // a separate DateTime.Now call, so it can differ by a second from the one actually
                // sent.
                string sendLog = lengthPayload + " 交易代码=" + request.Req_Work.AppType
                    + " 支付类型=" + request.Req_Work.AppCode
                    + " 门店编号=" + request.Req_Work.ShopId
                    + " 操作员号=" + request.Req_Work.PersonId
                    + " pos编号=" + request.Req_Work.PosId
                    + " 交易号=" + request.Req_Work.ReceiptNo
                    + " 商户订单号=" + request.Req_Work.OutTradeNo
                    + " 付款码=" + request.Req_Work.BuyerCode
                    + " 支付金额=" + request.Req_Work.TotalFee
                    + " 支付时间=" + DateTime.Now.ToString("yyyyMMddHHmmss")
                    + " 预留=" + request.Req_Work.Desc
                    + " 支付渠道类型=" + request.Req_Work.Channel.ToString()
                    + " 收单机构编码=" + request.Req_Work.Terminal_Params
                    + " 商品明细长度= " + lengthCommodity
                    + " 商品明细= " + commodity_payload;

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.5> 发送报文: [" + sendLog + " ]");

                // Field widths in the request: 15 for shop, operator, POS and receipt, 64 for the
                // order number, 30 for the buyer code, 12 for the amount, 8 for the channel and 54
                // for the acquirer code. Order matters because the server reads by position.
                // ShopId comes padded to 32 by BasePrivoLix.GetPrivoLixBaseInfo, so it is trimmed
                // first to fit its 15 columns, as in every request of this file.
                request.Req_Work.ShopId = request.Req_Work.ShopId.Trim().PadRight(15, ' ');
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                // Only the local copy of PosId is padded. request.Req_Work.PosId stays as given,
                // so the log calls below still tag entries with the raw POS id.
                posId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');
                request.Req_Work.BuyerCode = request.Req_Work.BuyerCode.PadRight(30, ' ');
                request.Req_Work.TotalFee = request.Req_Work.TotalFee.PadRight(12, ' ');
                request.Req_Work.Channel = request.Req_Work.Channel.PadRight(8, ' ');
                request.Req_Work.Terminal_Params = request.Req_Work.Terminal_Params.PadRight(54, ' ');
                // The fixed fields sum to 2+2+15*4+64+30+12+14+4+8+54 = 250 columns, matching
                // lengthPayload, and the item block follows them. PadRight never cuts a longer
                // value, so an oversized field shifts every later column and the declared length
                // no longer matches the body.
                string dataIn = lengthPayload + request.Req_Work.AppType + request.Req_Work.AppCode + request.Req_Work.ShopId + request.Req_Work.PersonId + posId
                    + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.BuyerCode + request.Req_Work.TotalFee
                    + DateTime.Now.ToString("yyyyMMddHHmmss") + request.Req_Work.Desc + request.Req_Work.Channel + request.Req_Work.Terminal_Params + commodity_payload;
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.6> 发送privolix报文: [" + dataIn + " ]");
                string replyData = "";

                // Synchronous call whose returned text is parsed below. Any exception it throws is
                // caught as a failed sale.
                replyData = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + replyData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.7> 接收privolix报文: [" + replyData + " ]");
                // A null or empty reply returns -1 with the reason in TradeState, leaving
                // ReturnMsg unset.
                if (replyData == null || replyData.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.TradeState = "返回数据为空";
                    return -1;
                }
                // Filled field by field from the reply, then copied into response once the code
                // and body are read.
                PosO2OResponsePrivoLix_Pay_Data new_Pay_Data = new PosO2OResponsePrivoLix_Pay_Data();

                // idx is the running count of wide characters already consumed. Offsets below are
                // written in columns, where a wide character takes two, and subtracting idx turns
                // them into string indexes. Fields must therefore be read in order, each adding
                // its iCh to idx before the next offset is used.
                int idx = 0;
                // 头部请求应答信息
                int iCh = 0;                             //汉字累计
                // Parses the six-character length prefix only to check that it is numeric; a
                // non-number throws FormatException and is caught as -1. The value itself is
                // discarded and is not compared with the reply length.
                int.Parse(SubComment(replyData, 0, 6, out iCh).Replace(" ", ""));
                // Header layout is a 16-column code at 6, a 16-column status at 22 and a
                // 300-column message at 38. Replace removes every space, not just the padding, so
                // a message or name that contains spaces comes back joined up.
                new_Pay_Data.rspCode = SubComment(replyData, 6 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.status = SubComment(replyData, 22 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.rspMessage = SubComment(replyData, 38 - idx, 300, out iCh).Replace(" ", "");
                idx = idx + iCh;

                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.8> 接收privolix报文: [接收数据:Code:" + new_Pay_Data.rspCode + ",status:" + new_Pay_Data.status + ",msg:" + new_Pay_Data.rspMessage);
                // Only a code of exactly SUCCESS continues. Anything else returns -1 with the
                // server's message and skips the body, so the response carries no order data.
                if (!"SUCCESS".Equals(new_Pay_Data.rspCode))
                {
                    response.ReturnMsg = new_Pay_Data.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回失败: " + new_Pay_Data.rspCode);
                    return -1;
                }
                ///// 返回的内容
                new_Pay_Data.orderTime = SubComment(replyData, 338 - idx, 14, out iCh).Replace(" ", "");
                idx = idx + iCh;
                // Body of a successful reply: a 14-column order time at 338, then the 64-column
                // order id at 352 and the 64-column platform serial number at 416.
                new_Pay_Data.orderId = SubComment(replyData, 352 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.tradeNo = SubComment(replyData, 416 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                // The three 12-column amounts at 480, 492 and 504 use TryParse. A blank or
                // non-integer field leaves the value at 0 instead of failing the sale.
                int.TryParse(SubComment(replyData, 480 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.payAmount);
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 492 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.preferentialAmount);
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 504 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.preferentialAmount_QT);
                idx = idx + iCh;
                new_Pay_Data.merchantName = SubComment(replyData, 516 - idx, 32, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.merchantId = SubComment(replyData, 548 - idx, 40, out iCh).Replace(" ", "");
                string payType = SubComment(replyData, 588 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;

                // The 12-column amounts at 652 and 664 stay as text and reach the caller only
                // inside melnofenPayList, as jzje and qdjfje.
                string integerTotal_account = SubComment(replyData, 652 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string integerTotal_jifen = SubComment(replyData, 664 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string actualPaydAmount = SubComment(replyData, 676 - idx, 40, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string paySubResult = SubComment(replyData, 716 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string reserve = SubComment(replyData, 722 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;

                //银石特有返回参数
                melnofenPayList melnofenPayList = new melnofenPayList();
                // Channel-specific account and card details gathered here are serialized by PbUtil
                // into response.QrString. Callers read them from that string rather than from
                // separate response fields.
                melnofenPayList.jzje = integerTotal_account;
                melnofenPayList.qdjfje = integerTotal_jifen;
                // The card block starts at column 728: account, id, card number and auth code at
                // 64 columns each, then batch 6, serial 20, card type 20, issuing bank 100, issuer
                // 20 and reference 30, ending at column 1180.
                melnofenPayList.accountNo = SubComment(replyData, 728 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.id = SubComment(replyData, 792 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardNo = SubComment(replyData, 856 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.authCode = SubComment(replyData, 920 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.batchNo = SubComment(replyData, 984 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.serialNo = SubComment(replyData, 990 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardType = SubComment(replyData, 1010 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueBank = SubComment(replyData, 1030 - idx, 100, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueNo = SubComment(replyData, 1130 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.refNo = SubComment(replyData, 1150 - idx, 30, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string dataOut = "";
                dataOut = " 返回状态码=" + new_Pay_Data.rspCode + " 业务结果=" + new_Pay_Data.status + " 返回描述=" + new_Pay_Data.rspMessage +
                          " 支付时间=" + new_Pay_Data.orderTime + " 商户订单号=" + new_Pay_Data.orderId + " 银石平台交易流水号=" + new_Pay_Data.tradeNo + " 实际扣款金额(发票金额(顾客实际支付的金额))=" +  new_Pay_Data.payAmount +
                          " 商户优惠金额(商户折扣金额)=" + new_Pay_Data.preferentialAmount + " 其它优惠金额(渠道折扣金额)=" + new_Pay_Data.preferentialAmount_QT + " 商户名称=" + new_Pay_Data.merchantName + " 商户编号=" + new_Pay_Data.merchantId +
                          " 商户进账金额， 以分为单位= " + integerTotal_account + " 受理渠道返回的积分金额 = " + integerTotal_jifen + " 银石云端支付特定返回参数=" + PbUtil.Serialize(melnofenPayList);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + dataOut);
                // TransactionId takes the platform serial number. OutTradeNo takes the order id
                // echoed by the server, not the caller's padded value.
                response.TransactionId = new_Pay_Data.tradeNo;
                response.OutTradeNo = new_Pay_Data.orderId;
                response.MerchantId = new_Pay_Data.merchantId;
                response.MerchantName = new_Pay_Data.merchantName;
                response.TradeState = new_Pay_Data.status;
                response.ReturnMsg = new_Pay_Data.rspMessage;
                response.OrderTime = new_Pay_Data.orderTime;
                response.ActTotalFee = new_Pay_Data.payAmount;
                // CouponFee receives the other, channel-side discount parsed third, and
                // CouponFee_Shop receives the merchant discount parsed second.
                response.CouponFee = new_Pay_Data.preferentialAmount_QT;
                response.CouponFee_Shop = new_Pay_Data.preferentialAmount;
                response.QrString = PbUtil.Serialize(melnofenPayList);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回paylistdata: " + response.QrString);
                // Business status maps to the return code: SUCCESS gives 0, INPROCESS gives 1, and
                // any other status gives -1 even though the response fields are already filled.
                if (new_Pay_Data.status == "SUCCESS")
                {
                    return 0;
                }
                else if (new_Pay_Data.status == "INPROCESS")
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception exception)
            {
                // Any exception in validation, item parsing, padding, sending or reply slicing
                // ends here with -1 and the exception text in ReturnMsg. Response fields set
                // before the exception stay set.
                response.ReturnMsg = "异常:" + exception.Message;
                CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath, " [V1.0 时间:2019.03.08_01] 异常:" + exception.Message);
                return -1;
            }
        }

        public static int PosPay_o2o_PrivoLix_MELNOFEN_saleQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            // Logs only POS, order number and shop; the fields the worker actually sends for the
            // query are logged inside the worker.
            string str = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo + " shopid=" + request.Req_Work.ShopId;
            request.Req_Base.LogPath = ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Query", str);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            int num = DoPosPay_o2o_PrivoLix_MELNOFEN_saleQuery(request, out response);
            watch.Stop();
            string timeconsuming = watch.ElapsedMilliseconds.ToString() + "ms";
            string dataout = "";
            dataout = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Query", timeconsuming, num, dataout);
            return num;
        }

        /// <summary>
        /// Asks the server for the state of an earlier sale, identified by OutTradeNo_Old and
        /// OrderTime_Old, and parses the reply with the same offsets as a sale reply. It requires
        /// Channel, an acquirer code for channel 27, ReceiptNo and OutTradeNo_Old, though the query
        /// message itself carries neither channel nor acquirer code.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_MELNOFEN_saleQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<消费查询>";
            string logPath = request.Req_Base.LogPath;
            string posId = request.Req_Work.PosId;
            try
            {
                if (string.IsNullOrEmpty(request.Req_Work.Channel))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的支付渠道类型";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (request.Req_Work.Channel.Equals("27") && string.IsNullOrEmpty(request.Req_Work.Terminal_Params))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的收单机构编码";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.ReceiptNo))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的交易号[JLBH]";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的原商户订单号]";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // 02 marks a query of a sale; AppCode stays 33 as in every operation here.
                request.Req_Work.AppType = "02";
                request.Req_Work.AppCode = "33";
                // The fixed length 000142 covers 2+2+15*4+64 = 128 padded columns plus
                // OrderTime_Old. That value is appended unpadded, so it must be exactly 14
                // characters for the length to hold, and a null OrderTime_Old simply concatenates
                // as nothing.
                string sendLog = "000142 交易代码" + request.Req_Work.AppType + " 支付类型=" + request.Req_Work.AppCode + " 门店代码=" + request.Req_Work.ShopId + " 操作员=" + request.Req_Work.PersonId + " pos编号=" + request.Req_Work.PosId + " 交易号=" + request.Req_Work.ReceiptNo + " 原商户订单号=" + request.Req_Work.OutTradeNo_Old + " 原支付时间=" + request.Req_Work.OrderTime_Old;
                CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Query", "PrivoLix_MELNOFEN Query", sendLog);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.5> 发送报文: [" + sendLog + " ]");
                request.Req_Work.ShopId = request.Req_Work.ShopId.Trim().PadRight(15, ' ');
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                // Unlike the sale path, PosId is padded in the request itself. The local posId
                // taken earlier keeps the raw value for the logs that follow.
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                string dataIn = "000142" + request.Req_Work.AppType + request.Req_Work.AppCode + request.Req_Work.ShopId + request.Req_Work.PersonId + request.Req_Work.PosId + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo_Old + request.Req_Work.OrderTime_Old;
                string replyData = "";
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, functionName + "<2.3.6> 发送privolix报文: [" + dataIn + " ]");
                replyData = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + replyData);
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, functionName + "<2.3.7> 接收privolix报文: [" + replyData + " ]");
                // Here an empty reply sets ReturnMsg, so the wrapper logs the reason.
                if (replyData == null || replyData.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return -1;
                }
                PosO2OResponsePrivoLix_Pay_Data new_Pay_Data = new PosO2OResponsePrivoLix_Pay_Data();

                int idx = 0;
                // 头部请求应答信息
                int iCh = 0;                             //汉字累计
                // Same numeric check of the six-character length prefix as in the sale path; a
                // non-number is caught as -1.
                int.Parse(SubComment(replyData, 0, 6, out iCh).Replace(" ", ""));
                new_Pay_Data.rspCode = SubComment(replyData, 6 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.status = SubComment(replyData, 22 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.rspMessage = SubComment(replyData, 38 - idx, 300, out iCh).Replace(" ", "");
                idx = idx + iCh;
                
                CommonUtils.WriteVELLAVANLog(0, posId, request.Req_Base.LogPath, " [V1.0 时间:2019.03.08_01] 接收数据:Code:" + new_Pay_Data.rspCode + ",status:" + new_Pay_Data.status + ",msg:" + new_Pay_Data.rspMessage);
                if (!"SUCCESS".Equals(new_Pay_Data.rspCode))
                {
                    response.ReturnMsg = new_Pay_Data.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 失败的返回: " + new_Pay_Data.rspCode);
                    return -1;
                }
                ///// 返回的内容
                new_Pay_Data.orderTime = SubComment(replyData, 338 - idx, 14, out iCh).Replace(" ", "");
                idx = idx + iCh;
                // The offsets repeat the sale reply layout exactly, so a change to that layout has
                // to be made in both places.
                new_Pay_Data.orderId = SubComment(replyData, 352 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.tradeNo = SubComment(replyData, 416 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 480 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.payAmount);
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 492 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.preferentialAmount);
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 504 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.preferentialAmount_QT);
                idx = idx + iCh;
                new_Pay_Data.merchantName = SubComment(replyData, 516 - idx, 32, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.merchantId = SubComment(replyData, 548 - idx, 40, out iCh).Replace(" ", "");
                string payType = SubComment(replyData, 588 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string integerTotal_account = SubComment(replyData, 652 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string integerTotal_jifen = SubComment(replyData, 664 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string actualPaydAmount = SubComment(replyData, 676 - idx, 40, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string paySubResult = SubComment(replyData, 716 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string reserve = SubComment(replyData, 722 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;

                melnofenPayList melnofenPayList = new melnofenPayList();
                melnofenPayList.jzje = integerTotal_account;
                melnofenPayList.qdjfje = integerTotal_jifen;
                melnofenPayList.accountNo = SubComment(replyData, 728 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.id = SubComment(replyData, 792 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardNo = SubComment(replyData, 856 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.authCode = SubComment(replyData, 920 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.batchNo = SubComment(replyData, 984 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.serialNo = SubComment(replyData, 990 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardType = SubComment(replyData, 1010 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueBank = SubComment(replyData, 1030 - idx, 100, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueNo = SubComment(replyData, 1130 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.refNo = SubComment(replyData, 1150 - idx, 30, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string dataOut = "";
                dataOut = " 返回状态码=" + new_Pay_Data.rspCode + " 业务结果=" + new_Pay_Data.status + " 返回描述=" + new_Pay_Data.rspMessage +
                         " 支付时间=" + new_Pay_Data.orderTime + " 商户订单号=" + new_Pay_Data.orderId + " 银石平台交易流水号=" + new_Pay_Data.tradeNo + " 实际扣款金额(发票金额(顾客实际支付的金额))=" + new_Pay_Data.payAmount +
                         " 商户优惠金额(商户折扣金额)=" + new_Pay_Data.preferentialAmount + " 其它优惠金额(渠道折扣金额)=" + new_Pay_Data.preferentialAmount_QT + " 商户名称=" + new_Pay_Data.merchantName + " 商户编号=" + new_Pay_Data.merchantId +
                         " 商户进账金额， 以分为单位= " + integerTotal_account + " 受理渠道返回的积分金额 = " + integerTotal_jifen + " 银石云端支付特定返回参数=" + PbUtil.Serialize(melnofenPayList);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + dataOut);
                response.TransactionId = new_Pay_Data.tradeNo;
                response.OutTradeNo = new_Pay_Data.orderId;
                response.MerchantId = new_Pay_Data.merchantId;
                response.MerchantName = new_Pay_Data.merchantName;
                response.ReturnMsg = new_Pay_Data.rspMessage;
                response.OrderTime = new_Pay_Data.orderTime;
                response.ActTotalFee = new_Pay_Data.payAmount;
                response.CouponFee = new_Pay_Data.preferentialAmount_QT; 
                response.CouponFee_Shop = new_Pay_Data.preferentialAmount;
                response.TradeState = new_Pay_Data.status;
                response.QrString = PbUtil.Serialize(melnofenPayList);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回paylistdata: " + response.QrString);
                // Same mapping as a sale: SUCCESS gives 0, INPROCESS gives 1, and any other status
                // gives -1.
                if (new_Pay_Data.status == "SUCCESS")
                {
                    return 0;
                }
                else if (new_Pay_Data.status == "INPROCESS")
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception exception)
            {
                // An exception gives -1 with its message in ReturnMsg; this path logs through
                // WriteInputString rather than the tagged log.
                response.ReturnMsg = "异常:" + exception.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "11 异常了： " + exception.Message);
                return -1;
            }
        }

        public static int PosPay_o2o_PrivoLix_MELNOFEN_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // TotalFee here is the amount to refund; the original amount travels separately in
            // TotalFee_Old.
            string str = "收款台[" + request.Req_Work.PosId + "] 外部订单号[" + request.Req_Work.OutTradeNo + "] 退货金额[" + request.Req_Work.TotalFee + "] ShopId[" + request.Req_Work.ShopId + "] 操作人[" + request.Req_Work.PersonId + "] 付款码[" + request.Req_Work.BuyerCode + "] 支付渠道类型[" + request.Req_Work.Channel + "] 收单机构编码[" + request.Req_Work.Terminal_Params + "]";
            request.Req_Base.LogPath = ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Refund", "PrivoLix_MELNOFEN Refund", str);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            int num = DoPosPay_o2o_PrivoLix_MELNOFEN_Refund(request, out response);
            watch.Stop();
            string timeconsuming = watch.ElapsedMilliseconds.ToString() + "ms";
            string dataout = "";
            dataout = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Refund", timeconsuming, num, dataout);
            return num;
        }
        
        /// <summary>
        /// Refunds an earlier sale. Unlike the sale path, it requires Terminal_Params for every
        /// channel, checked before Channel and ReceiptNo. OutTradeNo, OutTradeNo_Old, OrderTime_Old
        /// and TotalFee_Old are not checked, but all of them are padded below, so a null among them
        /// throws and is returned as -1.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_MELNOFEN_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string posId = request.Req_Work.PosId;
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<退款>";
            string logPath = request.Req_Base.LogPath;
            try
            {
                if (string.IsNullOrEmpty(request.Req_Work.Terminal_Params))
                {
                    response.ReturnMsg = "privolix银石云端支付<退款>：请传入正确的收单机构编码";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.Channel))
                {
                    response.ReturnMsg = "privolix银石云端支付<退款>：请传入正确的支付渠道类型";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.ReceiptNo))
                {
                    response.ReturnMsg = "privolix银石云端支付<退款>：请传入正确的交易号[JLBH]";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // 03 marks a refund.
                request.Req_Work.AppType = "03";
                request.Req_Work.AppCode = "33";
                // Taken once, so the time sent in the message and the time returned in
                // response.OrderTime are identical.
                string refundTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                string sendLog = "000260 交易代码=" + request.Req_Work.AppType + " 支付类型=" + request.Req_Work.AppCode + "门店代码=" + request.Req_Work.ShopId + " 操作员" + request.Req_Work.PersonId + "pos编号=" + request.Req_Work.PosId + " 交易号=" + request.Req_Work.ReceiptNo + "商户退货请求单号="
                    + request.Req_Work.OutTradeNo + "原商户订单号=" + request.Req_Work.OutTradeNo_Old + "原支付时间=" + request.Req_Work.OrderTime_Old + "原交易金额=" + request.Req_Work.TotalFee_Old + "退款金额=" + request.Req_Work.TotalFee
                    + "退款时间=" + refundTime + " 支付渠道类型=" + request.Req_Work.Channel.ToString() + " 收单机构编码=" + request.Req_Work.Terminal_Params;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "发送报文: " + sendLog);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.5> 发送报文: [" + sendLog + " ]");
                request.Req_Work.ShopId = request.Req_Work.ShopId.Trim().PadRight(15, ' ');
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                posId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                // OrderTime_Old is padded to 14 here, so a shorter value still keeps the declared
                // length; a longer one is not cut and shifts the fields after it.
                request.Req_Work.OrderTime_Old = request.Req_Work.OrderTime_Old.PadRight(14, ' ');
                request.Req_Work.TotalFee_Old = request.Req_Work.TotalFee_Old.PadRight(12, ' ');
                request.Req_Work.TotalFee = request.Req_Work.TotalFee.PadRight(12, ' ');
                request.Req_Work.Channel = request.Req_Work.Channel.PadRight(8, ' ');
                // The acquirer code gets 8 columns in a refund, against 54 in a sale.
                request.Req_Work.Terminal_Params = request.Req_Work.Terminal_Params.PadRight(8, ' ');
                // Layout after 000260: 2+2+15*4 = 64, the refund and original order numbers at 64
                // each, original time 14, original and refund amounts at 12 each, refund time 14,
                // channel 8 and acquirer code 8, totalling 260.
                string dataIn = "000260" + request.Req_Work.AppType + request.Req_Work.AppCode + request.Req_Work.ShopId + request.Req_Work.PersonId + posId
                    + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.OutTradeNo_Old + request.Req_Work.OrderTime_Old + request.Req_Work.TotalFee_Old + request.Req_Work.TotalFee 
                    + refundTime + request.Req_Work.Channel + request.Req_Work.Terminal_Params;
                string replyData = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.6> 发送privolix报文: [" + dataIn + " ]");
                replyData = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + replyData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.7> 接收privolix报文: [" + replyData + " ]");
                if (replyData == null || replyData.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return -1;
                }
                PosO2OResponsePrivoLix_Pay_Data new_Pay_Data = new PosO2OResponsePrivoLix_Pay_Data();

                int idx = 0;
                // 头部请求应答信息
                int iCh = 0;                             //汉字累计
                // Refund replies skip the numeric check of the length prefix; the header still
                // starts at column 6 with the same widths as a sale.
                new_Pay_Data.rspCode = SubComment(replyData, 6 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.status = SubComment(replyData, 22 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.rspMessage = SubComment(replyData, 38 - idx, 300, out iCh).Replace(" ", "");
                idx = idx + iCh;

                CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath, " [V1.0 时间:2019.03.08_01] 接收数据:Code:" + new_Pay_Data.rspCode + "status:" + new_Pay_Data.status + "msg:" + new_Pay_Data.rspMessage);
                if (!"SUCCESS".Equals(new_Pay_Data.rspCode))
                {
                    response.ReturnMsg = new_Pay_Data.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix失败的返回: " + new_Pay_Data.rspCode);
                    return -1;
                }
                // Refund reply body: a 64-column serial at 338, a 64-column order id at 402, the
                // refund amount at 466, merchant name (32) at 478, merchant id (40) at 510 and
                // payment type (24) at 550.
                new_Pay_Data.tradeNo = SubComment(replyData, 338 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.orderId = SubComment(replyData, 402 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 466 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.payAmount);
                idx = idx + iCh;
                new_Pay_Data.merchantName = SubComment(replyData, 478 - idx, 32, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.merchantId = SubComment(replyData, 510 - idx, 40, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.payType = SubComment(replyData, 550 - idx, 24, out iCh).Replace(" ", "");
                idx = idx + iCh;

                // These are three 12-column amounts at 574, 586 and 598, followed by a 10-column
                // sub-result at 610.
                string merchant_num = SubComment(replyData, 574 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string integerTotal_jifen = SubComment(replyData, 586 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string actualPaydAmount = SubComment(replyData, 598 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string paySubResult = SubComment(replyData, 610 - idx, 10, out iCh).Replace(" ", "");
                idx = idx + iCh;

                melnofenPayList melnofenPayList = new melnofenPayList();
                // The three amounts go into the refund-specific slots of melnofenPayList, not into
                // the sale's jzje and qdjfje.
                melnofenPayList.actualRefundAmount = merchant_num;
                melnofenPayList.preferentialRefundAmount_shop = integerTotal_jifen;
                melnofenPayList.preferentialRefundAmount_channel = actualPaydAmount;
                // The card block starts at 620, 108 columns earlier than in a sale reply. It uses
                // the same field widths and ends at 1072.
                melnofenPayList.accountNo = SubComment(replyData, 620 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.id = SubComment(replyData, 684 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardNo = SubComment(replyData, 748 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.authCode = SubComment(replyData, 812 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.batchNo = SubComment(replyData, 876 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.serialNo = SubComment(replyData, 882 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardType = SubComment(replyData, 902 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueBank = SubComment(replyData, 922 - idx, 100, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueNo = SubComment(replyData, 1022 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.refNo = SubComment(replyData, 1042 - idx, 30, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string dataOut = "";
                dataOut = " 返回状态码=" + new_Pay_Data.rspCode + " 业务结果=" + new_Pay_Data.status + " 返回描述=" + new_Pay_Data.rspMessage +
                         " 支付时间=" + new_Pay_Data.orderTime + " 商户订单号=" + new_Pay_Data.orderId + " 银石平台交易流水号=" + new_Pay_Data.tradeNo + " 退款金额=" + new_Pay_Data.payAmount +
                         " 商户名称=" + new_Pay_Data.merchantName + " 商户编号=" + new_Pay_Data.merchantId +
                         " 渠道优惠退款金额=" + actualPaydAmount + " 买家实际退款金额= " + merchant_num + " 商户优惠退款金额 = " + integerTotal_jifen 
                         + " 银石云端支付特定返回参数=" + PbUtil.Serialize(melnofenPayList);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + dataOut);
                // The platform serial goes into OutRefundNo here, not TransactionId. OrderTime is
                // the local refund time that was sent, not a time read from the reply.
                response.OutRefundNo = new_Pay_Data.tradeNo;
                response.OutTradeNo = new_Pay_Data.orderId;
                response.TradeState = new_Pay_Data.status;
                response.ReturnMsg = new_Pay_Data.rspMessage;
                response.ActTotalFee = new_Pay_Data.payAmount;
                response.OrderTime = refundTime;
                response.QrString = PbUtil.Serialize(melnofenPayList);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回paylistdata: " + response.QrString);
                // Only SUCCESS gives 0. Unlike a sale and the two queries, INPROCESS is not mapped
                // to 1 and returns -1.
                if (new_Pay_Data.status == "SUCCESS") return 0;
                return -1;
            }
            catch (Exception exception)
            {
                response.ReturnMsg = "异常:" + exception.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "退货异常了： " + exception.Message);
                return -1;
            }
        }

        public static int PosPay_o2o_PrivoLix_MELNOFEN_refundQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            // The summary logs Attach as the order time along with TransactionId, but the worker
            // sends OrderTime_Old and does not read TransactionId.
            string str = "posId=" + request.Req_Work.PosId + " out_trade_no=" + request.Req_Work.OutTradeNo + " shopid=" + request.Req_Work.ShopId
                 + " ordertime=" + request.Req_Work.Attach + " TransactionId=" + request.Req_Work.TransactionId;
            request.Req_Base.LogPath = ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Query", str);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            int num = DoPosPay_o2o_PrivoLix_MELNOFEN_refundQuery(request, out response);
            watch.Stop();
            string timeconsuming = watch.ElapsedMilliseconds.ToString() + "ms";
            string dataout = "";
            dataout = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Query", timeconsuming, num, dataout);
            return num;
        }

        /// <summary>
        /// Queries a refund without any validation. A null among ShopId, PersonId, PosId,
        /// ReceiptNo, OutTradeNo or OutTradeNo_Old throws during padding and returns -1. Channel
        /// and Terminal_Params are not sent at all.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_MELNOFEN_refundQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<退款查询>";
            string logPath = request.Req_Base.LogPath;
            string posId = request.Req_Work.PosId;
            try
            {
                // 04 marks a refund query.
                request.Req_Work.AppType = "04";
                request.Req_Work.AppCode = "33";
                string sendLog = "000206 交易代码" + request.Req_Work.AppType + " 支付类型=" + request.Req_Work.AppCode + " 门店代码=" + request.Req_Work.ShopId + " 操作员=" + request.Req_Work.PersonId + " pos编号=" + request.Req_Work.PosId + " 交易号=" + request.Req_Work.ReceiptNo + " 商户退款请求单号=" + request.Req_Work.OutTradeNo + " 原商户订单号=" + request.Req_Work.OutTradeNo_Old + " 退款时间=" + request.Req_Work.OrderTime_Old;
                CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Query", "PrivoLix_MELNOFEN Query", sendLog);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.5> 发送报文: [" + sendLog + " ]");
                request.Req_Work.ShopId = request.Req_Work.ShopId.Trim().PadRight(15, ' ');
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                posId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                // 000206 is 2+2+15*4+64+64 = 192 padded columns plus OrderTime_Old, which is
                // appended unpadded. That value must be exactly 14 characters, and the log labels
                // it as the refund time.
                string dataIn = "000206" + request.Req_Work.AppType + request.Req_Work.AppCode + request.Req_Work.ShopId + request.Req_Work.PersonId + posId
                    + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.OutTradeNo_Old + request.Req_Work.OrderTime_Old;
                string replyData = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.6> 发送privolix报文: [" + dataIn + " ]");
                replyData = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + replyData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.7> 接收privolix报文: [" + replyData + " ]");
                if (replyData == null || replyData.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return -1;
                }
                PosO2OResponsePrivoLix_Pay_Data new_Pay_Data = new PosO2OResponsePrivoLix_Pay_Data();

                int idx = 0;
                // 头部请求应答信息
                int iCh = 0;                             //汉字累计
                // Header and body are read with the refund reply offsets, so this parse has to
                // stay in step with the refund worker.
                new_Pay_Data.rspCode = SubComment(replyData, 6 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.status = SubComment(replyData, 22 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.rspMessage = SubComment(replyData, 38 - idx, 300, out iCh).Replace(" ", "");
                idx = idx + iCh;

                CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath, " [V1.0 时间:2019.03.08_01] 接收数据:Code:" + new_Pay_Data.rspCode + ",status:" + new_Pay_Data.status + ",msg:" + new_Pay_Data.rspMessage);
                if (!"SUCCESS".Equals(new_Pay_Data.rspCode))
                {
                    response.ReturnMsg = new_Pay_Data.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 失败的返回: " + new_Pay_Data.rspCode);
                    return -1;
                }
                new_Pay_Data.tradeNo = SubComment(replyData, 338 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.orderId = SubComment(replyData, 402 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                int.TryParse(SubComment(replyData, 466 - idx, 12, out iCh).Replace(" ", ""), out new_Pay_Data.payAmount);
                idx = idx + iCh;
                new_Pay_Data.merchantName = SubComment(replyData, 478 - idx, 32, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.merchantId = SubComment(replyData, 510 - idx, 40, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.payType = SubComment(replyData, 550 - idx, 24, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string merchant_num = SubComment(replyData, 574 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string integerTotal_jifen = SubComment(replyData, 586 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string actualPaydAmount = SubComment(replyData, 598 - idx, 12, out iCh).Replace(" ", "");
                idx = idx + iCh;
                string paySubResult = SubComment(replyData, 610 - idx, 10, out iCh).Replace(" ", "");
                idx = idx + iCh;

                melnofenPayList melnofenPayList = new melnofenPayList();
                melnofenPayList.actualRefundAmount = merchant_num;
                melnofenPayList.preferentialRefundAmount_shop = integerTotal_jifen;
                melnofenPayList.preferentialRefundAmount_channel = actualPaydAmount;
                melnofenPayList.accountNo = SubComment(replyData, 620 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.id = SubComment(replyData, 684 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardNo = SubComment(replyData, 748 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.authCode = SubComment(replyData, 812 - idx, 64, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.batchNo = SubComment(replyData, 876 - idx, 6, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.serialNo = SubComment(replyData, 882 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.cardType = SubComment(replyData, 902 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueBank = SubComment(replyData, 922 - idx, 100, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.issueNo = SubComment(replyData, 1022 - idx, 20, out iCh).Replace(" ", "");
                idx = idx + iCh;
                melnofenPayList.refNo = SubComment(replyData, 1042 - idx, 30, out iCh).Replace(" ", "");
                idx = idx + iCh;

                string dataOut = "";
                dataOut = " 返回状态码=" + new_Pay_Data.rspCode + " 业务结果=" + new_Pay_Data.status + " 返回描述=" + new_Pay_Data.rspMessage +
                          " 支付时间=" + new_Pay_Data.orderTime + " 商户订单号=" + new_Pay_Data.orderId + " 银石平台交易流水号=" + new_Pay_Data.tradeNo + " 退款金额=" + new_Pay_Data.payAmount +
                          " 商户名称=" + new_Pay_Data.merchantName + " 商户编号=" + new_Pay_Data.merchantId +
                          " 渠道优惠退款金额=" + actualPaydAmount + " 买家实际退款金额= " + merchant_num + " 商户优惠退款金额 = " + integerTotal_jifen
                          + " 银石云端支付特定返回参数=" + PbUtil.Serialize(melnofenPayList);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + dataOut);
                // Same response mapping as a refund, except that OrderTime is left unset.
                response.OutRefundNo = new_Pay_Data.tradeNo;
                response.OutTradeNo = new_Pay_Data.orderId;
                response.TradeState = new_Pay_Data.status;
                response.ReturnMsg = new_Pay_Data.rspMessage;
                response.ActTotalFee = new_Pay_Data.payAmount;
                response.QrString = PbUtil.Serialize(melnofenPayList);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回paylistdata: " + response.QrString);
                // Unlike a refund, INPROCESS yields 1 here.
                if (new_Pay_Data.status == "SUCCESS")
                {
                    return 0;
                }
                else if (new_Pay_Data.status == "INPROCESS")
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception exception)
            {
                response.ReturnMsg = "异常:" + exception.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "11 异常了： " + exception.Message);
                return -1;
            }
        }

        public static int PosPay_o2o_PrivoLix_MELNOFEN_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // The summary includes TotalFee and BuyerCode, though the cancel message sends
            // neither.
            string str = "收款台[" + request.Req_Work.PosId + "] 外部订单号[" + request.Req_Work.OutTradeNo + "] 退货金额[" + request.Req_Work.TotalFee + "] ShopId[" + request.Req_Work.ShopId + "] 操作人[" + request.Req_Work.PersonId + "] 付款码[" + request.Req_Work.BuyerCode + "] 支付渠道类型[" + request.Req_Work.Channel + "] 收单机构编码[" + request.Req_Work.Terminal_Params + "]";
            request.Req_Base.LogPath = ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, "PrivoLix_MELNOFEN Cancel", "PrivoLix_MELNOFEN Cancel", str);
            Stopwatch watch = new Stopwatch();
            watch.Start();
            int num = DoPosPay_o2o_PrivoLix_MELNOFEN_Cancel(request, out response);
            watch.Stop();
            string timeconsuming = watch.ElapsedMilliseconds.ToString() + "ms";
            string dataout = "";
            dataout = response.ReturnMsg;
            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, "PrivoLix_MELNOFEN Cancel", timeconsuming, num, dataout);
            return num;
        }

        /// <summary>
        /// Cancels an earlier sale identified by OutTradeNo_Old and OrderTime_Old. Checks run in
        /// the order Terminal_Params, Channel, ReceiptNo. The original order fields are unchecked,
        /// and a null one throws during padding, returning -1.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_MELNOFEN_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            string posId = request.Req_Work.PosId;
            string functionName = "[石基_PRIVOLIX_MELNOFEN]<撤销>";
            string logPath = request.Req_Base.LogPath;
            try
            {
                if (string.IsNullOrEmpty(request.Req_Work.Terminal_Params))
                {
                    response.ReturnMsg = "privolix银石云端支付<撤销>：请传入正确的收单机构编码";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.Channel))
                {
                    response.ReturnMsg = "privolix银石云端支付<撤销>：请传入正确的支付渠道类型";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                if (string.IsNullOrEmpty(request.Req_Work.ReceiptNo))
                {
                    response.ReturnMsg = "privolix银石云端支付：请传入正确的交易号[JLBH]";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.3.0> 错误:" + response.ReturnMsg);
                    return -1;
                }
                // 05 marks a cancel.
                request.Req_Work.AppType = "05";
                request.Req_Work.AppCode = "33";
                // This timestamp is never used or sent; the cancel message carries the
                // original payment time, not the current time.
                string now = DateTime.Now.ToString("yyyyMMddHHmmss");
                string sendLog = "000158 交易代码=" + request.Req_Work.AppType + " 支付类型=" + request.Req_Work.AppCode + "门店代码=" + request.Req_Work.ShopId + " 操作员" + request.Req_Work.PersonId + "pos编号=" + request.Req_Work.PosId + " 交易号=" + request.Req_Work.ReceiptNo 
                    + "原商户订单号=" + request.Req_Work.OutTradeNo_Old + "原支付时间=" + request.Req_Work.OrderTime_Old + " 支付渠道类型=" + request.Req_Work.Channel.ToString() + " 收单机构编码=" + request.Req_Work.Terminal_Params;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "发送报文: " + sendLog);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.5> 发送报文: [" + sendLog + " ]");
                request.Req_Work.ShopId = request.Req_Work.ShopId.Trim().PadRight(15, ' ');
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                posId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                request.Req_Work.OrderTime_Old = request.Req_Work.OrderTime_Old.PadRight(14, ' ');
                request.Req_Work.Channel = request.Req_Work.Channel.PadRight(8, ' ');
                request.Req_Work.Terminal_Params = request.Req_Work.Terminal_Params.PadRight(8, ' ');
                // 000158 is 64 columns for the codes and the four 15-column ids, plus the
                // 64-column original order number, 14-column original time, 8-column channel and
                // 8-column acquirer code.
                string dataIn = "000158" + request.Req_Work.AppType + request.Req_Work.AppCode + request.Req_Work.ShopId + request.Req_Work.PersonId + posId
                   + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo_Old + request.Req_Work.OrderTime_Old
                   + request.Req_Work.Channel + request.Req_Work.Terminal_Params;
                string replyData = "";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.6> 发送privolix报文: [" + dataIn + " ]");
                replyData = Core.submitToServer(request.ReqPrivolixBase,    dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + replyData);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, logPath, functionName + "<2.3.7> 接收privolix报文: [" + replyData + " ]");
                if (replyData == null || replyData.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return -1;
                }
                PosO2OResponsePrivoLix_Pay_Data new_Pay_Data = new PosO2OResponsePrivoLix_Pay_Data();
                int idx = 0;
                // 头部请求应答信息
                int iCh = 0;                             //汉字累计
                // Only the header is read from a cancel reply. No order, amount or card fields are
                // parsed, so the response carries just TradeState and ReturnMsg.
                new_Pay_Data.rspCode = SubComment(replyData, 6 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.status = SubComment(replyData, 22 - idx, 16, out iCh).Replace(" ", "");
                idx = idx + iCh;
                new_Pay_Data.rspMessage = SubComment(replyData, 38 - idx, 300, out iCh).Replace(" ", "");
                idx = idx + iCh;
                CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath, " [V1.0 时间:2019.03.08_01] 接收数据:Code:" + new_Pay_Data.rspCode + "status:" + new_Pay_Data.status + "msg:" + new_Pay_Data.rspMessage);
                if (!"SUCCESS".Equals(new_Pay_Data.rspCode))
                {
                    response.ReturnMsg = new_Pay_Data.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix失败的返回: " + new_Pay_Data.rspCode);
                    return -1;
                }
                string dataOut = "";
                dataOut = " 返回状态码=" + new_Pay_Data.rspCode + " 业务结果=" + new_Pay_Data.status + " 返回描述=" + new_Pay_Data.rspMessage;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + dataOut);
                response.TradeState = new_Pay_Data.status;
                response.ReturnMsg = new_Pay_Data.rspMessage;
                // SUCCESS gives 0; INPROCESS and every other status give -1.
                if (new_Pay_Data.status == "SUCCESS")
                {
                    return 0;
                }
                return -1;
            }
            catch (Exception exception)
            {
                // Any exception, including one from padding a null field or from the send, returns
                // -1 with its message.
                response.ReturnMsg = "异常:" + exception.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "撤销异常了： " + exception.Message);
                return -1;
            }
        }
        
        /// <summary>
        /// 获取子串，并确认汉字
        /// </summary>
        /// <param name="original">原始数据</param>
        /// <param name="start">开始位置</param>
        /// <param name="width">取出长度</param>
        /// <param name="iCh">取出长度内汉字个数</param>
        /// <returns></returns>
        private static string SubComment(string original, int start, int width, out int iCh)
        {
            // Walks from start counting display columns: a char above 128 takes two columns and
            // adds one to iCh, and any other char takes one. It stops once width columns are used
            // or the string ends, and returns the characters consumed. Example with width 4 on
            // "中文ab": the two wide chars use all four columns, giving "中文" and iCh 2, so the
            // caller's next column offset minus 2 lands on 'a'.
            iCh = 0;
            int length = original.Length;               //原始长度
            char[] chArrOriginal = original.ToCharArray();
            int end;
            int i = start;
            //针对范围内汉字统计
            for (int j = 0; (i < length) && (j < width); ++i, j++)
            {
                // The test is on the UTF-16 code unit, so only codes 129 and above count double;
                // 128 itself and all ASCII count once.
                if (chArrOriginal[i] > 128)
                {
                    j++;
                    iCh++;
                }
            }
            // end counts characters, not columns. When start equals the string length it is 0 and
            // an empty string comes back. A start past the end makes Substring throw
            // ArgumentOutOfRangeException, which the workers' catch blocks turn into -1.
            end = i - start;


            return original.Substring(start, end);
        }




        /// <summary>
        /// Looks up key in an ampersand-separated key=value string, splitting each pair at its
        /// first '=', so a value may itself contain '='. It returns the first match, or an empty
        /// string when no key matches; for example, key "b" in "a=1&amp;b=x=y" returns "x=y". A
        /// segment without '=', including an empty input, makes Substring receive -1 and throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetRespValue(string reqdata, string key)
        {
            string getResult = "";
            string[] strGetArray = reqdata.Split('&');
            Dictionary<string, object> dicGetData = new Dictionary<string, object>();
            for (int i = 0; i < strGetArray.Length; i++)
            {
                string strResult = strGetArray[i];
                int index = strResult.IndexOf('=');
                if (strResult.Substring(0, index) == key)
                {
                    getResult = strResult.Substring(index + 1);
                    break;
                }
            }
            return getResult;
        }

    }
}
