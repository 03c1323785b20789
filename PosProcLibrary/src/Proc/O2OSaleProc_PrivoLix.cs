/*
 * Runs point-of-sale payment operations against a remote server that speaks a fixed-width text
 * protocol, and also starts a face-payment session through the Alipay open API SDK.
 * PosPay_o2o_PrivoLix prepares the request through the ProcPrivoLix and BasePrivoLix helpers, then
 * routes on AppType to one public wrapper per operation; the self-service and face-init wrappers
 * are called directly instead. Each wrapper times a private Do* method and logs the result code
 * and message. Each Do* method for the text protocol pads request fields to fixed widths behind a
 * six-digit length header and sends the string through Core.submitToServer. It then cuts the reply
 * apart at byte offsets with SubComment, keeping a running count of double-width characters so
 * that byte offsets map onto string indexes. Results are ENUM_PAY_METHOD_DETAIL values cast to
 * int, with the details copied into the response object.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Enums;
using PosProcLibrary.Proc.PRIVOLIX;
using PosProcLibrary.Utils;
using System;
using System.Diagnostics;
using System.Configuration;
using Aop.Api.Response;
using Aop.Api.Request;
using System.Collections.Generic;

namespace PosProcLibrary.Proc
{
    /// <summary>
    /// Every member is static, so the class keeps no per-call state apart from the shared BarCode
    /// field; callers pass everything in through the request objects and get results back through
    /// the out or ref response.
    /// </summary>
    public class O2OSaleProc_PrivoLix
    {
        const string THIRDPARTY = "PrivoLix";

        /// <summary>
        /// These labels name the operation in the WriteInputLog and WriteReturnInput entries. The
        /// sale-query, refund-query and both terminal-info wrappers all log their return entry
        /// under appQuery, while appGetTerminalInfo and appTerminalInfoQuery label only the inner
        /// request-building log lines.
        /// </summary>
        private const String appSale = "PrivoLix Sale";
        private const String appQuery = "PrivoLix Query";
        private const String appRefund = "PrivoLix Refund";
        private const String appCancel = "PrivoLix Cancel";
        private const String appInit = "PrivoLix Init";
        private const String appInitFace = "PrivoLix InitFace";
        private const String appGetTerminalInfo = "PrivoLix GetTerminalInfo";
        private const String appTerminalInfoQuery = "PrivoLix TerminalInfoQuery";

        /// <summary>
        /// The sale path's QR branch uses this field. Each call that reaches that branch stores a
        /// new instance here before rendering, so after a call the field holds the instance from
        /// the most recent rendering in the process.
        /// </summary>
        public static System.DotNetBarcode BarCode;

        #region PrivoLix O2O接口

        /// <summary>
        /// Entry point for the seven POS operations. It normalises PosId, lets the helpers enrich
        /// the request, then routes on AppType compared through ToUpper, so 'sale' and 'SALE' both
        /// reach the sale handler. There is no try here, so a null PosId or AppType throws to the
        /// caller rather than turning into DEFEAT.
        /// </summary>
        public static int PosPay_o2o_PrivoLix(PosO2ORequest request, out PosO2OResponse response)
        {
            int result = -1;

            // Trimming here means the later PadRight calls in the Do* methods pad from the bare
            // identifier, so the 15-character PosId field never carries the caller's leading or
            // trailing spaces ahead of the padding.
            request.Req_Work.PosId = request.Req_Work.PosId.Trim();
            // In test mode, a Param1 matching the marker below (compared after ToUpper) replaces
            // PosId with a fixed value before any helper or log sees it. Outside test mode Param1
            // is not looked at here.
            if (PrivoLixConfig.IsTestMode && !string.IsNullOrEmpty(request.Req_Work.Param1) && request.Req_Work.Param1.ToUpper().Equals("CKJHZF"))
            {
                request.Req_Work.PosId = "70015940";//测试使用固定的门店信息
            }

            // This level-3 entry logs the whole request as received, before the helpers fill
            // platform settings and before any Do* method overwrites AppType or pads the fields.
            CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, "开始处理:入参请求：" + PbUtil.Serialize(request));

            // These helpers take the request by ref and fill in platform settings, such as
            // ReqPrivolixBase, that every handler below reads. They must therefore run before
            // dispatch.
            ProcPrivoLix.InitPrivoLixReq(ref request);

            BasePrivoLix.ProcReqRecord(ref request);

            BasePrivoLix.GetPrivoLixBaseInfo(ref request);

            // Dispatch uses the caller's text. Each handler then overwrites Req_Work.AppType with
            // its two-digit wire code (01 sale, 02 query, 03 refund, 04 refund query, 05 cancel,
            // 22 and 23 terminal info), so after this point AppType no longer holds the text.
            switch (request.Req_Work.AppType.ToUpper())
            {
                case "SALE":
                    result = PosPay_o2o_PrivoLix_Sale(request, out response);
                    break;
                case "SALEQUERY":
                    result = PosPay_o2o_PrivoLix_saleQuery(request, out response);
                    break;
                case "REFUND":
                    result = PosPay_o2o_PrivoLix_Refund(request, out response);
                    break;
                case "REFUNDQUERY":
                    result = PosPay_o2o_PrivoLix_refundQuery(request, out response);
                    break;
                case "CANCEL":
                    result = PosPay_o2o_PrivoLix_Cancel(request, out response);
                    break;
                case "GETTERMINALINFO":
                    result = PosPay_o2o_PrivoLix_GetTerminalInfo(request, out response);
                    break;
                case "TERMINALINFOQUERY":
                    result = PosPay_o2o_PrivoLix_TerminalInfoQuery(request, out response);
                    break;
                // Any other text, an empty AppType included, lands here and returns -1 with a new
                // response that carries only the error message; no request is sent.
                default:
                    result = -1;
                    response = new PosO2OResponse();
                    response.ReturnMsg = "交易类型[AppType]错误";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Logs the main sale inputs, times DoPosPay_o2o_PrivoLix_Sale with a Stopwatch, and writes
        /// the elapsed milliseconds, the result code and response.ReturnMsg as the return entry.
        /// The other POS wrappers follow this same shape and differ only in the fields they log and
        /// the label they use.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "收款台[" + request.Req_Work.PosId + "]"
                + " 外部订单号[" + request.Req_Work.OutTradeNo + "]"
                + " 消费金额[" + request.Req_Work.TotalFee + "]"
                + " ShopId[" + request.Req_Work.ShopId + "]"
                + " 操作人[" + request.Req_Work.PersonId + "]"
                + " 付款码[" + request.Req_Work.BuyerCode + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, appSale, appSale, inputMsg);

            string functionName = "[石基_PRIVOLIX]<消费>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_Sale(request, out response);
            timerWatch.Stop();
            // The elapsed time covers only the Do* call, network round trip included. The inner
            // method logs the server time on its own, so the two figures differ by the building
            // and parsing work.
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appSale, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// 调用PrivoLix接口，进行消费请求操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_PrivoLix_Sale(PosO2ORequest request, out PosO2OResponse response)
        {
            // Builds the sale message, sends it once, and parses the reply into the response.
            // Request fields are padded in place, so after this call Req_Work holds the padded
            // wire values rather than the caller's originals. The reply header is checked first;
            // only a successful, finished payment goes on to the payment, discount and voucher
            // blocks.
            response = new PosO2OResponse();
            string logPath = request.Req_Base.LogPath;

            // These trimmed copies only build the shopId_posId log key; the wire uses the request
            // fields, which are padded further down.
            string pShopId = request.Req_Work.ShopId.Trim();
            string pVellavanNo = request.Req_Work.PosId.Trim();

            string functionName = "[石基_PRIVOLIX]<消费>";

            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + " 传入 [ " + PbUtil.Serialize(request) + " ]");

            try
            {
                string datalen = "";
                string appTypeValue = "";
                string appTypeLenName = "";
                string appTypeLenValue = "";

                // attach holds the goods-detail text. GoodsTransformProc may rewrite it by ref
                // according to the device type, and that must happen before ComputeReqLength
                // measures it, or the declared length would describe the untransformed text.
                string attach = request.Req_Work.Attach;
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "<2.3.1> 【传入商品明细】 [ " + attach + " ]");
                #region 根据不同的设备类型，调用不同的方法来转换商品明细信息
                /*交易设备类型： 0:商米、1:斑马、2:淘鲜达、3:售货机、4:机票
                 * 斑马 订单超市码拆分、淘鲜达 整单拆分、商米 无需处理
                */
                ProcPrivoLix.GoodsTransformProc(ref request, ref attach);
                #endregion
                // terminalParamsLength is taken before any field is padded. It is used twice: in
                // the log line, and as the six-digit value that replaces appTypeLenValue just
                // before the message is assembled.
                int terminalParamsLength = 0;
                ProcPrivoLix.ComputeTerminalParamsLength(ref request, out terminalParamsLength);

                // ComputeReqLength returns the total data length, plus the goods-detail length
                // name and value. appTypeValue joins the last two, and the log below shows
                // appTypeLenName as the goods-detail length and appTypeValue as the goods detail.
                ProcPrivoLix.ComputeReqLength(ref request, attach, terminalParamsLength, out datalen, out appTypeLenName, out appTypeLenValue);
                appTypeValue = appTypeLenName + appTypeLenValue;
                // datalen becomes the six-digit header, zero-filled on the left: a length of 512
                // becomes '000512'. A value already longer than six digits is left as it is, since
                // PadLeft never truncates.
                datalen = datalen.ToString().PadLeft(6, '0');

                //交易代码
                request.Req_Work.AppType = "01";

                //收款方式 2位
                ProcPrivoLix.GetPrivoLixAppCode(ref request);

                //备注
                ProcPrivoLix.GetPrivoLixDesc(ref request);

                // 组织订单时间
                ProcPrivoLix.GetPrivoLixOldTime(ref request);

                //转换金额
                if (request.ReqPrivolixBase.IsNeedTransformation == 0)
                {
                    // With IsNeedTransformation 0, the amount arrives as decimal text and is
                    // scaled by 100 to a whole number: '12.5' parses to 12.5 and is sent as
                    // '1250'. Text that does not parse is sent as '0' and does not fail the sale.
                    // The trade code has already been set to 01 at this point, and the app-code,
                    // description and old-time helpers have already run on the request.
                    double totalFee_Trans;
                    if (!double.TryParse(request.Req_Work.TotalFee, out totalFee_Trans))
                    {
                        totalFee_Trans = 0;
                    }
                    request.Req_Work.TotalFee = (totalFee_Trans * 100).ToString();
                }

                //T01消费处理
                int TotalFee = 0;
                // TotalFee keeps the request amount as an integer for the balance check at the
                // end. int.TryParse leaves it at 0 when the text is not a whole number, and then
                // the difference TotalFee minus the paid and discount amounts is never positive
                // once ActTotalFee is positive, so no remainder moves into CouponFee.
                int.TryParse(request.Req_Work.TotalFee, out TotalFee);

                // outString only goes to the log. The bytes actually sent are built by
                // GetPrivoLixSendData after the padding below, so the logged text shows unpadded
                // values with labels between them.
                string outString = datalen
                    + " 交易代码=" + request.Req_Work.AppType
                    + " 支付类型=" + request.Req_Work.AppCode
                    + " 门店编号=" + request.Req_Work.ShopId
                    + " 操作员号=" + request.Req_Work.PersonId
                    + " pos编号=" + request.Req_Work.PosId
                    + " 交易号=" + request.Req_Work.ReceiptNo
                    + " 商户订单号=" + request.Req_Work.OutTradeNo
                    + " 付款码=" + request.Req_Work.BuyerCode
                    + " 支付金额=" + request.Req_Work.TotalFee
                    + " 支付时间=" + request.Req_Work.OrderTime_Old
                    + " 预留=" + request.Req_Work.Desc
                    + " 商品明细长度= " + appTypeLenName
                    + " 商品明细= " + appTypeValue
                    + " 机器管控参数/京东订单信息长度=" + terminalParamsLength.ToString()
                    + " 机器管控参数/京东订单信息=" + request.Req_Work.Terminal_Params
                    + " 平台商户号= " + request.ReqPrivolixBase.MchId;

                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "<2.3.5> 发送报文: [" + outString + " ]");

                // From here each field is padded to its fixed wire width. PadRight never
                // truncates, so a value longer than its width pushes every later field out of
                // place. The layout therefore depends on PersonId, PosId and ReceiptNo staying
                // within 15 characters.
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                // SelfposType above 1 selects the wider layout: OutTradeNo takes 94 characters and
                // BuyerCode 62, and Desc keeps its current length. Types 0 and 1 use 64, 30 and 66
                // instead.
                if (request.ReqPrivolixBase.SelfposType > 1)
                {
                    request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(94, ' ');//自助收银端生产的商户订单号包含平台id
                    // For SelfposType 4 with Param1 set, the buyer field is BuyerCode padded to
                    // 50, then three spaces, then Param1 padded to 9. That is 50 + 3 + 9 = 62, the
                    // same width as the plain branch below, so the fields after it stay in place.
                    if (request.ReqPrivolixBase.SelfposType == 4 && !string.IsNullOrEmpty(request.Req_Work.Param1))
                    {
                        //联迪设备，在二维码后面加上支付服务的商户号，标识出交易走的是银联商务还是通联
                        request.Req_Work.BuyerCode = request.Req_Work.BuyerCode.PadRight(50, ' ') + "   " + request.Req_Work.Param1.PadRight(9, ' ');
                    }
                    else
                    {
                        request.Req_Work.BuyerCode = request.Req_Work.BuyerCode.PadRight(62, ' ');
                    }
                }
                else
                {
                    request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');//BIZ长度只有64位
                    request.Req_Work.BuyerCode = request.Req_Work.BuyerCode.PadRight(30, ' ');
                    request.Req_Work.Desc = request.Req_Work.Desc.PadRight(66, ' ');
                }

                // The amount is left-aligned in a 12-character field, so '1250' goes out as '1250'
                // followed by eight spaces.
                request.Req_Work.TotalFee = request.Req_Work.TotalFee.PadRight(12, ' ');

                //商品明细长度
                appTypeLenValue = terminalParamsLength.ToString().PadLeft(6, '0');

                string dataIn = "";
                // appTypeLenValue now carries the six-digit terminal-parameter length in place of
                // the goods-detail length it held from ComputeReqLength, while appTypeValue still
                // holds the goods block joined earlier. GetPrivoLixSendData receives both together
                // with the padded request.
                ProcPrivoLix.GetPrivoLixSendData(ref request, datalen, appTypeValue, appTypeLenValue, out dataIn);

                string DataIn = dataIn;
                CommonUtils.WriteVELLAVANLog(3, pShopId + "_" + pVellavanNo, logPath, functionName + "<2.3.6> 发送privolix报文: [" + DataIn + " ]");

                //接送数据
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + DataIn);
                string dataOut = "";

                Stopwatch timerWatch = new Stopwatch();
                timerWatch.Start();
                // The call blocks for the whole round trip with the platform settings held in
                // ReqPrivolixBase. The Stopwatch around it isolates server time, which is logged
                // as sRunTime next to the raw reply.
                dataOut = Core.submitToServer(request.ReqPrivolixBase, DataIn, request.Req_Base.LogPath, true);
                timerWatch.Stop();
                long addtime = timerWatch.ElapsedMilliseconds;
                string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " 得到返回需要的时间： " + sRunTime + ",DataOut: " + dataOut);

                CommonUtils.WriteVELLAVANLog(3, pShopId + "_" + pVellavanNo, logPath, functionName + "<2.3.7> 接收privolix报文: [" + dataOut + " ]");

                //处理返回数据
                if (dataOut == null || dataOut.Equals(""))
                {
                    // An empty or null reply ends the sale as DEFEAT before any parsing.
                    // OutTradeNo echoes the request value, which by now carries its padding
                    // spaces.
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.OutTradeNo = request.Req_Work.OutTradeNo;
                    response.TradeState = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                // Every offset below is a byte position in the reply, where a character above code
                // 128 occupies two bytes. offset_tol counts how many such characters have been
                // passed, and subtracting it turns a byte position into a string index. Each read
                // must add its own offset to offset_tol before the next field is read.
                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // The first six characters are the reply's declared data length. They are digits,
                // so their double-width count is not added. int.Parse throws on a non-numeric
                // header, and the catch below turns that into DEFEAT. returnlen later decides
                // whether the optional blocks past byte 710 are read.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                // The header layout is shared by every reply in this class: rspCode at byte 6 (16
                // wide), status at 22 (16) and rspMessage at 38 (300), so business fields start at
                // 338. Each field has every space removed, including spaces inside the message
                // text.
                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;
                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;

                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "<2.3.8> 接收privolix报文: [接收数据:Code:"
                    + privolixreturn.rspCode + ",status:" + privolixreturn.status + ",msg:" + privolixreturn.rspMessage);

                // An rspCode other than SUCCESS means the request itself failed. TradeState and
                // ReturnMsg take the server's status and message, and none of the payment fields
                // are read.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix接口返回失败:返回状态码为： 
                {
                    response.TradeState = privolixreturn.status;
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回失败: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                // INPROCESS with a successful rspCode is reported as USER_PAYING before the
                // payment fields are read, so in this case the response holds no order number,
                // amount or merchant data.
                if ("INPROCESS".Equals(privolixreturn.status))//INPROCESS状态，需要等待用户输入支付密码
                {
                    response.TradeState = privolixreturn.status;
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回等待支付密码: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }
                // Sale business fields: orderTime at 338 (14), orderId at 352 (64) and tradeNo at
                // 416 (64). Three 12-wide amounts follow at 480, 492 and 504, then merchantName at
                // 516 (32) and merchantId at 548 (40), ending at byte 588.
                privolixreturn.orderTime = SubComment(dataOut, 338 - offset_tol, 14, out offset).Replace(" ", "");//支付时间
                offset_tol += offset;
                privolixreturn.orderId = SubComment(dataOut, 352 - offset_tol, 64, out offset).Replace(" ", "");//商户订单号
                offset_tol += offset;
                privolixreturn.tradeNo = SubComment(dataOut, 416 - offset_tol, 64, out offset).Replace(" ", "");//第三方支付订单号
                offset_tol += offset;
                // Amounts are parsed with int.TryParse, so a blank or non-numeric amount field
                // becomes 0 and does not fail the sale.
                int.TryParse(SubComment(dataOut, 480 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.payAmount);//平台返回的实际扣款金额
                offset_tol += offset;
                int.TryParse(SubComment(dataOut, 492 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.preferentialAmount);//支付宝/微信/京东支付宝商户/京东支付宝平台总优惠金额
                offset_tol += offset;
                int.TryParse(SubComment(dataOut, 504 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.preferentialAmount_QT);//其它优惠金额/京东微信部分优惠金额
                offset_tol += offset;
                privolixreturn.merchantName = SubComment(dataOut, 516 - offset_tol, 32, out offset).Replace(" ", "");
                offset_tol += offset;
                privolixreturn.merchantId = SubComment(dataOut, 548 - offset_tol, 40, out offset).Replace(" ", "");
                // For AppCode 04, 06 or 08, the 64 bytes at 588 hold a QR string. For any other
                // code they hold payType (24) and accountNo (40). Both variants end at byte 652,
                // so every later offset is the same either way.
                if (request.Req_Work.AppCode.Equals("04")
                    || request.Req_Work.AppCode.Equals("06")
                    || request.Req_Work.AppCode.Equals("08"))
                {
                    privolixreturn.qrString = SubComment(dataOut, 588 - offset_tol, 64, out offset).Replace(" ", "");
                    offset_tol += offset;
                    privolixreturn.payType = "";
                }
                else
                {
                    privolixreturn.payType = SubComment(dataOut, 588 - offset_tol, 24, out offset).Replace(" ", "");//具体支付渠道
                    offset_tol += offset;
                    privolixreturn.accountNo = SubComment(dataOut, 612 - offset_tol, 40, out offset).Replace(" ", "");//买家支付宝/微信账户，刷ETCT交易流水号
                    offset_tol += offset;
                    #region 根据要求进行转换支付方式
                    // payType is rewritten from a bare code to a code-plus-label form when the
                    // TLZF flag is on in config or Param1 asks for it. Because || short-circuits,
                    // Param1 is read only when the config flag is off. A null Param1 then throws,
                    // and the catch ends the sale as DEFEAT.
                    if (PrivoLixConfig.IsPayChannel_TLZF || request.Req_Work.Param1.Equals("TLZF"))
                    {
                        if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("07"))
                        {
                            privolixreturn.payType = "07支付宝";
                        }
                        else if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("06"))
                        {
                            privolixreturn.payType = "06微信";
                        }
                    }
                    // The YSPOSZF rule maps text labels onto the same '07…' and '06…' forms. The
                    // voucher-contribution test and the reset of actTotalFee further down compare
                    // against those exact strings, so they see one spelling whichever rule
                    // produced it.
                    if (PrivoLixConfig.IsPayChannel_YSPOSZF || request.Req_Work.Param1.Equals("YSPOSZF"))
                    {
                        if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("支付宝钱包"))
                        {
                            privolixreturn.payType = "07支付宝";
                        }
                        else if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("微信钱包"))
                        {
                            privolixreturn.payType = "06微信";
                        }
                    }
                    #endregion
                }
                // payListCount stays 0 unless the declared length exceeds 710 and the header at
                // 716 yields a number.
                int payListCount = 0;
                int count_tol = 0;
                #region 支付明细
                // The payment-detail header is six characters at byte 716, and only its last three
                // are the count: '000002' gives '002', so 2. A header shorter than six characters
                // makes Substring throw, which the inner catch treats as a count of 0.
                if (returnlen > 710)
                {
                    string countvoucherCount = string.Empty;
                    countvoucherCount = SubComment(dataOut, 716 - offset_tol, 6, out offset).Replace(" ", "");//支付方式明细
                    offset_tol += offset;
                    if (string.IsNullOrEmpty(countvoucherCount))
                    {
                        payListCount = 0;
                    }
                    else
                    {
                        try
                        {
                            int.TryParse(countvoucherCount.Substring(3, 3), out payListCount);
                        }
                        catch (System.Exception)
                        {
                            payListCount = 0;
                        }
                    }
                }
                // Each payment-detail entry is 70 bytes: PayListData_code 16, PayListData_name 30,
                // PayListData_je 12 and PayListData_bz 12, starting at byte 722. Entry i starts at
                // 722 + 70·i, so the second entry's code is at 792 and its PayListData_je at 838.
                List<payList> payLists = new List<payList>();
                int int_payList = 70;
                for (int i = 0; i < payListCount; i++)
                {
                    payList pay = new payList();
                    payLists.Add(pay);
                    pay.PayListData_code = SubComment(dataOut, 722 + int_payList * i - offset_tol, 16, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_name = SubComment(dataOut, 738 + int_payList * i - offset_tol, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_je = SubComment(dataOut, 768 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_bz = SubComment(dataOut, 780 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                }
                #endregion
                #region 处理优惠总和
                // Discount totals come from the payment details, with each PayListData_je parsed
                // as an integer (0 if not numeric). Codes 102 and 104 add to CouponFee_Shop. Any
                // code outside 10, 90, 102, 104, 30 and 00 adds to CouponFee. On channel 0701,
                // codes 10 and 90 add to couponFee. Example: entries 10:800, 102:100 and 55:100 on
                // 0701 give CouponFee_Shop 100, CouponFee 100 and couponFee 800.
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                int PayListData_je = 0;
                int couponFee = 0;
                for (int i = 0; i < payLists.Count; i++)
                {
                    PayListData_je = 0;
                    int.TryParse(payLists[i].PayListData_je, out PayListData_je);
                    if (payLists[i].PayListData_code == "102" || payLists[i].PayListData_code == "104")
                    {
                        response.CouponFee_Shop += PayListData_je;
                    }
                    if (payLists[i].PayListData_code != "10"
                        && payLists[i].PayListData_code != "90"
                        && payLists[i].PayListData_code != "102"
                        && payLists[i].PayListData_code != "104"
                        && payLists[i].PayListData_code != "30"
                        && payLists[i].PayListData_code != "00")
                    {
                        response.CouponFee += PayListData_je;
                    }
                    // Channel is read once per entry, so a null Channel ends the sale in the catch
                    // as soon as one payment detail exists.
                    if (request.Req_Work.Channel.Equals("0701"))
                    {
                        if (payLists[i].PayListData_code == "10"
                            || payLists[i].PayListData_code == "90")
                        {
                            couponFee += PayListData_je;
                        }
                    }
                }
                #endregion
                // count_tol here marks, in bytes, the end of the payment-detail block. Before it
                // is used again it is recomputed from the full layout.
                count_tol = 722 + payListCount * 70;//是否有优惠明细

                int actTotalFee = 0;
                string voucherDetails = string.Empty;
                int int_voucher = 0;
                #region 返券明细
                // The voucher block follows the payment details. It has a six-character header at
                // 722 + 70·payListCount, read only when the declared length reaches past that
                // point, and the voucher count again sits in its last three characters.
                if (returnlen > 722 + payListCount * 70)
                {
                    voucherDetails = SubComment(dataOut, 722 + payListCount * 70 - offset_tol, 6, out offset).Replace(" ", "");//优惠明细
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【优惠明细Details】");
                    if (string.IsNullOrEmpty(voucherDetails))
                    {
                        int_voucher = 0;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.2> 优惠明细Details=0");
                    }
                    else
                    {
                        try
                        {
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.1> 准备转化voucherDetails为Int=" + voucherDetails);
                            int.TryParse(voucherDetails.Substring(3, 3), out int_voucher);
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.2> 转后:voucherCount=" + int_voucher);
                        }
                        catch (System.Exception ex)
                        {
                            int_voucher = 0;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.5>  设置voucherCount=0 转时异常:" + ex.Message);
                        }
                    }
                }
                // Each voucher entry is 230 bytes: voucherType 30, voucherName 20, goodsId 20,
                // goodsName 40, goodsCount 10, promotionId 32, amount 12, contributionType 12,
                // contributionName 12, coutributionAmount 12 and addition 30. With one payment
                // detail, voucher i starts at 728 + 70 + 230·i, so the first starts at 798 and the
                // second at 1028.
                List<VoucherItem> voucherItems = new List<VoucherItem>();
                int int_voucherItems = 230;
                // When vouchers exist, actTotalFee starts from payAmount and grows by each voucher
                // whose contributionType is other or wxpay. A voucher of any other type adds to
                // CouponFee instead, but only when payType is '06微信'. Example: payAmount 900 with
                // one 'other' voucher of 100 gives actTotalFee 1000.
                if (int_voucher > 0)//资源优惠
                {
                    actTotalFee = privolixreturn.payAmount;
                }
                for (int i = 0; i < int_voucher; i++)
                {
                    VoucherItem voucher = new VoucherItem();
                    voucherItems.Add(voucher);
                    voucher.voucherType = SubComment(dataOut, 728 + payListCount * 70 - offset_tol + i * int_voucherItems, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【voucherType】=" + voucher.voucherType);
                    voucher.voucherName = SubComment(dataOut, 728 + payListCount * 70 + 30 - offset_tol + i * int_voucherItems, 20, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【voucherName】=" + voucher.voucherName);
                    voucher.goodsId = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 - offset_tol + i * int_voucherItems, 20, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsId】=" + voucher.goodsId);
                    voucher.goodsName = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 - offset_tol + i * int_voucherItems, 40, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsName】=" + voucher.goodsName);
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 - offset_tol + i * int_voucherItems, 10, out offset).Replace(" ", ""), out voucher.goodsCount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsCount】=" + voucher.goodsCount);
                    voucher.promotionId = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 - offset_tol + i * int_voucherItems, 32, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【promotionId】=" + voucher.promotionId);
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", ""), out voucher.amount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【amount】=" + voucher.amount);
                    voucher.contributionType = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionType】=" + voucher.contributionType);
                    voucher.contributionName = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionName】=" + voucher.contributionName);
                    if (voucher.contributionType.Equals("other") || voucher.contributionType.Equals("wxpay"))//商家资助
                    {
                        actTotalFee += voucher.amount;
                    }
                    else if (privolixreturn.payType.Equals("06微信"))
                    {
                        response.CouponFee += voucher.amount;//微信支付宝平台优惠
                    }
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", ""), out voucher.coutributionAmount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【coutributionAmount】=" + voucher.coutributionAmount);
                    voucher.addition = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 + 12 - offset_tol + i * int_voucherItems, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.6> 取数据【addition】=" + voucher.addition);
                }
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.7> 返回的券信息:" + PbUtil.Serialize(voucherItems));
                #endregion
                // A payType of '07支付宝' clears actTotalFee after the voucher loop, so for that type
                // ActTotalFee falls back to couponFee or payAmount.
                if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("07支付宝"))
                {
                    actTotalFee = 0;//支付宝没有资助一说
                }
                // count_tol is rebuilt from the byte layout alone (728 + 70·payListCount +
                // 230·vouchers), and then 36 + 6 is added. offset_tol is still subtracted
                // separately at each read. With one payment detail and no vouchers this gives 798,
                // then 840.
                count_tol = 728 + payListCount * 70 + int_voucher * 230; //业务要求，转完中文后必须计算真正的偏移值
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完优惠明细列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);
                count_tol = count_tol + 36 + 6;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完优惠明细列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);

                string TXDVOUCHER = "";
                voucherDetails = string.Empty;
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16> 取数据【淘鲜达营销返券列表】，count_tol=" + offset_tol);
                int txdCount = 0;
                #region  取淘鲜达返券
                // The post-sale coupon block is read only when the declared length goes past
                // count_tol and either the device type is 2 or IsHDYGCS is on. The last three
                // characters of its six-character header give a byte length, not an item count:
                // '000045' means the next 45 bytes are read as one string.
                if (returnlen - count_tol > 0)
                {
                    if (request.ReqPrivolixBase.SelfposType == 2 || PrivoLixConfig.IsHDYGCS)
                    {
                        voucherDetails = SubComment(dataOut, count_tol - offset_tol, 6, out offset).Replace(" ", "");//优惠明细
                        offset_tol += offset;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【淘鲜达营销返券列表】");
                        if (string.IsNullOrEmpty(voucherDetails))
                        {
                            txdCount = 0;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.2> 优惠明细Details=0");
                        }
                        else
                        {
                            try
                            {
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.1> 准备转化txdDetails为Int=" + voucherDetails);
                                int.TryParse(voucherDetails.Substring(3, 3), out txdCount);
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.2> 转后:txdCount=" + txdCount);
                            }
                            catch (System.Exception ex)
                            {
                                txdCount = 0;
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.5>  设置txdCount=0 转时异常:" + ex.Message);
                            }
                        }
                        if (txdCount > 0)
                        {
                            // The coupon text is read as a single field of txdCount bytes, with
                            // all spaces removed, and is kept as it is for Memo and RefundId.
                            TXDVOUCHER = SubComment(dataOut, count_tol + 6 - offset_tol, txdCount, out offset).Replace(" ", "");//优惠明细
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【txdVoucher】=" + TXDVOUCHER);
                        }
                        count_tol = count_tol + 6 + txdCount;
                        CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完购后返券列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);
                    }
                }
                #endregion
                // sRetValue only goes to the log; the response is filled field by field below.
                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage
                    + " 支付时间=" + privolixreturn.orderTime
                    + " 商户订单号=" + privolixreturn.orderId
                    + " 第三方支付订单号=" + privolixreturn.tradeNo
                    + " 平台返回的实际扣款金额=" + privolixreturn.payAmount
                    + " 支付宝/微信总优惠金额/京东支付的商户优惠金额=" + privolixreturn.preferentialAmount
                    + " 其它优惠金额/京东支付的平台优惠金额=" + privolixreturn.preferentialAmount_QT
                    + " 商户名称=" + privolixreturn.merchantName
                    + " 商户编号=" + privolixreturn.merchantId
                    + " 支付类型=" + privolixreturn.payType
                    + " 支付宝账户=" + privolixreturn.accountNo
                    + " CouponFee=" + response.CouponFee
                    + " CouponFee_Shop=" + response.CouponFee_Shop
                    + " 微信单品券分摊信息=" + PbUtil.Serialize(voucherItems)
                    + " 二维码链接或者支付渠道明细=" + privolixreturn.qrString
                    + "淘鲜达返回：" + TXDVOUCHER;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);

                // TransactionId takes the third-party trade number, and OutTradeNo takes the
                // server's order id in place of the padded request value.
                response.TransactionId = privolixreturn.tradeNo;
                response.OutTradeNo = privolixreturn.orderId;
                response.MerchantId = privolixreturn.merchantId;
                response.MerchantName = privolixreturn.merchantName;
                response.TradeState = privolixreturn.status;
                response.ReturnMsg = privolixreturn.rspMessage;
                response.OrderTime = privolixreturn.orderTime;
                // ActTotalFee takes the first positive value of couponFee (channel 0701 codes 10
                // and 90), actTotalFee (from vouchers) and payAmount. Example: channel 0701 with a
                // code-10 entry of 800 gives 800 even when payAmount is 900.
                if (couponFee > 0)
                {
                    response.ActTotalFee = couponFee;
                }
                else if (actTotalFee > 0)
                {
                    response.ActTotalFee = actTotalFee;
                }
                else
                {
                    response.ActTotalFee = privolixreturn.payAmount;
                }
                // For device type 3, the two discount totals are replaced outright by the reply's
                // preferentialAmount and preferentialAmount_QT, and the sums built from the detail
                // lists are discarded.
                if (request.ReqPrivolixBase.SelfposType == 3)//需要OTA传回的优惠金额，及其他优惠，来计算一笔实收金额
                {
                    response.CouponFee = privolixreturn.preferentialAmount;
                    response.CouponFee_Shop = privolixreturn.preferentialAmount_QT;
                }
                // Any part of the request amount not covered by ActTotalFee, CouponFee and
                // CouponFee_Shop replaces CouponFee. Example: TotalFee 1000, ActTotalFee 900,
                // CouponFee 30 and CouponFee_Shop 20 leave 50, so CouponFee becomes 50. A zero or
                // negative difference leaves all three unchanged.
                if ((TotalFee - response.ActTotalFee - response.CouponFee - response.CouponFee_Shop) > 0)
                {
                    response.CouponFee = TotalFee - response.ActTotalFee - response.CouponFee - response.CouponFee_Shop;
                }

                response.TradeState = privolixreturn.status;
                response.UserId = privolixreturn.accountNo;
                // Memo takes the coupon text when there is one and payType otherwise. With
                // IsHDYGCS on, RefundId repeats that coupon text; otherwise RefundId is empty.
                response.Memo = TXDVOUCHER;

                response.RefundId = "";
                if (PrivoLixConfig.IsHDYGCS && !string.IsNullOrEmpty(TXDVOUCHER))
                {
                    response.RefundId = TXDVOUCHER;
                }
                if (string.IsNullOrEmpty(response.Memo))
                {
                    response.Memo = privolixreturn.payType;
                }
                // Without a QR string, QrString takes the serialized payment details if there are
                // any, else the serialized vouchers, else an empty string. With a QR string, the
                // text is kept and also rendered to image bytes in RBytes at the PicWidthHeight
                // size from config.
                if (string.IsNullOrEmpty(privolixreturn.qrString))
                {
                    if (payLists.Count > 0)
                        response.QrString = PbUtil.Serialize(payLists);
                    else if (voucherItems.Count > 0)
                    {
                        response.QrString = PbUtil.Serialize(voucherItems);
                    }
                    else
                    {
                        response.QrString = "";
                    }
                }
                else
                {
                    response.QrString = privolixreturn.qrString;
                    // A new barcode object set to the QR type goes into the static BarCode and is
                    // handed to the renderer.
                    BarCode = new System.DotNetBarcode();
                    BarCode.Type = System.DotNetBarcode.Types.QRCode;
                    byte[] resultImageBytes = Core.makeTwoDimentionCode(response.QrString, PrivoLixConfig.PicWidthHeight, BarCode);
                    response.RBytes = resultImageBytes;
                }

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix QrString: " + response.QrString);

                // Only status SUCCESS returns SUCCESS here. With IsHDYGCS on, the server's message
                // is replaced by a fixed success text, and any other status returns DEFEAT.
                if (privolixreturn.status == "SUCCESS")
                {
                    #region 超市需求
                    if (PrivoLixConfig.IsHDYGCS)
                    {
                        response.ReturnMsg = "交易成功";
                    }
                    #endregion
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
                else if (privolixreturn.status == "INPROCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }
                else
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building, sending or parsing ends here. Examples are a
                // non-numeric length header, a field read starting past the end of the reply, or a
                // null Param1 or Channel. ReturnMsg gets the exception message, and the method
                // falls through to DEFEAT.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.18_10] 异常:" + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }

        /// <summary>
        /// This is the sale-query wrapper, logged under appQuery. Its input log labels Attach as
        /// the order time and shows both the current and the original order numbers.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_saleQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "posId=" + request.Req_Work.PosId
                + " out_trade_no = " + request.Req_Work.OutTradeNo
                + " OutTradeNo_Old=" + request.Req_Work.OutTradeNo_Old
                + " shopid= " + request.Req_Work.ShopId
                + " ordertime= " + request.Req_Work.Attach
                + " TransactionId= " + request.Req_Work.TransactionId;

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inputMsg);

            string functionName = "[石基_PRIVOLIX]<查询>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_saleQuery(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Queries the state of an earlier sale by its original order number and order time. The
        /// reply header decides the result code first. An accepted reply is then parsed with the
        /// same payment, discount and voucher layout as a sale reply, which fills the amounts, the
        /// refund channel and the details. The IS_XJYH and IS_QUERY settings change the order-time
        /// formatting, the refund channel and the early exits.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_saleQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();
            try
            {
                string pErpCode = request.ReqPrivolixBase.ErpCode;
                string pVellavanNo = request.Req_Work.PosId.Trim();
                string pShopId = request.Req_Work.ShopId.Trim();

                string logPath = request.Req_Base.LogPath;
                string functionName = "[石基_PRIVOLIX]<查询>";
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + " 传入 [ " + PbUtil.Serialize(request) + " ]");

                //是不是银联新接口
                bool IS_XJYH = false;
                try
                {
                    // A missing IS_XJYH key makes AppSettings return null, so Equals throws. The
                    // catch turns that into false, so only an explicit 'Y' turns the flag on.
                    IS_XJYH = ConfigurationManager.AppSettings["IS_XJYH"].Equals("Y");
                }
                catch (System.Exception)
                {
                    IS_XJYH = false;
                }
                //是不是需要判断状态 Y是需要, N是不需要
                bool IS_QUERY = false;
                try
                {
                    // IS_QUERY gets the same null-to-false handling. When it is on, INPROCESS
                    // returns USER_PAYING and three closed-state messages return 0 before the
                    // payment fields are read.
                    IS_QUERY = ConfigurationManager.AppSettings["IS_QUERY"].Equals("Y");
                }
                catch (System.Exception)
                {
                    IS_QUERY = false;
                }

                //支付方式
                request.Req_Work.AppType = "02";
                // These helpers run before OrderTime_Old and OutTradeNo_Old are padded and sent
                // below, so any value they set on the request reaches the wire.
                ProcPrivoLix.GetPrivoLixAppCode(ref request);
                ProcPrivoLix.GetPrivoLixOldTime(ref request);
                ProcPrivoLix.GetPrivoLixOutTradeNoOld(ref request);

                string inputMsg = "000142"
                                  + " 交易代码=" + request.Req_Work.AppType
                                  + " 支付类型=" + request.Req_Work.AppCode
                                  + " 门店代码=" + pErpCode
                                  + " 操作员=" + request.Req_Work.PersonId
                                  + " pos编号=" + request.Req_Work.PosId
                                  + " 交易号=" + request.Req_Work.ReceiptNo
                                  + " 原商户订单号=" + request.Req_Work.OutTradeNo_Old
                                  + " 原第三方单号=" + request.Req_Work.TransactionId_Old
                                  + " 原支付时间=" + request.Req_Work.OrderTime_Old;

                CommonUtils.WriteInputLog(request.Req_Base.LogPath, appQuery, appQuery, inputMsg);

                string erpCode = "";
                // With IsCloud 0, the 15-character store field is the last 8 characters of MchId
                // followed by ErpCode: a MchId ending in 12345678 with ErpCode 001 gives
                // '12345678001' plus four spaces. A MchId shorter than 8 makes Substring throw,
                // and the query ends as DEFEAT.
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }
                // Query widths are three 15-character identifiers, OutTradeNo_Old at 64 and
                // OrderTime_Old at 14. From here on OutTradeNo_Old is never empty, because it
                // holds at least its padding.
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                request.Req_Work.OrderTime_Old = request.Req_Work.OrderTime_Old.PadRight(14, ' ');

                // The header 000142 is the sum of the padded widths: 2 + 2 + 15 + 15 + 15 + 15 +
                // 64 + 14 = 142, assuming AppCode is two characters and no value is longer than
                // its width. If any width changes, this header has to change with it.
                string dataIn = "000142"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + request.Req_Work.ReceiptNo
                                + request.Req_Work.OutTradeNo_Old
                                + request.Req_Work.OrderTime_Old;

                //接送数据
                string dataOut = "";
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 交易查询发送:" + dataIn);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + dataIn);
                // A null or empty reply returns DEFEAT with a fixed message, and nothing is
                // parsed.
                dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + dataOut);

                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // Header parsing matches the sale reply. A non-numeric length throws into the
                // catch, and that DEFEAT carries the exception text.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;

                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;

                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:返回状态码:" + privolixreturn.rspCode + ",业务结果:" + privolixreturn.status + ",返回描述:" + privolixreturn.rspMessage);

                // A FAIL status is checked before rspCode and stores the message in TradeState.
                // With Param1 JLZF, the query is then sent once more in a different layout that
                // carries TransactionId_Old, and the second reply replaces the first for every
                // later step.
                if (privolixreturn.status.Equals("FAIL"))
                {
                    response.TradeState = privolixreturn.rspMessage; //查询失败也返回一个状态

                    #region 支付列表只有00微信
                    if (!string.IsNullOrEmpty(request.Req_Work.Param1) && request.Req_Work.Param1.Equals("JLZF"))
                    {
                        string outTradeNo = string.Empty;
                        // OutTradeNo_Old was padded to 64 above, so it is never empty here and
                        // padding it again changes nothing. In effect, TransactionId_Old is padded
                        // to 32 when present, or becomes 32 spaces when it is null or empty.
                        if (!string.IsNullOrEmpty(request.Req_Work.TransactionId_Old) && !string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old))
                        {
                            request.Req_Work.TransactionId_Old = request.Req_Work.TransactionId_Old.PadRight(32, ' ');
                            request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                        }
                        else if (string.IsNullOrEmpty(request.Req_Work.TransactionId_Old) && !string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old))
                        {
                            request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                            request.Req_Work.TransactionId_Old = outTradeNo.PadRight(32, ' ');
                        }

                        // The retry header 000174 = 2 + 2 + 15 + 15 + 15 + 15 + 32 + 14 + 64. In
                        // this layout the 32-character transaction id comes before the order time,
                        // and the original order number moves to the end.
                        dataIn = "000174"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + request.Req_Work.ReceiptNo
                                + request.Req_Work.TransactionId_Old
                                + request.Req_Work.OrderTime_Old
                                + request.Req_Work.OutTradeNo_Old;

                        //接送数据，不返回TransactionId和OutTradeNo
                        dataOut = "";
                        CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.1 时间:2022.10.17_1] 交易查询再次发送:" + dataIn);
                        CommonUtils.WriteInputString(request.Req_Base.LogPath, "再次查询 DataIn: " + dataIn);
                        dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                        CommonUtils.WriteInputString(request.Req_Base.LogPath, "再次查询 DataOut: " + dataOut);

                        if (dataOut == null || dataOut.Equals(""))
                        {
                            CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                            response.ReturnMsg = "返回数据为空";
                            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                        }

                        privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                        // Offsets and counters restart from zero because the new reply is parsed
                        // from its first byte.
                        offset = 0;
                        offset_tol = 0;
                        returnlen = 0;
                        returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                        privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                        offset_tol += offset;

                        privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                        offset_tol += offset;
                        privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                        offset_tol += offset;

                        CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.1 时间:2022.10.17_1]  再次查询接收数据:返回状态码:" + privolixreturn.rspCode + ",业务结果:" + privolixreturn.status + ",返回描述:" + privolixreturn.rspMessage);
                    }
                    #endregion
                }

                // ReturnMsg starts as the raw, space-stripped message. The switch below replaces
                // known values with fixed texts and sets TradeState to the same text. Unlisted
                // messages keep the raw text, and TradeState stays as it was.
                response.ReturnMsg = privolixreturn.rspMessage;//直接返回支付的描述信息

                switch (response.ReturnMsg)
                {
                    case "Success":
                        response.ReturnMsg = "支付成功";
                        response.TradeState = "支付成功";
                        break;

                    case "OK":
                        response.ReturnMsg = "支付成功";
                        response.TradeState = "支付成功";
                        break;
                    case "TRADE_PENDING"://买家付款完成，等待卖家收款
                        response.ReturnMsg = "买家付款完成，等待卖家收款";
                        response.TradeState = "买家付款完成，等待卖家收款";
                        break;
                    case "TRADE_CLOSED"://交易关闭  
                        response.ReturnMsg = "交易已关闭";
                        response.TradeState = "交易已关闭";
                        break;

                    case "TRADE_FINISHED"://交易完成 
                        response.ReturnMsg = "交易已结束";
                        response.TradeState = "交易已结束";
                        break;

                    case "CLOSED": //（TRADE_CLOSED）  交易关闭
                        response.ReturnMsg = "交易已关闭";
                        response.TradeState = "交易已关闭";
                        break;

                    case "REVERSE": //交易已冲正
                        response.ReturnMsg = "交易已冲正";
                        response.TradeState = "交易已冲正";
                        break;

                    case "REVOK": //交易已撤销
                        response.ReturnMsg = "交易已撤销";
                        response.TradeState = "交易已撤销";
                        break;

                    case "PAYERROR"://支付错误  
                        response.ReturnMsg = "支付失败";
                        response.TradeState = "支付失败";
                        break;

                    case "支付失败，请撤销订单"://支付失败，请撤销订单， 
                        response.ReturnMsg = "支付失败";
                        response.TradeState = "支付失败";
                        break;

                    case "交易不存在"://交易不存在
                        response.ReturnMsg = "交易不存在";
                        response.TradeState = "交易不存在";
                        break;

                    case "订单未支付"://订单未支付
                        response.ReturnMsg = "订单未支付";
                        response.TradeState = "订单未支付";
                        break;
                }


                #region 返回信息处理
                // Result checks run in this order. An rspCode other than SUCCESS gives DEFEAT.
                // With IS_QUERY on, INPROCESS gives USER_PAYING, and a TRADE_CLOSED,
                // TRADE_FINISHED or PAYERROR message returns the plain number 0. After that, a
                // FAIL status gives DEFEAT. Anything else goes on to parse the payment fields.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix返回失败:返回状态码为： 
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix状态 失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                if (IS_QUERY)
                {
                    if ("SUCCESS".Equals(privolixreturn.rspCode) && "INPROCESS".Equals(privolixreturn.status))//处理中继续查询
                    {
                        CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 等待付款的返回: " + response.ReturnMsg);
                        return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                    }
                    else if ("SUCCESS".Equals(privolixreturn.rspCode))
                    {
                        if ("TRADE_CLOSED".Equals(privolixreturn.rspMessage) || "TRADE_FINISHED".Equals(privolixreturn.rspMessage) || "PAYERROR".Equals(privolixreturn.rspMessage))//在如下状态也不再进行查询的请求了
                        {
                            CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 交易结束的返回: " + privolixreturn.rspMessage);
                            return 0;
                        }
                    }
                }
                if ("SUCCESS".Equals(privolixreturn.rspCode) && "FAIL".Equals(privolixreturn.status))
                {
                    //这两状态是不正确的。
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 业务状态失败的返回: " + response.ReturnMsg);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                #endregion
                // Payment fields use the sale reply layout: orderTime at 338, orderId at 352,
                // tradeNo at 416, and the three 12-wide amounts at 480, 492 and 504.
                privolixreturn.orderTime = SubComment(dataOut, 338 - offset_tol, 14, out offset).Replace(" ", "");
                offset_tol += offset;
                privolixreturn.orderId = SubComment(dataOut, 352 - offset_tol, 64, out offset).Replace(" ", "");//商户订单号
                offset_tol += offset;
                privolixreturn.tradeNo = SubComment(dataOut, 416 - offset_tol, 64, out offset).Replace(" ", "");//第三方支付订单号
                offset_tol += offset;

                int.TryParse(SubComment(dataOut, 480 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.payAmount);//支付宝退款实际交易的金额 
                offset_tol += offset;
                int.TryParse(SubComment(dataOut, 492 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.preferentialAmount);//支付宝退款交易的金额 
                offset_tol += offset;
                int.TryParse(SubComment(dataOut, 504 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.preferentialAmount_QT);//其它优惠(退的京东优惠）
                offset_tol += offset;
                // totalFee is the reference amount for the remainder check below. Device type 3
                // adds all three amounts, channel 0701 uses payAmount alone, and any other case
                // adds payAmount and preferentialAmount: 900 and 100 give 1000.
                int totalFee = 0;
                if (request.ReqPrivolixBase.SelfposType == 3)//支付宝退款给OTA的优惠金额和其他优惠
                {
                    totalFee = privolixreturn.payAmount + privolixreturn.preferentialAmount + privolixreturn.preferentialAmount_QT;
                }
                else if (request.Req_Work.Channel.Equals("0701"))
                {
                    totalFee = privolixreturn.payAmount;
                }
                else
                {
                    totalFee = privolixreturn.payAmount + privolixreturn.preferentialAmount;
                }
                privolixreturn.merchantName = SubComment(dataOut, 516 - offset_tol, 32, out offset).Replace(" ", "");//L商户名称
                offset_tol += offset;
                privolixreturn.merchantId = SubComment(dataOut, 548 - offset_tol, 40, out offset).Replace(" ", "");//商户编号
                // Only Param1 TLZF triggers the code-to-label mapping of payType here; the config
                // flags that the sale path also checks are not consulted. Bytes 588 to 611 are
                // read as payType whatever AppCode is.
                privolixreturn.payType = SubComment(dataOut, 588 - offset_tol, 24, out offset).Replace(" ", "");//具体支付渠道
                #region 根据要求进行转换支付方式
                if (request.Req_Work.Param1.Equals("TLZF"))
                {
                    if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("07"))
                    {
                        privolixreturn.payType = "07支付宝";
                    }
                    else if (!string.IsNullOrEmpty(privolixreturn.payType) && privolixreturn.payType.Equals("06"))
                    {
                        privolixreturn.payType = "06微信";
                    }
                }
                #endregion
                offset_tol += offset;
                privolixreturn.accountNo = SubComment(dataOut, 612 - offset_tol, 40, out offset).Replace(" ", "");//买家支付宝/微信账户，刷ETCT交易流水号
                offset_tol += offset;

                int count_tol = 0;
                int countvoucherCount = 0;
                int actTotalFee = 0;
                int payListCount = 0;
                List<payList> payLists = new List<payList>();
                #region 支付方式明细
                // Payment details and vouchers follow the sale byte layout: the header at 716 when
                // the declared length exceeds 710, 70-byte entries from 722, the voucher header at
                // 722 + 70·n, and 230-byte vouchers after it.
                if (returnlen > 710)
                {
                    string countpayList = SubComment(dataOut, 716 - offset_tol, 6, out offset).Replace(" ", "");//支付方式明细
                    offset_tol += offset;
                    if (string.IsNullOrEmpty(countpayList))
                    {
                        payListCount = 0;
                    }
                    else
                    {
                        try
                        {
                            int.TryParse(countpayList.Substring(3, 3), out payListCount);
                        }
                        catch (System.Exception)
                        {
                            payListCount = 0;
                        }
                    }
                }

                int int_payList = 70;
                for (int i = 0; i < payListCount; i++)
                {
                    payList pay = new payList();
                    payLists.Add(pay);
                    pay.PayListData_code = SubComment(dataOut, 722 + int_payList * i - offset_tol, 16, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_name = SubComment(dataOut, 738 + int_payList * i - offset_tol, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_je = SubComment(dataOut, 768 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    pay.PayListData_bz = SubComment(dataOut, 780 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                }
                #endregion
                #region 处理优惠总和
                response.CouponFee_Shop = 0;
                response.CouponFee = 0;
                // The discount sums use the same code rules as the sale path. countvoucherCount
                // collects the amounts of codes 10 and 90 on channel 0701 and comes first when
                // ActTotalFee is chosen.
                int PayListData_je = 0;
                for (int i = 0; i < payLists.Count; i++)
                {
                    PayListData_je = 0;
                    int.TryParse(payLists[i].PayListData_je, out PayListData_je);
                    if (payLists[i].PayListData_code == "102" || payLists[i].PayListData_code == "104")
                    {
                        response.CouponFee_Shop += PayListData_je;
                    }
                    if (payLists[i].PayListData_code != "10"
                        && payLists[i].PayListData_code != "90"
                        && payLists[i].PayListData_code != "102"
                        && payLists[i].PayListData_code != "104"
                        && payLists[i].PayListData_code != "30"
                        && payLists[i].PayListData_code != "00")
                    {
                        response.CouponFee += PayListData_je;
                    }
                    if (request.Req_Work.Channel.Equals("0701"))
                    {
                        if (payLists[i].PayListData_code == "10"
                            || payLists[i].PayListData_code == "90")
                        {
                            countvoucherCount += PayListData_je;
                        }
                    }
                }
                #endregion
                count_tol = 722 + payListCount * 70;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完支付明细列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);

                string voucherDetails = string.Empty;
                #region 优惠明细
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16> 取数据【优惠明细】，count_tol=" + offset_tol);
                int voucherCount = 0;
                if (returnlen > 722 + payListCount * 70)
                {
                    voucherDetails = SubComment(dataOut, 722 + payListCount * 70 - offset_tol, 6, out offset).Replace(" ", "");//优惠明细
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【优惠明细Details】");
                    if (string.IsNullOrEmpty(voucherDetails))
                    {
                        voucherCount = 0;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.2> 优惠明细Details=0");
                    }
                    else
                    {
                        try
                        {
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.1> 准备转化voucherDetails为Int=" + voucherDetails);
                            int.TryParse(voucherDetails.Substring(3, 3), out voucherCount);
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.2> 转后:voucherCount=" + voucherCount);
                        }
                        catch (System.Exception ex)
                        {
                            voucherCount = 0;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.5>  设置voucherCount=0 转时异常:" + ex.Message);
                        }
                    }
                }
                List<VoucherItem> voucherItems = new List<VoucherItem>();
                int int_voucherItems = 230;
                // As in the sale path, vouchers start actTotalFee at payAmount and add other and
                // wxpay contributions to it. Other contributions add to CouponFee only for payType
                // '06微信'.
                if (voucherCount > 0)//资源优惠
                {
                    actTotalFee = privolixreturn.payAmount;
                }
                for (int i = 0; i < voucherCount; i++)
                {
                    VoucherItem voucher = new VoucherItem();
                    voucherItems.Add(voucher);
                    voucher.voucherType = SubComment(dataOut, 728 + payListCount * 70 - offset_tol + i * int_voucherItems, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【voucherType】=" + voucher.voucherType);
                    voucher.voucherName = SubComment(dataOut, 728 + payListCount * 70 + 30 - offset_tol + i * int_voucherItems, 20, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【voucherName】=" + voucher.voucherName);
                    voucher.goodsId = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 - offset_tol + i * int_voucherItems, 20, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsId】=" + voucher.goodsId);
                    voucher.goodsName = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 - offset_tol + i * int_voucherItems, 40, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsName】=" + voucher.goodsName);
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 - offset_tol + i * int_voucherItems, 10, out offset).Replace(" ", ""), out voucher.goodsCount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsCount】=" + voucher.goodsCount);
                    voucher.promotionId = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 - offset_tol + i * int_voucherItems, 32, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【promotionId】=" + voucher.promotionId);
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", ""), out voucher.amount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【amount】=" + voucher.amount);
                    voucher.contributionType = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionType】=" + voucher.contributionType);
                    voucher.contributionName = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionName】=" + voucher.contributionName);
                    if (voucher.contributionType.Equals("other") || voucher.contributionType.Equals("wxpay"))//商家资助
                    {
                        actTotalFee += voucher.amount;
                    }
                    else if (privolixreturn.payType.Equals("06微信"))
                    {
                        response.CouponFee += voucher.amount;//微信支付宝平台优惠
                    }
                    int.TryParse(SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 - offset_tol + i * int_voucherItems, 12, out offset).Replace(" ", ""), out voucher.coutributionAmount);
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【coutributionAmount】=" + voucher.coutributionAmount);
                    voucher.addition = SubComment(dataOut, 728 + payListCount * 70 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 + 12 - offset_tol + i * int_voucherItems, 30, out offset).Replace(" ", "");
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.6> 取数据【addition】=" + voucher.addition);
                }
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.7> 返回的券信息:" + PbUtil.Serialize(voucherItems));
                #endregion
                // A payType of '07支付宝' clears the voucher-derived amount, so ActTotalFee falls
                // back to countvoucherCount or payAmount.
                if (privolixreturn.payType.Equals("07支付宝"))
                {
                    actTotalFee = 0;//支付宝没有资助一说
                }
                // This is the same byte arithmetic as the sale path: two payment details and one
                // voucher give 728 + 140 + 230 = 1098, then 1140 after the extra 36 + 6.
                count_tol = 728 + payListCount * 70 + voucherCount * 230;//业务要求，转完中文后必须计算真正的偏移值
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完优惠明细列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);
                count_tol = count_tol + 36 + 6;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完优惠明细222列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);
                string TXDVOUCHER = "";
                voucherDetails = string.Empty;
                #region 淘鲜达返券明细
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16> 取数据【淘鲜达营销返券列表】，count_tol=" + offset_tol);
                int txdCount = 0;
                // Unlike the sale path, the coupon block is read only for device type 2; IsHDYGCS
                // is not checked here.
                if (returnlen - count_tol > 0 && request.ReqPrivolixBase.SelfposType == 2)
                {
                    voucherDetails = SubComment(dataOut, count_tol - offset_tol, 6, out offset).Replace(" ", "");//优惠明细
                    offset_tol += offset;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【淘鲜达营销返券列表】");
                    if (string.IsNullOrEmpty(voucherDetails))
                    {
                        txdCount = 0;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.2> 优惠明细Details=0");
                    }
                    else
                    {
                        try
                        {
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.1> 准备转化txdDetails为Int=" + voucherDetails);
                            int.TryParse(voucherDetails.Substring(3, 3), out txdCount);
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.2> 转后:txdCount=" + txdCount);
                        }
                        catch (System.Exception ex)
                        {
                            txdCount = 0;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.5>  设置txdCount=0 转时异常:" + ex.Message);
                        }
                    }
                    if (txdCount > 0)
                    {
                        TXDVOUCHER = SubComment(dataOut, count_tol + 6 - offset_tol, txdCount, out offset).Replace(" ", "");//优惠明细
                        offset_tol += offset;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【txdVoucher】=" + TXDVOUCHER);
                    }
                    count_tol = count_tol + 6 + txdCount;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "处理完购后返券列表后的当前位置（去掉中文）: " + count_tol + ",中文字节：" + offset_tol);
                }
                #endregion
                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage
                    + " 支付时间=" + privolixreturn.orderTime
                    + " 商户订单号=" + privolixreturn.orderId
                    + " 第三方支付订单号=" + privolixreturn.tradeNo
                    + " 平台返回实际扣款金额=" + privolixreturn.payAmount
                    + " 微信支付宝总优惠金额/京东支付的商户优惠金额=" + privolixreturn.preferentialAmount
                    + " 其它优惠金额/京东支付的平台优惠金额=" + privolixreturn.preferentialAmount_QT
                    + " 商户名称=" + privolixreturn.merchantName
                    + " 商户编号=" + privolixreturn.merchantId
                    + " 支付类型=" + privolixreturn.payType
                    + " 支付宝账户=" + privolixreturn.accountNo
                    + " 支付方式明细数据=" + PbUtil.Serialize(payLists);

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);

                response.TransactionId = privolixreturn.tradeNo;
                response.OutTradeNo = privolixreturn.orderId;
                response.MerchantId = privolixreturn.merchantId;
                response.MerchantName = privolixreturn.merchantName;
                response.OrderTime = privolixreturn.orderTime;
                // Unless IS_XJYH is on, a 14-digit orderTime in yyyyMMddHHmmss form is reformatted
                // into OutRefundNo as 'yyyy-MM-dd HH:mm:ss'. A non-empty orderTime shorter than 14
                // characters makes Substring throw, and the query ends as DEFEAT.
                if (!string.IsNullOrEmpty(privolixreturn.orderTime) && !IS_XJYH)
                {
                    response.OutRefundNo = privolixreturn.orderTime.Substring(0, 4) + "-" + privolixreturn.orderTime.Substring(4, 2) + "-" + privolixreturn.orderTime.Substring(6, 2)
                        + " " + privolixreturn.orderTime.Substring(8, 2) + ":" + privolixreturn.orderTime.Substring(10, 2) + ":" + privolixreturn.orderTime.Substring(12, 2);
                }
                #region 优惠金额处理
                // ActTotalFee takes the first positive value of the channel-0701 sum, the
                // voucher-derived amount and payAmount, as in the sale path.
                if (countvoucherCount > 0)
                {
                    response.ActTotalFee = countvoucherCount;
                }
                else if (actTotalFee > 0)//淘鲜达
                {
                    response.ActTotalFee = actTotalFee;
                }
                else
                {
                    response.ActTotalFee = privolixreturn.payAmount;
                }
                if (request.ReqPrivolixBase.SelfposType == 3)//需要OTA传回的优惠金额，及其他优惠，来计算一笔实收金额
                {
                    response.CouponFee = privolixreturn.preferentialAmount;
                    response.CouponFee_Shop = privolixreturn.preferentialAmount_QT;
                }
                // The remainder check uses totalFee from the reply, not the request amount.
                // Example: payAmount 900 and preferentialAmount 100 give 1000, and with
                // ActTotalFee 900, CouponFee 0 and CouponFee_Shop 60, the 40 left over becomes
                // CouponFee.
                if ((totalFee - response.ActTotalFee - response.CouponFee - response.CouponFee_Shop) > 0)
                {
                    response.CouponFee = totalFee - response.ActTotalFee - response.CouponFee - response.CouponFee_Shop;
                }
                #endregion
                // With IS_XJYH off, RefundId is set from Channel first: 07 or 0701 give ZFB and 06
                // gives WX. Otherwise the first two characters of payType decide the same way, and
                // anything else leaves it empty. With IS_XJYH on, RefundId is not set. A
                // one-character payType makes Substring(0, 2) throw.
                if (!IS_XJYH)//如果是银联新接口的退款中，就不返回退款渠道
                {
                    if (request.Req_Work.Channel.Equals("07") || request.Req_Work.Channel.Equals("0701"))
                    {
                        response.RefundId = "ZFB";
                    }
                    else if (request.Req_Work.Channel.Equals("06"))
                    {
                        response.RefundId = "WX";
                    }
                    else if (!string.IsNullOrEmpty(privolixreturn.payType))
                    {
                        if (privolixreturn.payType.Substring(0, 2).Equals("07"))
                        {
                            response.RefundId = "ZFB";

                        }
                        else if (privolixreturn.payType.Substring(0, 2).Equals("06"))
                        {
                            response.RefundId = "WX";
                        }
                        else
                        {
                            response.RefundId = "";
                        }

                    }
                    else
                    {
                        response.RefundId = "";
                    }
                }
                // TradeState is overwritten from status at the end. SUCCESS and INPROCESS replace
                // the text the message switch set, FAIL takes the message, and any other status
                // keeps the earlier text.
                if (privolixreturn.status.Equals("SUCCESS"))
                {
                    response.TradeState = "支付成功";
                }
                else if (privolixreturn.status.Equals("INPROCESS"))
                {
                    response.TradeState = "等待付款中";
                }
                else if (privolixreturn.status.Equals("FAIL"))
                {
                    response.TradeState = privolixreturn.rspMessage;
                }
                response.UserId = privolixreturn.accountNo;
                // In this method QrString always carries the serialized payment-detail list, even
                // when the list is empty; the vouchers are only logged.
                response.QrString = PbUtil.Serialize(payLists);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回PayListData: " + response.QrString);

                #region Memo信息处理
                response.Memo = TXDVOUCHER;//淘鲜达是这个字段的返回数据
                if (string.IsNullOrEmpty(response.Memo))
                {
                    response.Memo = privolixreturn.payType;
                }
                #endregion
                #region 返回值定义
                // Success needs both rspCode and status to be SUCCESS. Without IS_QUERY, an
                // INPROCESS reply is parsed in full and then returned as DEFEAT, with TradeState
                // set to the waiting text.
                if (privolixreturn.status == "SUCCESS" && privolixreturn.rspCode == "SUCCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
                else
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions inside the try, such as a short MchId, a short orderTime or a null
                // Channel, end here as DEFEAT with the message in ReturnMsg.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "11 异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }

        /// <summary>
        /// This is the refund wrapper. Its input log shows the refund amount, channel and both
        /// original identifiers, so a failed refund can be matched to its sale from the log.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "收款台[" + request.Req_Work.PosId + "]"
                + " 外部订单号[" + request.Req_Work.OutTradeNo + "]"
                + " 退货金额[" + request.Req_Work.TotalFee + "]"
                + " ShopId[" + request.Req_Work.ShopId + "]"
                + " Channel[" + request.Req_Work.Channel + "]"
                + " 操作人[" + request.Req_Work.PersonId + "]"
                + " 原单号[" + request.Req_Work.OutTradeNo_Old + "]"
                + " 原第三方单号[" + request.Req_Work.TransactionId_Old + "]";

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, appRefund, appRefund, inputMsg);

            string functionName = "[石基_PRIVOLIX]<退款>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_Refund(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appRefund, sRunTime, result, sRetValue);

            return result;
        }
        /// <summary>
        /// 调用PrivoLix接口，进行退货请求操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_PrivoLix_Refund(PosO2ORequest request, out PosO2OResponse response)
        {
            // Sends a refund for an earlier sale and parses the refunded amount, discount details
            // and shared-coupon vouchers. Only a reply with both rspCode and status SUCCESS is
            // parsed. The refund amount returned in ActTotalFee is payAmount minus the voucher
            // total, or minus the detail-list discounts when there are no vouchers.
            response = new PosO2OResponse();
            string functionName = "[石基_PRIVOLIX]<退货>";
            // These reads come before the try, so a null ShopId, PosId or ReqPrivolixBase throws
            // out to the wrapper instead of returning DEFEAT.
            string pShopId = request.Req_Work.ShopId.Trim();
            string pVellavanNo = request.Req_Work.PosId.Trim();
            string logPath = request.Req_Base.LogPath;
            string pErpCode = request.ReqPrivolixBase.ErpCode;

            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + " 传入 [ " + PbUtil.Serialize(request) + " ]");

            try
            {
                #region 从配置文件获取数据
                bool IS_HDYGCS = false;
                try
                {
                    // IS_HDYGCS is read from settings here rather than from PrivoLixConfig, but it
                    // has the same effect on ReturnMsg.
                    IS_HDYGCS = ConfigurationManager.AppSettings["IS_HDYGCS"].Equals("Y");
                }
                catch (System.Exception)
                {
                    IS_HDYGCS = false;
                }
                #endregion

                //支付方式
                request.Req_Work.AppType = "03";
                ProcPrivoLix.GetPrivoLixAppCode(ref request);
                ProcPrivoLix.GetPrivoLixOldTime(ref request);
                // refundDate is taken once and used both in the message and as response.OrderTime,
                // so both carry the same 14-digit timestamp.
                string refundDate = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                ProcPrivoLix.GetPrivoLixOutTradeNoOld(ref request);
                string datalen = "";
                string appTypeName = "";
                string appTypeValue = "";
                string appTypeLenName = "";
                string appTypeLenValue = "";

                string attach = "";
                // ComputeRefundReqLength receives an empty attach. Its datalen becomes the
                // six-digit header appTypeName, and its name and value pair becomes appTypeValue,
                // which is placed after the 106-character field.
                ProcPrivoLix.ComputeRefundReqLength(ref request, attach, out datalen, out appTypeLenName, out appTypeLenValue);
                appTypeValue = appTypeLenName + appTypeLenValue;
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + request.Req_Work.PosId, logPath, functionName + "<2.1.1.2.3> 商品请求数据:[" + appTypeValue + "]");
                // This is zero-filled like the sale header, so a datalen of 430 becomes '000430'.
                appTypeName = datalen.ToString().PadLeft(6, '0');

                //收款台请求数据
                string rcvOutString = (appTypeName + " 交易代码=" + request.Req_Work.AppType)
                    + " 支付类型=" + request.Req_Work.AppCode
                    + " 门店代码=" + pErpCode
                    + " 操作员" + request.Req_Work.PersonId
                    + " pos编号=" + request.Req_Work.PosId
                    + " 交易号=" + request.Req_Work.ReceiptNo
                    + " 商户退货请求单号=" + request.Req_Work.OutTradeNo
                    + " 原商户订单号/第三方支付单号=" + request.Req_Work.OutTradeNo_Old
                    + " 原支付时间=" + request.Req_Work.OrderTime_Old
                    + " 原交易金额=" + request.Req_Work.TotalFee_Old
                    + " 退款金额=" + request.Req_Work.TotalFee
                    + " 退款时间=" + refundDate
                    + " 退款渠道代码=" + request.Req_Work.Channel;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "发送报文: [" + rcvOutString + "]");

                string erpCode = "";
                // The store-code rule is the same as for the query: with IsCloud 0, the last 8
                // characters of MchId plus ErpCode, padded to 15.
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }
                // Refund widths are PersonId, PosId and ReceiptNo at 15 each, the new and original
                // order numbers at 64 each and the original order time at 14. Both amounts are
                // padded to 12 further down.
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                request.Req_Work.OrderTime_Old = request.Req_Work.OrderTime_Old.PadRight(14, ' ');
                #region  转换金额
                // With IsNeedTransformation 0, both the refund amount and the original amount are
                // scaled by 100: '8' and '10.5' become '800' and '1050'. Text that does not parse
                // becomes '0'.
                if (request.ReqPrivolixBase.IsNeedTransformation == 0)
                {
                    double TotalFee;
                    if (!double.TryParse(request.Req_Work.TotalFee, out TotalFee))
                    {
                        TotalFee = 0;
                    }
                    double TotalFee_Old;
                    if (!double.TryParse(request.Req_Work.TotalFee_Old, out TotalFee_Old))
                    {
                        TotalFee_Old = 0;
                    }
                    request.Req_Work.TotalFee = (TotalFee * 100).ToString();
                    request.Req_Work.TotalFee_Old = (TotalFee_Old * 100).ToString();
                }
                #endregion

                // The amounts are padded only after the optional scaling, so the 12-character
                // fields always hold the final numbers.
                request.Req_Work.TotalFee_Old = request.Req_Work.TotalFee_Old.PadRight(12, ' ');
                request.Req_Work.TotalFee = request.Req_Work.TotalFee.PadRight(12, ' ');
                #region  本地退款存在问题，S标识原路退回退款，空标识升级版本前收款，不做其他操作
                // The field is 'S' followed by 105 spaces when IsLocalSpecial is 0, and 106 spaces
                // otherwise. Param1 YSPOSZF overrides both with 97 spaces and then 'M', which is
                // 98 characters. A null Param1 throws here, ending the refund as DEFEAT.
                string isLocalSpecial = "";
                if (request.ReqPrivolixBase.IsLocalSpecial == 0)
                {
                    isLocalSpecial = "S".PadRight(106, ' ');
                }
                else
                {
                    isLocalSpecial = " ".PadLeft(106, ' ');
                }
                if (request.Req_Work.Param1.Equals("YSPOSZF"))
                {//银盛退款一笔测试， 
                    isLocalSpecial = "M".PadLeft(98, ' ');
                }
                #endregion

                string dataIn = "";
                // ShopId is appended after the goods block when IsNeedTransformation or
                // IsLocalSpecial is 0; otherwise the message ends with the goods block. The header
                // in appTypeName is not recomputed for either form.
                if (request.ReqPrivolixBase.IsNeedTransformation == 0 || request.ReqPrivolixBase.IsLocalSpecial == 0)
                {//同库号不同门店退款返回的优惠不一样，需要带上门店号
                    dataIn = appTypeName
                                       + request.Req_Work.AppType
                                       + request.Req_Work.AppCode
                                       + erpCode
                                       + request.Req_Work.PersonId
                                       + request.Req_Work.PosId
                                       + request.Req_Work.ReceiptNo
                                       + request.Req_Work.OutTradeNo
                                       + request.Req_Work.OutTradeNo_Old
                                       + request.Req_Work.OrderTime_Old
                                       + request.Req_Work.TotalFee_Old
                                       + request.Req_Work.TotalFee
                                       + refundDate
                                       + isLocalSpecial
                                       + appTypeValue
                                       + request.Req_Work.ShopId;
                }
                else
                {
                    dataIn = appTypeName
                                     + request.Req_Work.AppType
                                     + request.Req_Work.AppCode
                                     + erpCode
                                     + request.Req_Work.PersonId
                                     + request.Req_Work.PosId
                                     + request.Req_Work.ReceiptNo
                                     + request.Req_Work.OutTradeNo
                                     + request.Req_Work.OutTradeNo_Old
                                     + request.Req_Work.OrderTime_Old
                                     + request.Req_Work.TotalFee_Old
                                     + request.Req_Work.TotalFee
                                     + refundDate
                                     + isLocalSpecial
                                     + appTypeValue;
                }
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "退款发送报文: [" + dataIn + "]");

                string countData = dataIn;
                //接送数据
                string dataOut = "";
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "退款发送报文:  [" + dataIn + "]");

                // The refund is sent once with no retry, and a null or empty reply ends as DEFEAT
                // before any parsing.
                dataOut = Core.submitToServer(request.ReqPrivolixBase, countData, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + dataOut);
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "退款返回报文: " + dataOut);
                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // Header parsing matches the other replies. A non-numeric length throws into the
                // catch.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;

                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;

                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:Code:"
                                    + privolixreturn.rspCode + "status:"
                                    + privolixreturn.status + "msg:"
                                    + privolixreturn.rspMessage);

                // Result checks: an rspCode other than SUCCESS gives DEFEAT, INPROCESS gives
                // USER_PAYING, and any other status that is not SUCCESS gives DEFEAT. Only SUCCESS
                // with SUCCESS reaches the parsing below.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix接口返回失败:返回状态码为： 
                {
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:Code:"
                        + privolixreturn.rspCode + "status:"
                        + privolixreturn.status + "msg:"
                        + privolixreturn.rspMessage);
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if ("INPROCESS".Equals(privolixreturn.status))//INPROCESS状态，需要等待
                {
                    response.TradeState = privolixreturn.status;
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回退款的等待中: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }
                if (!"SUCCESS".Equals(privolixreturn.status))
                {
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:Code:"
                        + privolixreturn.rspCode + "status:"
                        + privolixreturn.status + "msg:"
                        + privolixreturn.rspMessage);
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "准备解析数据 ");
                // The refund reply layout differs from the sale reply: tradeNo at 338 (64),
                // orderId at 402 (64), payAmount at 466 (12), merchantName at 478 (32), merchantId
                // at 510 (40) and payType at 550 (64), ending at 614.
                privolixreturn.tradeNo = SubComment(dataOut, 338 - offset_tol, 64, out offset).Replace(" ", "");
                offset_tol += offset;
                privolixreturn.orderId = SubComment(dataOut, 402 - offset_tol, 64, out offset).Replace(" ", "");
                offset_tol += offset;
                int.TryParse(SubComment(dataOut, 466 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.payAmount);
                offset_tol += offset;
                privolixreturn.merchantName = SubComment(dataOut, 478 - offset_tol, 32, out offset).Replace(" ", "");
                offset_tol += offset;
                privolixreturn.merchantId = SubComment(dataOut, 510 - offset_tol, 40, out offset).Replace(" ", "");
                offset_tol += offset;
                privolixreturn.payType = SubComment(dataOut, 550 - offset_tol, 64, out offset).Replace(" ", "");
                offset_tol += offset;
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "类型： " + privolixreturn.payType);
                #region 支付列表退款优惠
                List<payList> payLists = new List<payList>();

                // With IsZFBRefundPayList 0, payment details come from a header at 614, read only
                // when the declared length exceeds 620, and from 70-byte entries starting at 620.
                // Codes 102 and 104 add to CouponFee_Shop, and codes 40 and TXD add to CouponFee,
                // which is a different code set from the sale path.
                if (request.ReqPrivolixBase.IsZFBRefundPayList == 0)
                {
                    int payListCount = 0;
                    if (returnlen > 620)
                    {
                        string countpayList = string.Empty;
                        countpayList = SubComment(dataOut, 614 - offset_tol, 6, out offset).Replace(" ", "");//支付方式明细
                        offset_tol += offset;
                        if (string.IsNullOrEmpty(countpayList))
                        {
                            payListCount = 0;
                        }
                        else
                        {
                            try
                            {
                                int.TryParse(countpayList.Substring(3, 3), out payListCount);
                            }
                            catch (System.Exception)
                            {
                                payListCount = 0;
                            }
                        }
                    }

                    int int_payList = 70;
                    for (int i = 0; i < payListCount; i++)
                    {
                        payList pay = new payList();
                        payLists.Add(pay);
                        pay.PayListData_code = SubComment(dataOut, 620 + int_payList * i - offset_tol, 16, out offset).Replace(" ", "");
                        offset_tol += offset;
                        pay.PayListData_name = SubComment(dataOut, 636 + int_payList * i - offset_tol, 30, out offset).Replace(" ", "");
                        offset_tol += offset;
                        pay.PayListData_je = SubComment(dataOut, 666 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                        offset_tol += offset;
                        pay.PayListData_bz = SubComment(dataOut, 678 + int_payList * i - offset_tol, 12, out offset).Replace(" ", "");
                        offset_tol += offset;
                    }
                    response.CouponFee_Shop = 0;
                    response.CouponFee = 0;
                    int PayListData_je = 0;
                    for (int i = 0; i < payLists.Count; i++)
                    {
                        PayListData_je = 0;
                        int.TryParse(payLists[i].PayListData_je, out PayListData_je);
                        if (payLists[i].PayListData_code == "102" || payLists[i].PayListData_code == "104")
                        {
                            response.CouponFee_Shop += PayListData_je;
                        }
                        if (payLists[i].PayListData_code == "40"
                            || payLists[i].PayListData_code == "TXD")
                        {
                            response.CouponFee += PayListData_je;
                        }
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "计算得到的优惠金额: " + response.CouponFee);
                    }
                }
                #endregion
                int refundsValue = 0;
                List<VoucherItem> voucherItems = new List<VoucherItem>();
                #region 微信支持退还返券信息
                // With IsWechatRefundShareCoupon 0, a voucher block is read from a header at byte
                // 620 with 230-byte entries from 626. Its own try/catch keeps a parsing failure
                // from failing the refund, and vouchers read before the failure stay in the list.
                if (request.ReqPrivolixBase.IsWechatRefundShareCoupon == 0)
                {
                    try
                    {
                        string voucherDetails = string.Empty;
                        int start = 620;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + "222222222222");
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16> 取数据【优惠明细】，count_tol=" + offset_tol);
                        voucherDetails = SubComment(dataOut, start - offset_tol, 6, out offset).Replace(" ", "");//优惠明细
                        offset_tol += offset;
                        int voucherCount = 0;
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【优惠明细Details】");
                        if (string.IsNullOrEmpty(voucherDetails))
                        {
                            voucherCount = 0;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.2> 优惠明细Details=0");
                        }
                        else
                        {
                            try
                            {
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.1> 准备转化voucherDetails为Int=" + voucherDetails);
                                int.TryParse(voucherDetails.Substring(3, 3), out voucherCount);
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.2> 转后:voucherCount=" + voucherCount);
                            }
                            catch (System.Exception ex)
                            {
                                voucherCount = 0;
                                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3.5>  设置voucherCount=0 转时异常:" + ex.Message);
                            }
                        }

                        int int_voucherDetails = 230;
                        for (int i = 0; i < voucherCount; i++)
                        {
                            VoucherItem sendItem = new VoucherItem();
                            voucherItems.Add(sendItem);
                            sendItem.voucherType = SubComment(dataOut, start + 6 - offset_tol + i * int_voucherDetails, 30, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.1> 取数据【voucherType】=" + sendItem.voucherType);
                            sendItem.voucherName = SubComment(dataOut, start + 6 + 30 - offset_tol + i * int_voucherDetails, 20, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【voucherName】=" + sendItem.voucherName);
                            sendItem.goodsId = SubComment(dataOut, start + 6 + 30 + 20 - offset_tol + i * int_voucherDetails, 20, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsId】=" + sendItem.goodsId);
                            sendItem.goodsName = SubComment(dataOut, start + 6 + 30 + 20 + 20 - offset_tol + i * int_voucherDetails, 40, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsName】=" + sendItem.goodsName);
                            int.TryParse(SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 - offset_tol + i * int_voucherDetails, 10, out offset).Replace(" ", ""), out sendItem.goodsCount);
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【goodsCount】=" + sendItem.goodsCount);
                            sendItem.promotionId = SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 - offset_tol + i * int_voucherDetails, 32, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【promotionId】=" + sendItem.promotionId);
                            int.TryParse(SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 + 32 - offset_tol + i * int_voucherDetails, 12, out offset).Replace(" ", ""), out sendItem.amount);
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【amount】=" + sendItem.amount);
                            // Every voucher amount counts toward refundsValue whatever its
                            // contributionType; the sale path, by contrast, decides by
                            // contributionType.
                            refundsValue += sendItem.amount;
                            sendItem.contributionType = SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 + 32 + 12 - offset_tol + i * int_voucherDetails, 12, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionType】=" + sendItem.contributionType);
                            sendItem.contributionName = SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 - offset_tol + i * int_voucherDetails, 12, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.3> 取数据【contributionName】=" + sendItem.contributionName);
                            int.TryParse(SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 - offset_tol + i * int_voucherDetails, 12, out offset).Replace(" ", ""), out sendItem.coutributionAmount);
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.5> 取数据【coutributionAmount】=" + sendItem.coutributionAmount);
                            sendItem.addition = SubComment(dataOut, start + 6 + 30 + 20 + 20 + 40 + 10 + 32 + 12 + 12 + 12 + 12 - offset_tol + i * int_voucherDetails, 30, out offset).Replace(" ", "");
                            offset_tol += offset;
                            CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.6> 取数据【addition】=" + sendItem.addition);
                        }
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  <2.1.1.2.8.16.7> 序列化:" + PbUtil.Serialize(voucherItems));
                    }
                    catch (Exception ex)
                    {
                        // A failure inside the voucher block is only logged. refundsValue keeps
                        // the amounts summed before the failure, and the refund goes on.
                        CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "  取退货券分摊失败:" + ex.Message);
                    }
                }
                #endregion
                privolixreturn.preferentialAmount = 0;//支付宝/微信退款交易的金额 
                privolixreturn.preferentialAmount_QT = 0;//其它优惠(退的京东优惠）
                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage
                    + " 原单的第三方交易号或者原单的商户订单号=" + privolixreturn.orderId
                    + " 退款时的商户订单号=" + privolixreturn.tradeNo
                    + " 退款金额=" + privolixreturn.payAmount
                    + " 商户名称=" + privolixreturn.merchantName
                    + " 商户编号=" + privolixreturn.merchantId
                    + " 支付类型=" + privolixreturn.payType;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "PrivoLix 返回: " + sRetValue);

                // OutRefundNo takes the refund reply's tradeNo, while OutTradeNo and TransactionId
                // both take orderId.
                response.OutRefundNo = privolixreturn.tradeNo;
                response.OutTradeNo = privolixreturn.orderId;
                response.TransactionId = privolixreturn.orderId;
                response.TradeState = privolixreturn.status;
                response.ReturnMsg = privolixreturn.rspMessage;
                #region 处理优惠金额
                // With vouchers, ActTotalFee is payAmount minus the voucher total: 1000 minus 100
                // and 50 gives 850. Without vouchers it is payAmount minus both detail-list
                // discounts: 1000 minus 20 and 30 gives 950, or payAmount itself when no details
                // were read.
                if (refundsValue > 0)
                {
                    response.ActTotalFee = privolixreturn.payAmount - refundsValue;//微信退款:实际退款，是总金额-全部优惠，支付宝没有退款优惠
                }
                else
                {
                    response.ActTotalFee = privolixreturn.payAmount - response.CouponFee_Shop - response.CouponFee;//微信退款:实际退款，是总金额-全部优惠，支付宝没有退款优惠
                    CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, "计算得到的实退金额: " + response.ActTotalFee);
                }
                response.OrderTime = refundDate;
                // QrString carries the payment details when any were read, and otherwise the
                // serialized voucher list.
                if (payLists.Count > 0)
                {
                    response.QrString = PbUtil.Serialize(payLists);
                }
                else
                {
                    response.QrString = PbUtil.Serialize(voucherItems);
                }
                // RefundId is fixed at '0' for refunds. Memo falls back to payType unless it
                // already has text.
                response.RefundId = "0";
                if (string.IsNullOrEmpty(response.Memo))
                {
                    response.Memo = privolixreturn.payType;
                }
                #endregion

                // status is already known to be SUCCESS here, so a clean parse returns SUCCESS,
                // with a fixed message when IS_HDYGCS is on. The DEFEAT below is reached only
                // through the catch.
                if (privolixreturn.status == "SUCCESS")
                {
                    if (IS_HDYGCS)
                    {
                        response.ReturnMsg = "退款成功";
                    }
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                // An exception inside the try, for example a non-numeric length header, a null
                // Param1 or a short MchId, ends here as DEFEAT with the message in ReturnMsg.
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "退货异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }

        /// <summary>
        /// This is the refund-query wrapper. It logs under appQuery like the sale query and writes
        /// no separate functionName line before timing the call.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_refundQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "posId=" + request.Req_Work.PosId
                + " out_trade_no=" + request.Req_Work.OutTradeNo
                + " shopid=" + request.Req_Work.ShopId
                + " ordertime=" + request.Req_Work.Attach
                + " TransactionId=" + request.Req_Work.TransactionId;

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_refundQuery(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Queries the state of an earlier refund and copies the refunded amount and merchant
        /// details into the response. Only the header result gates parsing, and the optional fields
        /// are read according to the declared length.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_refundQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            // pErpCode stays empty and appears only in the log line, so the logged store code is
            // blank; the wire uses the erpCode built below.
            string pErpCode = string.Empty;

            try
            {
                string pVellavanNo = request.Req_Work.PosId.Trim();
                string pShopId = request.Req_Work.ShopId.Trim();

                //支付方式
                request.Req_Work.AppType = "04";
                // AppType 04 is sent as the trade code. OrderTime_Old is prepared by the helper
                // but, unlike the other fields, it is not padded later.
                ProcPrivoLix.GetPrivoLixAppCode(ref request);
                ProcPrivoLix.GetPrivoLixOldTime(ref request);

                string inputMsg = "000206"
                                  + " 交易代码" + request.Req_Work.AppType
                                  + " 支付类型=" + request.Req_Work.AppCode
                                  + " 门店代码=" + pErpCode
                                  + " 操作员=" + request.Req_Work.PersonId
                                  + " pos编号=" + request.Req_Work.PosId
                                  + " 交易号=" + request.Req_Work.ReceiptNo
                                  + " 商户退款查询请求单号=" + request.Req_Work.OutTradeNo
                                  + " 原商户订单号=" + request.Req_Work.OutTradeNo_Old
                                  + " 退款时间=" + request.Req_Work.OrderTime_Old
                                  + " 退款渠道代码=" + request.Req_Work.Channel;

                CommonUtils.WriteInputLog(request.Req_Base.LogPath, appQuery, appQuery, inputMsg);

                string erpCode = "";

                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');
                // OutTradeNo is logged as the refund-query request number and OutTradeNo_Old as
                // the original order number; both are 64 characters wide.
                request.Req_Work.OutTradeNo = request.Req_Work.OutTradeNo.PadRight(64, ' ');
                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');

                // 000206 = 2 + 2 + 15 + 15 + 15 + 15 + 64 + 64 + 14. OrderTime_Old is not padded
                // here, so the header matches the content only when that value is already 14
                // characters.
                string dataIn = "000206"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + request.Req_Work.ReceiptNo
                                + request.Req_Work.OutTradeNo
                                + request.Req_Work.OutTradeNo_Old
                                + request.Req_Work.OrderTime_Old;

                //接送数据
                string dataOut = "";
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + dataIn);
                dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + dataOut);

                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // Header parsing matches the other replies. A non-numeric length throws into the
                // catch.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;

                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;
                CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:Code:" + privolixreturn.rspCode + ",status:" + privolixreturn.status + ",msg:" + privolixreturn.rspMessage);

                // An rspCode other than SUCCESS gives DEFEAT with the server's message. Any status
                // goes on to parsing, and status decides the result code at the end.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix返回失败:返回状态码为： 
                {
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                // orderId at 338, tradeNo at 402, payAmount at 466 and merchantName at 478, as in
                // the refund reply. merchantId and payType are read only when the declared length
                // exceeds 544, and accountNo only past 608.
                privolixreturn.orderId = SubComment(dataOut, 338 - offset_tol, 64, out offset).Replace(" ", "");//原商户订单号
                offset_tol += offset;
                privolixreturn.tradeNo = SubComment(dataOut, 402 - offset_tol, 64, out offset).Replace(" ", "");//原第三方支付,商户退款请求单号，查询不到
                offset_tol += offset;

                int.TryParse(SubComment(dataOut, 466 - offset_tol, 12, out offset).Replace(" ", ""), out privolixreturn.payAmount);//退款金额
                offset_tol += offset;
                privolixreturn.merchantName = SubComment(dataOut, 478 - offset_tol, 32, out offset).Replace(" ", "");//商户名称
                offset_tol += offset;
                if (returnlen > 544)
                {
                    privolixreturn.merchantId = SubComment(dataOut, 510 - offset_tol, 40, out offset).Replace(" ", "");//商户编号
                    privolixreturn.payType = SubComment(dataOut, 550 - offset_tol, 64, out offset).Replace(" ", "");//支付类型
                    offset_tol += offset;
                }
                if (returnlen > 608)
                {
                    privolixreturn.accountNo = SubComment(dataOut, 612 - offset_tol, 40, out offset).Replace(" ", "");//支付宝账户
                    offset_tol += offset;
                }
                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage
                    + " 支付时间=" + privolixreturn.orderTime
                    + " 商户订单号=" + privolixreturn.orderId
                    + " 第三方支付订单号=" + privolixreturn.tradeNo
                    + " 实际扣款金额=" + privolixreturn.payAmount
                    + " 商户优惠金额=" + privolixreturn.preferentialAmount
                    + " 其它优惠金额=" + privolixreturn.preferentialAmount_QT
                    + " 商户名称=" + privolixreturn.merchantName
                    + " 商户编号=" + privolixreturn.merchantId
                    + " 支付类型=" + privolixreturn.payType
                    + " 支付宝账户=" + privolixreturn.accountNo;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);

                response.TransactionId = privolixreturn.tradeNo;
                response.OutTradeNo = privolixreturn.orderId;
                response.MerchantId = privolixreturn.merchantId;
                response.MerchantName = privolixreturn.merchantName;
                response.TradeState = privolixreturn.status;
                response.ReturnMsg = privolixreturn.rspMessage;
                response.OrderTime = privolixreturn.orderTime;

                // CouponFee takes preferentialAmount_QT and CouponFee_Shop takes
                // preferentialAmount, the reverse of the device-type-3 mapping in the sale path.
                // Neither amount is read from this reply.
                response.ActTotalFee = privolixreturn.payAmount;
                response.CouponFee = privolixreturn.preferentialAmount_QT;
                response.CouponFee_Shop = privolixreturn.preferentialAmount;

                response.TradeState = privolixreturn.status;
                response.UserId = privolixreturn.accountNo;
                // SUCCESS and INPROCESS map to SUCCESS and USER_PAYING; any other status returns
                // DEFEAT.
                if (privolixreturn.status == "SUCCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
                else if (privolixreturn.status == "INPROCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }
                else
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "11 异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }

        /// <summary>
        /// This is the cancel wrapper. It logs the buyer code and amount as received, before the
        /// inner method changes the request.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "posId=" + request.Req_Work.PosId
                + " out_trade_no=" + request.Req_Work.OutTradeNo
                + " shopid=" + request.Req_Work.ShopId
                + " total_fee=" + request.Req_Work.TotalFee
                + " BuyerCode=" + request.Req_Work.BuyerCode;

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, appCancel, appCancel, inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_Cancel(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appCancel, sRunTime, result, sRetValue);

            return result;
        }
        /// <summary>
        /// 调用PrivoLix接口，进行撤销操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private static int DoPosPay_o2o_PrivoLix_Cancel(PosO2ORequest request, out PosO2OResponse response)
        {
            // Cancels an earlier sale by its original order number, time and amount. Only the
            // reply header is parsed, and the response identifiers come from the request rather
            // than from the reply.
            response = new PosO2OResponse();
            string errInfo = string.Empty;

            string pVellavanNo = request.Req_Work.PosId.Trim();
            string pShopId = request.Req_Work.ShopId.Trim();
            string functionName = "[石基_PRIVOLIX]<撤销>";

            try
            {
                //支付方式
                request.Req_Work.AppType = "05";
                ProcPrivoLix.GetPrivoLixAppCode(ref request);
                ProcPrivoLix.GetPrivoLixOldTime(ref request);
                ProcPrivoLix.GetPrivoLixOutTradeNoOld(ref request);

                string revokeDate = System.DateTime.Now.ToString("yyyyMMddHHmmss");

                // This logged string shows ShopId where the wire carries erpCode.
                string sRetValue = "000154"
                    + " 交易代码=" + request.Req_Work.AppType
                    + " 支付类型=" + request.Req_Work.AppCode
                    + " 门店代码= " + request.Req_Work.ShopId
                    + " 操作员=" + request.Req_Work.PersonId
                    + " pos编号= " + request.Req_Work.PosId
                    + " 交易号=" + request.Req_Work.ReceiptNo
                    + " 原商户订单号 = " + request.Req_Work.OutTradeNo_Old
                    + " 原支付时间= " + request.Req_Work.OrderTime_Old
                    + " 原交易金额=" + request.Req_Work.TotalFee_Old;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "发送报文: " + sRetValue);
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, functionName + "<2.3.5> 发送报文: [" + sRetValue + " ]");

                // The store-code rule is the same as for the query and refund: with IsCloud 0, the
                // last 8 characters of MchId plus ErpCode, padded to 15.
                string erpCode = "";
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }

                #region  转换金额
                // Only the original amount is scaled for a cancel: '10.5' becomes '1050', which is
                // then padded to 12.
                if (request.ReqPrivolixBase.IsNeedTransformation == 0)
                {
                    double TotalFee_Old;
                    if (!double.TryParse(request.Req_Work.TotalFee_Old, out TotalFee_Old))
                    {
                        TotalFee_Old = 0;
                    }
                    request.Req_Work.TotalFee_Old = (TotalFee_Old * 100).ToString();
                }
                #endregion
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.PadRight(15, ' ');

                request.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo_Old.PadRight(64, ' ');
                request.Req_Work.OrderTime_Old = request.Req_Work.OrderTime_Old.PadRight(14, ' ');
                request.Req_Work.TotalFee_Old = request.Req_Work.TotalFee_Old.PadRight(12, ' ');
                // 000154 = 2 + 2 + 15 + 15 + 15 + 15 + 64 + 14 + 12 for trade code, app code,
                // store, operator, POS, receipt, original order, original time and original
                // amount.
                string dataIn = "000154"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + request.Req_Work.ReceiptNo
                                + request.Req_Work.OutTradeNo_Old
                                + request.Req_Work.OrderTime_Old
                                + request.Req_Work.TotalFee_Old;

                //接送数据
                string dataOut = "";
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 交易撤销发送:" + dataIn);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + dataIn);
                dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "撤销返回DataOut: " + dataOut);

                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                // The six-character length header is skipped, not parsed, so a non-numeric header
                // does not fail a cancel.
                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;
                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, " [V1.28 时间:2018.09.07_6] 接收数据:Code:" + privolixreturn.rspCode + "status:" + privolixreturn.status + "msg:" + privolixreturn.rspMessage);
                // An rspCode other than SUCCESS gives DEFEAT with the server's message. Any status
                // goes on and is checked at the end.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix返回失败:返回状态码为： 
                {
                    response.ReturnMsg = privolixreturn.rspMessage;
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                // No field after the header is parsed, so the logged order id, amount and merchant
                // values stay at their defaults.
                sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage
                    + " 原商户订单号=" + privolixreturn.orderId
                    + " 商户撤销请求单号=" + privolixreturn.tradeNo
                    + " 撤销金额=" + privolixreturn.payAmount
                    + " 商户名称=" + privolixreturn.merchantName
                    + " 商户编号=" + privolixreturn.merchantId
                    + " 支付类型=" + privolixreturn.payType;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);
                response.TradeState = privolixreturn.status;
                response.ReturnMsg = privolixreturn.rspMessage;
                // OutTradeNo comes from the request with the padding added above trimmed off, and
                // both other identifiers are set to '0'.
                response.OutTradeNo = request.Req_Work.OutTradeNo_Old.Trim();
                response.OutRefundNo = "0";
                response.TransactionId = "0";
                // Only status SUCCESS is a success. Anything else, INPROCESS included, falls
                // through to DEFEAT.
                if (privolixreturn.status == "SUCCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "撤销异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }



        /// <summary>
        /// This is the terminal-info upload wrapper. It logs only PosId and ShopId and writes its
        /// return entry under appQuery.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_GetTerminalInfo(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "posId=" + request.Req_Work.PosId
                + " shopid= " + request.Req_Work.ShopId;
          
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inputMsg);

            string functionName = "[石基_PRIVOLIX]<终端信息采集>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + inputMsg);

                System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
                timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_GetTerminalInfo(request, out response);
            timerWatch.Stop();
                string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
                string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Uploads terminal information for the POS and maps the reply status to a result code; the
        /// reply has no body fields to read. The order-time and order-number helpers are not
        /// called, only GetPrivoLixAppCode.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_GetTerminalInfo(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            try
            {
                string pErpCode = request.ReqPrivolixBase.ErpCode;
                string pVellavanNo = request.Req_Work.PosId.Trim();
                string pShopId = request.Req_Work.ShopId.Trim();

                string logPath = request.Req_Base.LogPath;
                string functionName = "[石基_PRIVOLIX]<终端信息采集>";
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + " 传入 [ " + PbUtil.Serialize(request) + " ]");

                //支付方式
                request.Req_Work.AppType = "22";
                ProcPrivoLix.GetPrivoLixAppCode(ref request);

                string inputMsg = "000303"
                                  + " 交易代码=" + request.Req_Work.AppType
                                  + " 支付类型=" + request.Req_Work.AppCode
                                  + " 门店代码=" + pErpCode
                                  + " 操作员=" + request.Req_Work.PersonId
                                  + " pos编号=" + request.Req_Work.PosId 
                                  + " 终端厂商名称 =" + request.Req_Work.Attach;

                CommonUtils.WriteInputLog(request.Req_Base.LogPath, appGetTerminalInfo, appGetTerminalInfo, inputMsg);

                string erpCode = "";
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }
                
                // Only PersonId and PosId are padded here. ReceiptNo is not part of this message.
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');
                // Desc is the one field here padded through CommonUtils.PadRight_GBK instead of
                // string.PadRight.
                request.Req_Work.Desc = CommonUtils.PadRight_GBK(request.Req_Work.Desc, 100, ' ');

                // 000303 = 2 + 2 + 15 + 15 + 15 + 2 + 50 + 50 + 20 + 14 + 2 + 2 + 100 + 14.
                // OrderTime_Old fills all three of the 50, 50 and 20 slots. The two timestamps
                // come from separate DateTime.Now calls and can differ by a second. A null Param2
                // or Param3 throws into the catch.
                string dataIn = "000303"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + "11"                          //输入参数的类型，指定使用哪种类型参数
                                + request.Req_Work.OrderTime_Old.PadRight(50, ' ')    
                                + request.Req_Work.OrderTime_Old.PadRight(50, ' ')
                                + request.Req_Work.OrderTime_Old.PadRight(20, ' ')
                                + System.DateTime.Now.ToString("yyyyMMddHHmmss")
                                + request.Req_Work.Param2.PadRight(2, ' ')  // pos供应商编号
                                + request.Req_Work.Param3.PadRight(2, ' ')  //终端厂商名称编号，如华为为“26”
                                +request.Req_Work.Desc    //为银联预留字段
                                + System.DateTime.Now.ToString("yyyyMMddHHmmss"); //终端信息上送时间 格式：yyyyMMddHHmmss
                //接送数据
                string dataOut = "";
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, "终端信息采集发送:" + dataIn);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + dataIn);  
                dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + dataOut);

                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // int.Parse throws on a non-numeric header, so a malformed reply ends as DEFEAT
                // through the catch.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;

                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;

                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, "接收数据:返回状态码:" + privolixreturn.rspCode + ",业务结果:" + privolixreturn.status + ",返回描述:" + privolixreturn.rspMessage);

                // A FAIL status copies the message into TradeState before the result checks.
                // ReturnMsg takes the raw message for every status.
                if (privolixreturn.status.Equals("FAIL"))
                {
                    response.TradeState = privolixreturn.rspMessage;
                }

                response.ReturnMsg = privolixreturn.rspMessage;//直接返回支付的描述信息

                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);

                #region 返回信息处理
                // Result checks: an rspCode other than SUCCESS, or a FAIL status, gives DEFEAT.
                // INPROCESS gives USER_PAYING and SUCCESS gives SUCCESS. Any other status falls
                // out of the try to DEFEAT.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix返回失败:返回状态码为： 
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix状态 失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "FAIL".Equals(privolixreturn.status))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 业务状态失败的返回: " + response.ReturnMsg);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "INPROCESS".Equals(privolixreturn.status))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 业务状态返回【报备中】: " + response.ReturnMsg);
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "SUCCESS".Equals(privolixreturn.status))
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
                #endregion
              

            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "终端信息采集异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }

        /// <summary>
        /// This is the terminal-info query wrapper. It has the same shape as the upload wrapper and
        /// also writes its return entry under appQuery.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_TerminalInfoQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            string inputMsg = "posId=" + request.Req_Work.PosId
                + " shopid= " + request.Req_Work.ShopId;

            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, inputMsg);

            string functionName = "[石基_PRIVOLIX]<查询终端信息采集>";
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath, functionName + "<2.2>处理参数:" + inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_TerminalInfoQuery(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            sRetValue = response.ReturnMsg;

            CommonUtils.WriteReturnInput(request.Req_Base.LogPath, request.Req_Work.PosId, appQuery, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Asks the server for the state of an earlier terminal-info upload. The message carries
        /// only the identifiers and a timestamp, and the reply header alone decides the result.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_TerminalInfoQuery(PosO2ORequest request, out PosO2OResponse response)
        {
            response = new PosO2OResponse();

            try
            {
                string pErpCode = request.ReqPrivolixBase.ErpCode;
                string pVellavanNo = request.Req_Work.PosId.Trim();
                string pShopId = request.Req_Work.ShopId.Trim();

                string logPath = request.Req_Base.LogPath;
                string functionName = "[石基_PRIVOLIX]<查询终端信息采集>";
                CommonUtils.WriteVELLAVANLog(1, pShopId + "_" + pVellavanNo, logPath, functionName + " 传入 [ " + PbUtil.Serialize(request) + " ]");

                //支付方式
                request.Req_Work.AppType = "23";
                ProcPrivoLix.GetPrivoLixAppCode(ref request);

                string inputMsg = "000063"
                                  + " 交易代码=" + request.Req_Work.AppType
                                  + " 支付类型=" + request.Req_Work.AppCode
                                  + " 门店代码=" + pErpCode
                                  + " 操作员=" + request.Req_Work.PersonId
                                  + " pos编号=" + request.Req_Work.PosId;

                CommonUtils.WriteInputLog(request.Req_Base.LogPath, appTerminalInfoQuery, appTerminalInfoQuery, inputMsg);

                string erpCode = "";
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    erpCode = (request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode).PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.ReqPrivolixBase.ErpCode.PadRight(15, ' ');
                }
               
                request.Req_Work.PersonId = request.Req_Work.PersonId.PadRight(15, ' ');
                request.Req_Work.PosId = request.Req_Work.PosId.PadRight(15, ' ');

                // 000063 = 2 + 2 + 15 + 15 + 15 + 14 for trade code, app code, store, operator,
                // POS and the query time.
                string dataIn = "000063"
                                + request.Req_Work.AppType
                                + request.Req_Work.AppCode
                                + erpCode
                                + request.Req_Work.PersonId
                                + request.Req_Work.PosId
                                + System.DateTime.Now.ToString("yyyyMMddHHmmss"); //查询时间 格式：yyyyMMddHHmmss
                                
                //接送数据
                string dataOut = "";
                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, "终端信息采集查询发送:" + dataIn);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, " DataIn: " + dataIn);
                dataOut = Core.submitToServer(request.ReqPrivolixBase, dataIn, request.Req_Base.LogPath, true);
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "DataOut: " + dataOut);

                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "返回数据为空");
                    response.ReturnMsg = "返回数据为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                PosO2OResponsePrivoLix_Pay_Data privolixreturn = new PosO2OResponsePrivoLix_Pay_Data();

                int offset = 0;
                int offset_tol = 0;
                int returnlen = 0;
                // int.Parse throws on a non-numeric header, so a malformed reply ends as DEFEAT
                // through the catch.
                returnlen = int.Parse(SubComment(dataOut, 0, 6, out offset).Replace(" ", ""));//数据长度

                privolixreturn.rspCode = SubComment(dataOut, 6 - offset_tol, 16, out offset).Replace(" ", "");//返回状态码
                offset_tol += offset;

                privolixreturn.status = SubComment(dataOut, 22 - offset_tol, 16, out offset).Replace(" ", "");//业务结果
                offset_tol += offset;
                privolixreturn.rspMessage = SubComment(dataOut, 38 - offset_tol, 300, out offset).Replace(" ", "");//返回描述
                offset_tol += offset;

                CommonUtils.WriteVELLAVANLog(0, pShopId + "_" + pVellavanNo, request.Req_Base.LogPath, "接收数据:返回状态码:" + privolixreturn.rspCode + ",业务结果:" + privolixreturn.status + ",返回描述:" + privolixreturn.rspMessage);

                if (privolixreturn.status.Equals("FAIL"))
                {
                    response.TradeState = privolixreturn.rspMessage;
                }

                response.ReturnMsg = privolixreturn.rspMessage;//直接返回支付的描述信息

                string sRetValue = "";
                sRetValue = " 返回状态码=" + privolixreturn.rspCode
                    + " 业务结果=" + privolixreturn.status
                    + " 返回描述=" + privolixreturn.rspMessage;

                CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 返回: " + sRetValue);

                #region 返回信息处理
                // The same status mapping as the upload applies: rspCode failure or FAIL gives
                // DEFEAT, INPROCESS gives USER_PAYING, SUCCESS gives SUCCESS, and anything else
                // gives DEFEAT.
                if (!"SUCCESS".Equals(privolixreturn.rspCode))//PrivoLix返回失败:返回状态码为： 
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix状态 失败的返回: " + privolixreturn.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "FAIL".Equals(privolixreturn.status))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 业务状态失败的返回: " + response.ReturnMsg);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "INPROCESS".Equals(privolixreturn.status))
                {
                    CommonUtils.WriteInputString(request.Req_Base.LogPath, "PrivoLix 业务状态返回【报备中】: " + response.ReturnMsg);
                    return (int)ENUM_PAY_METHOD_DETAIL.USER_PAYING;
                }

                if ("SUCCESS".Equals(privolixreturn.rspCode) && "SUCCESS".Equals(privolixreturn.status))
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
                #endregion


            }
            catch (Exception ex)
            {
                response.ReturnMsg = "异常:" + ex.Message;
                CommonUtils.WriteInputString(request.Req_Base.LogPath, "查询终端信息采集异常了： " + ex.Message);
            }

            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }
        #endregion
        #region PrivoLix自助式收银接口

        /// <summary>
        /// Cuts a field of width bytes starting at string index start, counting each character
        /// above code 128 as two bytes. It returns the characters covered and sets iCh to how many
        /// double-width characters they include. Callers subtract the running sum of iCh from fixed
        /// byte offsets to get string indexes. Example: at start 6, width 16, two double-width
        /// characters and then spaces return 14 characters with iCh 2, so the field at byte 22 is
        /// read from index 20.
        /// </summary>
        public static string SubComment(string original, int start, int width, out int iCh)
        {
            iCh = 0;
            int olen = original.Length;

            int pos = start;
            for (int i = 0; pos < olen && i < width; pos++, i++)
            {
                // A double-width character in the last byte position of the width is still taken
                // whole, so the field then covers width + 1 bytes. The loop also stops at the end
                // of the string, which gives a shorter field.
                if ((int)(original[pos]) > 128)
                {
                    i++;
                    iCh++;
                }
            }

            // len counts characters, not bytes, so it is smaller than width by iCh when the field
            // holds double-width characters. A start beyond the string's end makes Substring
            // throw, while a start exactly at the end returns an empty string.
            int len = pos - start;
            return original.Substring(start, len);
        }

        /// <summary>
        /// This is the self-service info wrapper. The log path comes from the logPath app setting
        /// rather than from the request, and the whole response object is serialized into the
        /// return log entry.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_SelfPosGetInfo(InitRequest request, out InitResponse response)
        {
            string inputMsg = "PosPay_o2o_Privolix_SelfPosGetInfo request:" + PbUtil.Serialize(request);
            String logPath = ConfigurationManager.AppSettings["logPath"];
            String sNo = request.sktno;

            CommonUtils.WriteInputLog(logPath, sNo, appInit, inputMsg);
            string functionName = "[PRIVOLIX] <GetInfo>";
            CommonUtils.WriteVELLAVANLog(1, request.sktno, logPath, functionName + "<2.2>处理参数:" + inputMsg);

            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();
            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_DoSelfPosGetInfo(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            functionName = "[PRIVOLIX] <GetInfo>";
            CommonUtils.WriteVELLAVANLog(1, request.sktno, logPath, functionName + "<2.4>response返回参数:" + PbUtil.Serialize(response));
            sRetValue = "PosPay_o2o_Privolix_SelfPosGetInfo response:" + PbUtil.Serialize(response);
            CommonUtils.WriteReturnInput(logPath, sNo, appInit, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Requests the terminal's follow-on payment parameters for the self-service flow with
        /// function flag 12. It requires rspCode and status SUCCESS, then reads the echoed
        /// identifiers and a length-prefixed parameter string from the body.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_DoSelfPosGetInfo(InitRequest request, out InitResponse response)
        {
            string PRIVOLIX_SHH = "";
            bool NEED_ENCRYPT = false;
            response = new InitResponse();
            String sNo = request.sktno;

            String logPath = ConfigurationManager.AppSettings["logPath"];

            try
            {

                //交易类型：获取终端信息
                string funFlag = "12";
                //数据长度固定98
                string len = "000098";
                // This logged text shows the unpadded request values; the channel is zero-filled
                // and the fields are padded only after it is written.
                string inputMsg = " 数据长度" + len + " 交易代码=" + funFlag + " 渠道编码=" + request.channelId + " 门店编号=" + request.shopId + " pos编号=" + request.sktno + " 请求流水号=" + request.outTradeNo + " 授权码=" + request.authCode;

                CommonUtils.WriteInputString(logPath, "发送报文: " + inputMsg);

                //第一级渠道是2位长度，需要补齐
                request.channelId = request.channelId.PadLeft(2, '0');
               
                //查询订单的门店和request.ShopId一致
                string erpCode = "";
                // channelId has just been zero-filled on the left to two characters, so '5'
                // becomes '05'. PRIVOLIX_SHH is read here for the prefix rule below. A missing key
                // with NEED_ENCRYPT on makes Substring throw, and the method returns DEFEAT.
                PRIVOLIX_SHH = ConfigurationManager.AppSettings["PRIVOLIX_SHH"];

                try
                {
                    // A missing NEED_ENCRYPT key makes Equals throw, and the catch turns that into
                    // false, so the plain store code is used.
                    NEED_ENCRYPT = ConfigurationManager.AppSettings["NEED_ENCRYPT"].Equals("Y");
                }
                catch (System.Exception)
                {
                    NEED_ENCRYPT = false;
                }
                // With NEED_ENCRYPT set to "Y", the store code is prefixed with the last 8
                // characters of PRIVOLIX_SHH.
                if (NEED_ENCRYPT)
                {
                    erpCode = (PRIVOLIX_SHH.Substring(PRIVOLIX_SHH.Length - 8, 8) + request.shopId);
                    erpCode = erpCode.PadRight(15, ' ');
                }
                else
                {
                    erpCode = request.shopId.PadRight(15, ' ');
                }

                // The widths are sktno 15, outTradeNo 32 and authCode 32. With the fixed header,
                // 000098 = 2 + 2 + 15 + 15 + 32 + 32 for function flag, channel, store, terminal,
                // request number and auth code.
                sNo = request.sktno.PadRight(15, ' ');
                request.outTradeNo = request.outTradeNo.PadRight(32, ' ');
                request.authCode = request.authCode.PadRight(32, ' ');

                // sNo now holds the padded terminal number for the wire; the log calls still use
                // the unpadded request.sktno.
                string dataIn = len + funFlag + request.channelId + erpCode + sNo + request.outTradeNo + request.authCode;
                CommonUtils.WriteVELLAVANLog(0, request.sktno, logPath, " [V1.0 时间:2020.12.01] 发送数据:" + dataIn);

                string dataOut = "";

                // This uses the submitToServer overload that takes no ReqPrivolixBase.
                dataOut = Core.submitToServer(dataIn, logPath, true);

                CommonUtils.WriteInputString(logPath, "DataOut: " + dataOut);

                CommonUtils.WriteVELLAVANLog(0, request.sktno, logPath, " [V1.0 时间:2020.12.01] 接收数据:" + dataOut);
                if (dataOut == null || dataOut.Equals(""))
                {
                    CommonUtils.WriteInputString(logPath, "返回数据为空");
                    response.rspCode = "FAIL";
                    response.rspMessage = "返回结果为空";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                // offset is the running double-width count in this method and offsetcount the
                // per-field count, the reverse of the POS methods' naming. The header fields sit
                // at 6, 22 and 38, as in every other reply.
                int offsetcount = 0;
                int offset = 0;
                response.rspCode = SubComment(dataOut, 6 - offset, 16, out offsetcount).Replace(" ", "");//返回状态码
                offset += offsetcount;
                response.status = SubComment(dataOut, 22 - offset, 16, out offsetcount).Replace(" ", "");//业务结果
                offset += offsetcount;
                response.rspMessage = SubComment(dataOut, 38 - offset, 300, out offsetcount).Replace(" ", "");//返回描述
                offset += offsetcount;
                CommonUtils.WriteVELLAVANLog(0, request.sktno, logPath, " [V1.28 时间:2018.11.14] 接收数据:返回状态码:" + response.rspCode + ",业务结果:" + response.status + ",返回描述:" + response.rspMessage);

                // Both rspCode and status must be SUCCESS before the body is read. Otherwise the
                // result is DEFEAT, with the server's header fields left in the response.
                if (!"SUCCESS".Equals(response.rspCode))//PrivoLix接口返回失败:返回状态码为： 
                {
                    CommonUtils.WriteInputString(logPath, "PrivoLix 返回失败:状态码为： " + response.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }

                if (!"SUCCESS".Equals(response.status))//PrivoLix接口返回和响应状态码：不是成功 
                {
                    CommonUtils.WriteInputString(logPath, "PrivoLix 返回失败，业务结果: " + response.rspCode);
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                CommonUtils.WriteVELLAVANLog(0, request.sktno, logPath, " [V1.28 时间:2018.11.14] 接收数据:" + dataOut);

                // Body layout: shopId at 338 (15), sktno at 353 (15), channelId at 368 (2) and
                // outTradeNo at 370 (32). Then comes a six-digit length at 402 and payParms of
                // that many bytes at 408. Example: a length of '000120' reads 120 bytes of
                // parameters.
                response.shopId = SubComment(dataOut, 338 - offset, 15, out offsetcount).Replace(" ", "");//门店编号
                offset += offsetcount;
                response.sktno = SubComment(dataOut, 338+15 - offset, 15, out offsetcount).Replace(" ", "");//终端编号
                offset += offsetcount;
                response.channelId = SubComment(dataOut, 338+30 - offset, 2, out offsetcount).Replace(" ", "");//渠道编号
                offset += offsetcount;
                response.outTradeNo = SubComment(dataOut, 338+32 - offset, 32, out offsetcount).Replace(" ", "");//请求流水号
                offset += offsetcount;

                // This length is parsed with int.Parse, so a non-numeric value throws into the
                // catch, and the result is DEFEAT with the exception text in rspMessage.
                int returnlen = int.Parse(SubComment(dataOut, 402 - offset, 6, out offsetcount).Replace(" ", ""));//返回数据长度
                offset += offsetcount;
               
                CommonUtils.WriteInputString(logPath, "PrivoLix 刷脸取到的长度: " + returnlen);
                CommonUtils.WriteInputString(logPath, "count_tol: " + offset + ",count_tmp:" + offsetcount);

                // payParms has every space removed, so spaces inside the parameter string are lost
                // as well.
                response.payParms = SubComment(dataOut, 408 - offset, returnlen, out offsetcount).Replace(" ", "");//后续业务参数
                offset += offsetcount;

                CommonUtils.WriteInputString(logPath, "PrivoLix 刷脸取到的长度: " + returnlen);
                CommonUtils.WriteInputString(logPath, "count_tol: " + offset + ",count_tmp:" + offsetcount);


                String sRetValue = "";
                sRetValue = " 返回状态码=" + response.rspCode
                    + " 业务结果=" + response.status
                    + " 返回描述=" + response.rspMessage
                    + " 门店编号=" + response.shopId
                    + " 终端编号=" + response.sktno
                    + " 渠道编号=" + response.channelId
                    + " 请求流水号=" + response.outTradeNo
                    + " 业务参数=" + response.payParms;

                CommonUtils.WriteInputString(logPath, "PrivoLix 初始化返回: " + sRetValue);
                // status was already checked, so a clean parse returns SUCCESS here; the DEFEAT
                // below is reached only through the catch.
                if (response.status == "SUCCESS")
                {
                    return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                response.rspMessage = "PrivoLix 初始化异常:" + ex.Message;
                CommonUtils.WriteVELLAVANLog(0, request.sktno, logPath, " [V1.28 时间:2018.11.14] 异常:" + ex.Message);
            }
            return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
        }
        /// <summary>
        /// Starts a face-payment session and logs it under request.logPath. Both keys are cleared
        /// before the request is logged and passed on, so they never appear in the log, and the
        /// inner method always loads them from the FaceInitPublicKey and FaceInitPrivateKey
        /// settings.
        /// </summary>
        public static int PosPay_o2o_PrivoLix_Face_Init(FaceInitRequest request, ref  FaceInitResponse response)
        {
            request.privateKey = "";
            request.publicKey = "";
            string inputMsg = "PosPay_o2o_PrivoLix_Face_Init request:" + PbUtil.Serialize(request);

            String logPath = ConfigurationManager.AppSettings["logPath"];
            String sNo = request.sktno;
            CommonUtils.WriteInputLog(request.logPath, request.sktno, appInitFace, inputMsg);

            string functionNmae = "[支付宝2] <InitFace>";
            CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.2>处理参数:" + inputMsg);


            System.Diagnostics.Stopwatch timerWatch = new System.Diagnostics.Stopwatch();

            timerWatch.Start();
            int result = DoPosPay_o2o_PrivoLix_DoInitFace(request, out response);
            timerWatch.Stop();
            string sRunTime = timerWatch.ElapsedMilliseconds.ToString() + "ms";
            string sRetValue = "";
            functionNmae = "[支付宝2] <face>";
            CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.4>response返回参数:" + PbUtil.Serialize(response));
            sRetValue = "PosPay_o2o_PrivoLix_Face_Init response:" + PbUtil.Serialize(response);
            CommonUtils.WriteReturnInput(request.logPath, request.sktno, appInitFace, sRunTime, result, sRetValue);

            return result;
        }

        /// <summary>
        /// Calls the Alipay face-payment initialize API with metaInfo as the business content and
        /// returns the SDK result text in response.result. Empty appId, partnerId, keys and
        /// appAuthToken are filled from app settings. An empty metaInfo returns -1 with Code '-1'
        /// before any network call.
        /// </summary>
        private static int DoPosPay_o2o_PrivoLix_DoInitFace(FaceInitRequest request, out  FaceInitResponse response)
        {

            response = new FaceInitResponse();
            // The gateway address is fixed here; neither the request nor the settings can change
            // it.
            string gatewayUrl = "https://openapi.alipay.com/gateway.do";
            if (string.IsNullOrEmpty(request.appId))
            {
                request.appId = System.Configuration.ConfigurationManager.AppSettings["FaceInitAppid"];
            }


            if (string.IsNullOrEmpty(request.partnerId))
            {
                request.partnerId = System.Configuration.ConfigurationManager.AppSettings["FaceInitPartnerId"];
            }

            if (string.IsNullOrEmpty(request.publicKey))
            {
                request.publicKey = System.Configuration.ConfigurationManager.AppSettings["FaceInitPublicKey"];
            }
            if (string.IsNullOrEmpty(request.privateKey))
            {
                request.privateKey = System.Configuration.ConfigurationManager.AppSettings["FaceInitPrivateKey"];
            }
            if (string.IsNullOrEmpty(request.appAuthToken))
            {
                request.appAuthToken = System.Configuration.ConfigurationManager.AppSettings["FaceInitAppAuthToken"];
            }
            // The empty-metaInfo check returns the plain number -1 rather than an enum value, with
            // Code '-1' and the error text in Msg.
            if (string.IsNullOrEmpty(request.metaInfo))
            {
                response.Code = "-1";
                response.Msg = "参数metaInfo不能为空";
                response.result = "";
                return -1;
            }
            CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, "进入刷脸初始化，换原来的sdk");

            // signType defaults to RSA2 when the request leaves it empty.
            if (string.IsNullOrEmpty(request.signType))
            {
                request.signType = "RSA2";
            }

            string functionNmae = "[支付宝2] <DoPosPay_o2o_PrivoLix_DoInitFace>";
            CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.3>处理参数: appId=" + request.appId
                + " partnerId=" + request.partnerId
                + " signType=" + request.signType
                + " metaInfo=" + request.metaInfo);

            try
            {
                bool bUseUtf8Cs = true;                                 // 使用UTF-8编码
                // The client gets the fixed gateway, appId, private key, JSON format, version 1.0,
                // signType, public key and UTF-8 charset, in the order the SDK constructor takes
                // them.
                Aop.Api.IAopClient client = new Aop.Api.DefaultAopClient(gatewayUrl, request.appId, request.privateKey, "JSON", "1.0", request.signType, request.publicKey, "UTF-8", bUseUtf8Cs);
                ZolozAuthenticationCustomerSmilepayInitializeResponse reply = FaceInitial(client, request.metaInfo, request.appAuthToken);
                functionNmae = "[支付宝2] <face>";
                CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.3>返回参数:" + PbUtil.Serialize(reply));
                // An error reported by the SDK returns DEFEAT. Msg is Msg alone when SubMsg is the
                // empty string, and otherwise Msg and SubMsg joined by a comma.
                if (reply.IsError)// 调用失败
                {
                    response.Msg = reply.SubMsg == "" ? reply.Msg : reply.Msg + "," + reply.SubMsg;
                    response.Code = "-1";
                    response.result = "";
                    return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
                }
                // On success with a non-null Result, result holds its text, Code is '0' and Msg is
                // empty.
                if (!reply.IsError && reply.Result != null)// 调用成功
                {
                    response.result = reply.Result.ToString();
                    response.Code = "0";
                    response.Msg = "";
                }
                functionNmae = "[支付宝2] <face>";
                CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.3>response.result返回参数:" + response.result.ToString());
            }
            catch (System.Exception ex)
            {
                // Any exception here, including failures raised inside the SDK, returns DEFEAT
                // with a fixed message; the exception text goes only to the log.
                functionNmae = "[支付宝2] <face>";
                CommonUtils.WriteVELLAVANLog(1, request.sktno, request.logPath, functionNmae + "<2.3>response.result返回参数异常:" + ex.Message);
                response.Code = "-1";
                response.Msg = "支付宝返回参数异常";
                response.result = "";
                return (int)ENUM_PAY_METHOD_DETAIL.DEFEAT;
            }

           
            return (int)ENUM_PAY_METHOD_DETAIL.SUCCESS;
        }
        //把metainfo参数   调用支付宝方法与支付宝交互，返回response.result。
        private static ZolozAuthenticationCustomerSmilepayInitializeResponse FaceInitial(Aop.Api.IAopClient client, string biz_content, string appAuthToken)
        {
            // metaInfo is passed through unchanged as BizContent, and no other business parameters
            // are set on the request.
            ZolozAuthenticationCustomerSmilepayInitializeRequest request = new ZolozAuthenticationCustomerSmilepayInitializeRequest();
            request.BizContent = biz_content;
            Dictionary<string, string> formData = (Dictionary<string, string>)request.GetParameters();
            // Executes the request with an empty second argument and appAuthToken as the third,
            // and returns the SDK's response object as it is for the caller to check IsError and
            // Result.
            ZolozAuthenticationCustomerSmilepayInitializeResponse response = client.Execute(request, "", appAuthToken);
            return response;
        }

        #endregion
    }
}
