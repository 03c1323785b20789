/*
 * Takes an in-store mobile payment request, runs it through configuration checks, and hands it to
 * exactly one provider handler chosen by AppCode. It offers two entry points. Both resolve the log
 * path, check and then load the base settings into the request, log the input, and optionally
 * rewrite ZFB, ZFB2 and WX into the PRIVOLIX code with a Channel after checking the buyer-code
 * prefix. PosPay_o2o returns the provider's PosO2OResponse as is, and for PRIVOLIX follows an
 * empty-reply failure with a single SALEQUERY keyed on the sale's trade number.
 * PosPay_o2o_WebServer instead converts the result into PosO2OResponse2 with AssignResponse
 * followed by ProcReturnCode. The rewrite changes fields on the request object itself, so every
 * later step sees the rewritten AppCode, Channel and AppType rather than what the caller sent.
 */
using System;
using PosProcLibrary.Data;
using System.Diagnostics;
using System.ServiceModel;
using PosProcLibrary.Utils;
using PosProcLibrary.Proc.WEIFT;
using PosProcLibrary.Proc.ZHZFPT;
using PosProcLibrary.Proc.SQB;
using PosProcLibrary.Proc.HYWK;
using PosProcLibrary.Proc.PRIVOLIX;
namespace PosProcLibrary.Proc
{
    /// <summary>
    /// Entry point for in-store mobile payments. It validates configuration, optionally folds plain
    /// wallet codes into the common PRIVOLIX channel, then dispatches on AppCode to one provider. It
    /// returns the provider's code, or -1 for any failure detected here.
    /// </summary>
    public class O2OSaleProc
    {
        /// <summary>
        /// The caller receives response as the provider filled it. On early failures only
        /// TradeState and/or ReturnMsg are set on a fresh object.
        /// </summary>
        public static int PosPay_o2o(PosO2ORequest request, out PosO2OResponse response)
        {
            // The out parameter must be assigned before any return, and the log-path failure just
            // below needs an object to write its messages into.
            response = new PosO2OResponse();
            // Holds only the short summary line for WriteInputLog; the full request is serialized
            // separately further down.
            string input_str = "";

            // The log path is resolved first because every later step writes to it. Without a path
            // there is nowhere to record the request, so the call stops before any validation.
            BasePrivoLix.GetPrivoLixLothPath(ref request);
            // An empty or null LogPath after the lookup ends the call with -1, and the same text
            // goes into both TradeState and ReturnMsg.
            if (string.IsNullOrEmpty(request.Req_Base.LogPath))
            {
                response.TradeState = "请先配置PRIVOLIX日志路径";
                response.ReturnMsg = "请先配置PRIVOLIX日志路径";
                return -1;
            }

            // CheckPrivoLixBaseInfo replaces response through its out parameter. From here on, the
            // object built at the top is no longer the one returned.
            if (BasePrivoLix.CheckPrivoLixBaseInfo(ref request, out response) == -1)
            {
                // Nothing is logged for this rejection, and the caller sees only the response the
                // check filled in.
                return -1;
            }
            // Built from the fields as sent, before any rewrite. For example, "PosId=01 AppCode=wx
            // AppType=SALE" keeps the lower-case code the caller used.
            input_str = "PosId=" + request.Req_Work.PosId + " AppCode=" + request.Req_Work.AppCode
               + " AppType=" + request.Req_Work.AppType; 
            // Takes AppType as its own argument besides the summary, so the input log can be kept
            // apart per request type.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath,
                 request.Req_Work.PosId, request.Req_Work.AppType, input_str);

            // Base info is loaded after the input log line. The line written just before it
            // therefore shows the request exactly as the caller sent it.
            BasePrivoLix.GetPrivoLixBaseInfo(ref request);

         
            // Serialized after GetPrivoLixBaseInfo, so this level-0 line contains the loaded
            // settings but still shows the untransformed AppCode and AppType.
            string strJson = PbUtil.Serialize(request);
            CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath,
                " [V1.28 时间:2020.05.20_1] " +
                "输入数据:" + strJson);

            // When IsNeedTransformation is 0, ZFB, ZFB2 and WX are rewritten to AppCode "PRIVOLIX"
            // with a Channel. The dispatch below then routes them to the PRIVOLIX branch, never to
            // their own provider branches. With any other value, the original codes reach their
            // own branches.
            if (request.ReqPrivolixBase.IsNeedTransformation == 0)
            {

                // The comparison ignores case for the code check, but AppCode is overwritten below
                // with the upper-case "PRIVOLIX" in either case.
                if (request.Req_Work.AppCode.ToUpper() == "ZFB" || request.Req_Work.AppCode.ToUpper() == "ZFB2")
                {
                    // Logged before Channel is set and before AppCode is overwritten, so this line
                    // is the only record of which Alipay code came in.
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "<1>测试传入的支付类型:" + request.Req_Work.AppCode);
                    // ZFB and ZFB2 get different channel values. The distinction between the two
                    // Alipay entry codes survives the rewrite only through Channel.
                    if (request.Req_Work.AppCode.ToUpper() == "ZFB")
                        request.Req_Work.Channel = "0701";
                    else
                        request.Req_Work.Channel = "07";
                    // Records the channel just picked, which is all that tells ZFB apart from ZFB2
                    // once AppCode is rewritten.
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "<1>测试传入的渠道号:" + request.Req_Work.Channel);
                    // The overwrite has to come after the channel choice, because that choice
                    // reads the original AppCode.
                    request.Req_Work.AppCode = "PRIVOLIX";
                    // The payment-code prefix check runs only when IsWxZfb is 0 and the code has
                    // at least three characters. Empty or very short codes pass through unchecked.
                    // A code whose two leading characters are not digits is refused like any other
                    // code outside the range.
                    if (request.ReqPrivolixBase.IsWxZfb == 0 && !string.IsNullOrEmpty(request.Req_Work.BuyerCode) && request.Req_Work.BuyerCode.Length > 2)
                    {
                        // Filled only through TryParse; a failed parse leaves it 0, but the
                        // negated TryParse already rejects that case.
                        int bcode;
                        // Alipay codes are accepted only with a two-digit prefix from 25 to 30
                        // inclusive. For example, "28..." passes and "13..." is rejected here.
                        if (!int.TryParse(request.Req_Work.BuyerCode.Substring(0, 2), out bcode) || bcode < 25 || bcode > 30)
                        {
                            // Only these two fields are overwritten, and every other field keeps
                            // what CheckPrivoLixBaseInfo left in the response.
                            response.TradeState = "请输入正确的支付宝付款码";
                            response.ReturnMsg = "请输入正确的支付宝付款码";
                            return -1;
                        }
                    }
                }
                else if(request.Req_Work.AppCode.ToUpper() == "WX")
                {
                    // No incoming-code or channel log lines are written for WX, unlike the Alipay
                    // branch above.
                    request.Req_Work.AppCode = "PRIVOLIX";
                    request.Req_Work.Channel = "06";
                    // Same guard as the Alipay branch: the check is skipped when IsWxZfb is not 0,
                    // the code is empty, or it has two characters or fewer.
                    if (request.ReqPrivolixBase.IsWxZfb == 0 && !string.IsNullOrEmpty(request.Req_Work.BuyerCode) && request.Req_Work.BuyerCode.Length > 2)
                    {
                        int bcode;
                        // WeChat codes are accepted only with a two-digit prefix from 10 to 15
                        // inclusive. For example, "13..." passes and "28..." is rejected here.
                        if (!int.TryParse(request.Req_Work.BuyerCode.Substring(0, 2), out bcode) || bcode < 10 || bcode > 15)
                        {
                            // Rejected codes never reach any provider, and the call returns -1
                            // with the response from the base-info check carrying this message.
                            response.TradeState = "请输入正确的微信付款码";
                            response.ReturnMsg = "请输入正确的微信付款码";
                            return -1;
                        }
                    }
                }

                // This applies only inside the transformation block. Non-transformed requests keep
                // QUERY as sent.
                if (request.Req_Work.AppType.ToUpper() == "QUERY")
                {
                    // The test ignores case and runs for any AppCode while transformation is on,
                    // not only the three rewritten ones. For example, "query" sent with SQB also
                    // becomes "SALEQUERY".
                    request.Req_Work.AppType = "SALEQUERY"; //privolix类型中,QUERY 与SALEQUERY是相同的
                }
            }
            // retcode starts at -1 so that any branch that fails to set it still reports failure.
            int retcode = -1;
            // Reached only when IsNeedTransformation is not 0, since otherwise ZFB has already
            // become PRIVOLIX. Each branch compares the upper-cased code, so "stzfb" still matches
            // STZFB.
            if (request.Req_Work.AppCode.ToUpper() == "ZFB")
            {
                // strJson is reused as the branch label for the start line and is then overwritten
                // with label, return code and serialized response.
                strJson = "[支付宝1]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The provider's out parameter replaces response completely, so nothing set
                // earlier in this method survives the call.
                retcode = O2OSaleProc_zfb.PosPay_o2o_zfb(request, out response);

                // Serialized after the call, so the finish line records exactly what the caller
                // will receive.
                strJson = "[支付宝1] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);

            }
            else if (request.Req_Work.AppCode.ToUpper() == "WX")
            {
                // Like ZFB, reachable only while transformation is off.
                strJson = "[微信]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                retcode = O2OSaleProc_wx.PosPay_o2o_wx(request, out response);

                strJson = "[微信] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "LPQ")
            {
                // LPQ is never touched by the rewrite, so it reaches this branch in either mode.
                strJson = "[礼品券]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                retcode = O2OSaleProc_lpq.PosPay_o2o_lpq(request, out response);

                strJson = "[礼品券] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "STZFB")
            {
                // STZFB and STWX stop before calling the provider once Config.End_dateTime has
                // passed. This is compared against local machine time.
                if (DateTime.Now > Config.End_dateTime)
                {
                    // Only ReturnMsg is set, and TradeState keeps what the base-info check
                    // returned. No log line is written before the -1.
                    response.ReturnMsg = "接口已经到期";
                    return -1;
                }

                strJson = "[商通支付宝]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Reached only while the local clock is at or before Config.End_dateTime.
                retcode = O2OSaleProc_zfb_st.PosPay_o2o_zfb_st(request, out response);

                strJson = "[商通支付宝] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "STWX")
            {
                // Same expiry gate as STZFB, read from the same Config value.
                if (DateTime.Now > Config.End_dateTime)
                {
                    response.ReturnMsg = "接口已经到期";
                    return -1;
                }

                strJson = "[商通微信]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                retcode = O2OSaleProc_wx_st.PosPay_o2o_wx_st(request, out response);

                strJson = "[商通微信] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "ZFB2")
            {
              // Only ZFB2 and PRIVOLIX time the provider call. The elapsed milliseconds go into a
              // separate level-3 log line.
              Stopwatch  tSwCanshu = new Stopwatch();
                // Started before the start log line is written, so the measured time also covers
                // that write.
                tSwCanshu.Start();
               

                strJson = "[支付宝2]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                retcode = O2OSaleProc_zfb_v2.PosPay_o2o_zfb_v2(request, out response);


                // Stopped right after the provider returns, before the finish line is serialized,
                // so that work is not in the figure.
                tSwCanshu.Stop();
                // ElapsedMilliseconds is whole milliseconds, so a call of 1.5 seconds is shown as
                // "1500ms".
                string spendHours = tSwCanshu.ElapsedMilliseconds.ToString() + "ms";
                strJson = "[支付宝2] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
                // The timing line trims PosId, while the start and finish lines above pass it
                // untrimmed.
                CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                         "处理需要的时间:" + spendHours + "<2.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "WEIFT")
            {
                strJson = "[威富通]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The WEIFT provider gets the request exactly as loaded, with no rewrite.
                retcode = O2OSaleProc_WEIFT.PosPay_o2o_WEIFT(request, out response);

                strJson = "[威富通] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "ZHZFPT")
            {
                strJson = "[ZHZFPT]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Handled only by this entry point; the web-service variant has no ZHZFPT branch.
                retcode = O2OSaleProc_ZHZFPT.PosPay_o2o_ZHZFPT(request, out response);

                strJson = "[ZHZFPT] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "SQB")
            {
                strJson = "[收钱吧]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                retcode = O2OSaleProc_SQB_v2.PosPay_o2o_SQB(request, out response);

                // Appends to the label instead of retyping it, giving the same "label 返回[code]
                // 输出:json" shape as the other branches.
                strJson = strJson + " 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "HYWKWX")
            {
                strJson = "[汇元网科_微信_HYWKWX]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The HYWKWX provider is called with the request unchanged, like the other
                // non-rewritten codes.
                retcode = O2OSaleProc_HYWK_WX.PosPay_o2o_wx(request, out response);
                strJson = "[汇元网科_微信_HYWKWX] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "HYWKZFB")
            {
                strJson = "[汇元网科_支付宝HYWKZFB]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The method name ends in _v2, but it is reached only through the HYWKZFB code.
                retcode = O2OSaleProc_HYWK_Alipay.PosPay_o2o_zfb_v2(request, out response);
                strJson = "[汇元网科_微信_HYWKWX] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "WOPAY")
            { // 联通沃支付
                // WOPAY and YZF3 are dispatched without the start and finish log lines the other
                // branches write.
                retcode = O2OSaleProc_Wopay.PosPay_o2o_Wopay(request, out response);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "PRIVOLIX")
            {
                // The full serialized request is logged before the call, so the log shows the
                // transformed AppCode and Channel actually sent.
                Stopwatch Sw_Canshu = new Stopwatch();
                // Started before the request is serialized for the start line, so the elapsed time
                // includes that serialization.
                Sw_Canshu.Start();
                strJson = "[privolix微信支付宝]";
                // This start line carries the whole serialized request, not just the label, and it
                // is written at level 3 rather than level 1.
                CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson+":入参请求："+PbUtil.Serialize(request));
                // Both rewritten wallet codes and callers that send PRIVOLIX directly arrive here,
                // and Channel tells the provider which wallet is meant.
                retcode = O2OSaleProc_PrivoLix.PosPay_o2o_PrivoLix(request, out response);

                Sw_Canshu.Stop();
                // Kept in its own variable, because the retry below reuses it for the query's
                // timing.
                string spendHours = Sw_Canshu.ElapsedMilliseconds.ToString() + "ms";
                strJson = "[privolix微信支付宝] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);

                // Written before the retry decision, so a failed sale is always logged even if a
                // query follows.
                CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                        "20200520处理需要的时间:" + spendHours + "<2.1>" + strJson);

                //根据业务要求添加轮询服务
               if (retcode == -1&&!string.IsNullOrEmpty(response.TradeState) && response.TradeState.Equals("返回数据为空"))
                {
                    // Reached only when retcode is -1 and TradeState equals this exact empty-reply
                    // text, and every other failure is returned unchanged. Exactly one query is
                    // made, whatever its result.
                    CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                   "20211218接收异常发起轮询");
                    // The query is built fresh rather than by reusing the sale request, so it
                    // carries no amount or buyer code. Only shop, POS, operator, Param1, log path
                    // and provider settings are copied across.
                    PosO2ORequest re = new PosO2ORequest();
                    // Req_Work and Req_Base are then written through directly, so this code relies
                    // on the PosO2ORequest constructor to have created them.
                    re.ReqPrivolixBase = new PosPrivoLixBase();
                    // The first reply is discarded here, so only the query's outcome reaches the
                    // caller and the log that follows.
                    response = new PosO2OResponse();
                    // Fixed regardless of what the sale was sent as, so even a sale that came in
                    // as WX is followed up through the PRIVOLIX query path.
                    re.Req_Work.AppCode = "PRIVOLIX";
                    re.Req_Work.AppType = "SALEQUERY";
                    // Shop, POS and operator are copied so the query is made under the same
                    // identity as the sale.
                    re.Req_Work.ShopId = request.Req_Work.ShopId;
                    re.Req_Work.PosId = request.Req_Work.PosId;
                    re.Req_Work.PersonId = request.Req_Work.PersonId;
                    // The query finds the earlier sale by its trade number. The sale's OutTradeNo
                    // must therefore go into OutTradeNo_Old here, not into OutTradeNo.
                    re.Req_Work.OutTradeNo_Old = request.Req_Work.OutTradeNo;
                    // Param1 is passed across unchanged, and the query carries nothing else from
                    // the sale's Req_Work besides these fields.
                    re.Req_Work.Param1 = request.Req_Work.Param1;
                    // Keeps the query's log lines in the same directory as the sale's.
                    re.Req_Base.LogPath = request.Req_Base.LogPath;
                    // This replaces the empty PosPrivoLixBase created a few lines above. The query
                    // therefore shares the very settings object loaded for the sale.
                    re.ReqPrivolixBase = request.ReqPrivolixBase;
                    // A separate stopwatch, so the query's time is reported apart from the sale's.
                    Stopwatch Sw_Canshunew = new Stopwatch();
                    Sw_Canshunew.Start();
                    strJson = "[privolix微信支付宝]";
                    CommonUtils.WriteVELLAVANLog(3, re.Req_Work.PosId.Trim(), re.Req_Base.LogPath,
                        "开始处理:<1.1>" + strJson + ":入参请求：" + PbUtil.Serialize(re));
                    // Overwrites both retcode and response, so the value returned below reflects
                    // the query, not the sale.
                    retcode = O2OSaleProc_PrivoLix.PosPay_o2o_PrivoLix(re, out response);
                    Sw_Canshunew.Stop();
                    spendHours = Sw_Canshunew.ElapsedMilliseconds.ToString() + "ms";
                    strJson = "[privolix微信支付宝] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                    // Logged under the original request's PosId and path, which are the same
                    // values copied into the query.
                    CommonUtils.WriteVELLAVANLog(3, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                            "服务轮询处理需要的时间:" + spendHours + "<2.1>" + strJson);
                }
            }
            else if (request.Req_Work.AppCode.ToUpper() == "PRIVOLIX_MELNOFEN")
            {
                // The rewrite never produces this code, so the branch runs only when the caller
                // sends PRIVOLIX_MELNOFEN itself.
                strJson = "[privolix银石云端支付]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);
                // No timing or retry here, unlike the plain PRIVOLIX branch.
                retcode = O2OSaleProc_PrivoLix_MELNOFEN.PosPay_o2o_PrivoLix_MELNOFEN(request, out response);
                strJson = "[privolix银石云端支付] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "YIZF")
            {
                strJson = "[翼支付]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // YIZF has branches in both entry points and is logged the same way in each.
                retcode = O2OSaleProc_YIZF.PosPay_o2o_YIZF(request, out response);

                strJson = "[翼支付] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "YZF3")
            {
                // Dispatched with no log lines, like WOPAY, so only the provider's own logging
                // records this call.
                retcode = O2OSaleProc_BestPay3.PosPay_o2o_BestPay3(request, out response);
            }
            else // 不支持的类型
            {
                // Any code with no branch lands here, for example "UNIONPAY". The response is the
                // one from the base-info check, with only ReturnMsg replaced.
                retcode = -1;
                response.ReturnMsg = "接口类型[AppCode]错误";

                strJson = "[不支持的类型] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }

            // This is the provider's code, the query's code after a PRIVOLIX retry, or -1 from the
            // unsupported branch.
            return retcode;
        }

        

        /// <summary>
        /// Web-service variant of PosPay_o2o. It follows the same validation and dispatch, but
        /// converts the internal PosO2OResponse into PosO2OResponse2 through AssignResponse and
        /// ProcReturnCode before returning.
        /// </summary>
        public static int PosPay_o2o_WebServer(PosO2ORequest request, out PosO2OResponse2 outResponse)
        {
            // Satisfies the out rule for the returns that come before any conversion.
            outResponse = new PosO2OResponse2();
            // The internal response is kept separate from outResponse. Only the conversion at the
            // end, or at the code-check rejections, copies it across.
            PosO2OResponse response = new PosO2OResponse();

            // Declared before the checks because the code-prefix rejections pass it to
            // AssignResponse while it still holds -1.
            int retcode = -1;
            // Filled from the request before the path lookup and written to the input log only
            // after GetPrivoLixBaseInfo, the reverse of the order in PosPay_o2o.
            string input_str = "";
            // Here the base-info check runs before the log path is resolved, the reverse of
            // PosPay_o2o.
            if (BasePrivoLix.CheckPrivoLixBaseInfo(ref request, out response) == -1)
            {
                // Returns before any logging, since the log path has not been looked up yet.
                return -1;
            }
            input_str = "PosId=" + request.Req_Work.PosId + " AppCode=" + request.Req_Work.AppCode
             + " AppType=" + request.Req_Work.AppType;
            // Runs after the base-info check here, so a failing check in this variant is never
            // logged.
            BasePrivoLix.GetPrivoLixLothPath(ref request);
            if (string.IsNullOrEmpty(request.Req_Base.LogPath))
            {
                // These messages go only into the internal response, which this return does not
                // convert.
                response.TradeState = "请先配置PRIVOLIX日志路径";
                response.ReturnMsg = "请先配置PRIVOLIX日志路径";
                return -1;
            }

            // Loads the settings before the input log is written, unlike PosPay_o2o, which writes
            // first and loads afterwards.
            BasePrivoLix.GetPrivoLixBaseInfo(ref request);
            CommonUtils.WriteInputLog(request.Req_Base.LogPath,
                 request.Req_Work.PosId, request.Req_Work.AppType, input_str);
            string strJson = PbUtil.Serialize(request);
            // Serialized after loading, so this line shows the loaded settings alongside the
            // untransformed codes.
            CommonUtils.WriteVELLAVANLog(0, request.Req_Work.PosId, request.Req_Base.LogPath,
                " 支付函数[WebServer入口] [V1.28 时间:2018.08.19_1]  " +
                "输入数据:" + strJson);
            // Same rewrite rules as PosPay_o2o, including the 25 to 30 and 10 to 15 prefix ranges.
            // Only the handling of short buyer codes and the way rejections are returned differ.
            if (request.ReqPrivolixBase.IsNeedTransformation == 0)
            {
                if (request.Req_Work.AppCode.ToUpper() == "ZFB" || request.Req_Work.AppCode.ToUpper() == "ZFB2")
                {
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                     "<1>测试传入的支付类型:" + request.Req_Work.AppCode);
                    if (request.Req_Work.AppCode.ToUpper() == "ZFB")
                        request.Req_Work.Channel = "0701";
                    else
                        request.Req_Work.Channel = "07";
                    CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                                             "<1>测试传入的渠道号:" + request.Req_Work.Channel);
                    // Overwritten after the channel choice because that choice reads the original
                    // code.
                    request.Req_Work.AppCode = "PRIVOLIX";
                    // Unlike PosPay_o2o, a non-empty code of two characters or fewer is rejected
                    // outright rather than let through.
                    if (request.ReqPrivolixBase.IsWxZfb == 0 && !string.IsNullOrEmpty(request.Req_Work.BuyerCode))
                    {
                        if (request.Req_Work.BuyerCode.Length > 2)
                        {
                            int bcode;
                            // Same range as PosPay_o2o: "30..." passes, while "31..." or "ab..."
                            // is refused.
                            if (!int.TryParse(request.Req_Work.BuyerCode.Substring(0, 2), out bcode) || bcode < 25 || bcode > 30)
                            {

                                response.TradeState = "请输入正确的支付宝付款码";
                                response.ReturnMsg = "请输入正确的支付宝付款码";
                                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                       "准备处理返回状态:<5.2.1>");
                                // Rejections of the payment code are converted and logged in the
                                // same three steps as the normal exit at the end, so the caller
                                // sees the same shape of reply.
                                CommonUtils.AssignResponse(retcode, response, out outResponse);
                                strJson = PbUtil.Serialize(outResponse);
                                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                             "处理返回状态:<5.2.2>" + strJson);
                                // Runs after AssignResponse because it changes the converted
                                // outResponse in place through ref.
                                CommonUtils.ProcReturnCode(retcode, request, ref outResponse);
                                strJson = PbUtil.Serialize(outResponse);
                                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                         "[查询时,会再处理返回状态,其它不管] 返回数据 <5.2.3>" + strJson);
                                // retcode is still -1 at this point, since no provider was called.
                                // The assignment keeps the returned value explicit.
                                retcode = -1;
                                return retcode;
                            }
                        }
                        else
                        {
                            // Catches codes of one or two characters, for example "28", which
                            // PosPay_o2o would pass through unchecked.
                            response.TradeState = "请输入正确的支付宝付款码";
                            response.ReturnMsg = "请输入正确的支付宝付款码";
                            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                   "准备处理返回状态:<5.2.1>");
                            // Same three-step conversion and logging as the long-code rejection
                            // above.
                            CommonUtils.AssignResponse(retcode, response, out outResponse);
                            strJson = PbUtil.Serialize(outResponse);
                            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                         "处理返回状态:<5.2.2>" + strJson);
                            CommonUtils.ProcReturnCode(retcode, request, ref outResponse);
                            strJson = PbUtil.Serialize(outResponse);
                            CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                     "[查询时,会再处理返回状态,其它不管] 返回数据 <5.2.3>" + strJson);
                            retcode = -1;
                            return retcode;
                        }
                    }

                }
                else if (request.Req_Work.AppCode.ToUpper() == "WX")
                {
                    // Set before the length checks, so a rejected code still leaves AppCode and
                    // Channel rewritten on the request.
                    request.Req_Work.AppCode = "PRIVOLIX";
                    request.Req_Work.Channel = "06";
                    if (request.ReqPrivolixBase.IsWxZfb == 0 && !string.IsNullOrEmpty(request.Req_Work.BuyerCode))
                    {
                        if (request.Req_Work.BuyerCode.Length > 2)
                        {
                            int bcode;
                            // WeChat range as in PosPay_o2o: "10..." through "15..." pass, and
                            // "16..." is refused.
                            if (!int.TryParse(request.Req_Work.BuyerCode.Substring(0, 2), out bcode) || bcode < 10 || bcode > 15)
                            {
                                response.TradeState = "请输入正确的微信付款码";
                                response.ReturnMsg = "请输入正确的微信付款码";
                                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                               "准备处理返回状态:<5.2.1>");
                                // Converts with retcode -1, then logs and applies ProcReturnCode
                                // in the same order as the normal exit.
                                CommonUtils.AssignResponse(retcode, response, out outResponse);
                                strJson = PbUtil.Serialize(outResponse);
                                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                             "处理返回状态:<5.2.2>" + strJson);
                                CommonUtils.ProcReturnCode(retcode, request, ref outResponse);
                                strJson = PbUtil.Serialize(outResponse);
                                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                         "[查询时,会再处理返回状态,其它不管] 返回数据 <5.2.3>" + strJson);
                                retcode = -1;
                                return retcode;
                            }
                        }
                        else
                        {
                            // Short WeChat codes, for example "13", are refused here with the
                            // WeChat message.
                            response.TradeState = "请输入正确的微信付款码";
                            response.ReturnMsg = "请输入正确的微信付款码";
                            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                "准备处理返回状态:<5.2.1>");
                            // Same conversion steps as the Alipay short-code rejection.
                            CommonUtils.AssignResponse(retcode, response, out outResponse);
                            strJson = PbUtil.Serialize(outResponse);
                            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                         "处理返回状态:<5.2.2>" + strJson);
                            CommonUtils.ProcReturnCode(retcode, request, ref outResponse);
                            strJson = PbUtil.Serialize(outResponse);
                            CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                     "[查询时,会再处理返回状态,其它不管] 返回数据 <5.2.3>" + strJson);
                            retcode = -1;
                            return retcode;

                        }
                    }
                }

                // As in PosPay_o2o, this runs for any AppCode while transformation is on.
                if (request.Req_Work.AppType.ToUpper() == "QUERY")
                {
                    request.Req_Work.AppType = "SALEQUERY"; //privolix类型中,QUERY 与SALEQUERY是相同的
                }
            }
            

            // ZHZFPT and WOPAY have no branch in this dispatch, so those codes reach the
            // unsupported-type branch and convert with -1.
            if (request.Req_Work.AppCode.ToUpper() == "ZFB")
            {
                strJson = "[支付宝1]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The provider's out parameter replaces the internal response, and only the final
                // conversion copies it into outResponse.
                retcode = O2OSaleProc_zfb.PosPay_o2o_zfb(request, out response);

                strJson = "[支付宝1] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "WX")
            {
                strJson = "[微信]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Reachable only when transformation is off, as in PosPay_o2o.
                retcode = O2OSaleProc_wx.PosPay_o2o_wx(request, out response);

                strJson = "[微信] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "LPQ")
            {
                strJson = "[礼品券]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // LPQ is unaffected by the rewrite and reaches this branch in either mode.
                retcode = O2OSaleProc_lpq.PosPay_o2o_lpq(request, out response);

                strJson = "[礼品券] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "STZFB")
            {
                // The expiry rejection converts response into outResponse before returning, so the
                // caller receives the message.
                if (DateTime.Now > Config.End_dateTime)
                {
                    // Only ReturnMsg is set on the internal response before conversion.
                    response.ReturnMsg = "接口已经到期";
                    // Only AssignResponse runs on this path; ProcReturnCode and the closing log
                    // lines are skipped.
                    CommonUtils.AssignResponse(retcode, response, out outResponse);
                    return -1;
                }
                strJson = "[商通支付宝]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Reached only before Config.End_dateTime by local time.
                retcode = O2OSaleProc_zfb_st.PosPay_o2o_zfb_st(request, out response);

                strJson = "[商通支付宝] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "STWX")
            {
                if (DateTime.Now > Config.End_dateTime)
                {
                    // Same short conversion as the STZFB expiry path.
                    response.ReturnMsg = "接口已经到期";
                    CommonUtils.AssignResponse(retcode, response, out outResponse);
                    return -1;
                }
                strJson = "[商通微信]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Converted and logged by the common exit after the if-chain.
                retcode = O2OSaleProc_wx_st.PosPay_o2o_wx_st(request, out response);

                strJson = "[商通微信] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "ZFB2")
            {
                strJson = "[支付宝2]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Not timed here, unlike the ZFB2 branch in PosPay_o2o.
                retcode = O2OSaleProc_zfb_v2.PosPay_o2o_zfb_v2(request, out response);

                strJson = "[支付宝2] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "YIZF")
            {
                strJson = "[翼支付]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The result flows into the common AssignResponse and ProcReturnCode exit.
                retcode = O2OSaleProc_YIZF.PosPay_o2o_YIZF(request, out response);

                strJson = "[翼支付] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "WEIFT")
            {
                strJson = "[威富通]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // No rewrite applies to WEIFT, so the request reaches the provider as loaded.
                retcode = O2OSaleProc_WEIFT.PosPay_o2o_WEIFT(request, out response);

                strJson = "[威富通] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "SQB")
            {
                strJson = "[收钱吧]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Builds the finish line by appending to the label, as the other entry point does.
                retcode = O2OSaleProc_SQB_v2.PosPay_o2o_SQB(request, out response);

                strJson = strJson + " 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "HYWKWX")
            {
                strJson = "[汇元网科_微信_HYWKWX]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // The HYWKWX provider result is converted at the common exit like every other
                // branch.
                retcode = O2OSaleProc_HYWK_WX.PosPay_o2o_wx(request, out response);
                strJson = "[汇元网科_微信_HYWKWX] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "HYWKZFB")
            {
                strJson = "[汇元网科_支付宝HYWKZFB]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);

                // Reached only when the caller sends HYWKZFB.
                retcode = O2OSaleProc_HYWK_Alipay.PosPay_o2o_zfb_v2(request, out response);
                strJson = "[汇元网科_微信_HYWKWX] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId, request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "PRIVOLIX")
            {
                strJson = "[privolix微信支付宝]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);
                // Only the PRIVOLIX branch catches exceptions here. If the provider throws, retcode
                // stays -1 and response keeps whatever it held before the call, and the normal
                // conversion below still runs.
                try
                {
                    // No empty-reply retry follows here; a PRIVOLIX failure in this variant goes
                    // straight to conversion.
                    retcode = O2OSaleProc_PrivoLix.PosPay_o2o_PrivoLix(request, out response);
                }
                catch(Exception ex)
                {
                    // Only ex.Message is logged, so the stack trace is lost.
                    CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                                          "完成异常:" + ex.Message);
                }
                strJson = "[privolix微信支付宝] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            else if (request.Req_Work.AppCode.ToUpper() == "PRIVOLIX_MELNOFEN")
            {
                strJson = "[privolix银石云端支付]";
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "开始处理:<1.1>" + strJson);
                // Not wrapped in a try block, so an exception from this provider leaves the method
                // before any conversion.
                retcode = O2OSaleProc_PrivoLix_MELNOFEN.PosPay_o2o_PrivoLix_MELNOFEN(request, out response);
                strJson = "[privolix银石云端支付] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            
            else if (request.Req_Work.AppCode.ToUpper() == "YZF3")
            {
                // No log lines around this call; only the closing conversion lines record it.
                retcode = O2OSaleProc_BestPay3.PosPay_o2o_BestPay3(request, out response);
            }
            else // 不支持的类型
            {
                // Already -1 from its declaration, but set again so the value passed to
                // AssignResponse is plain to see.
                retcode = -1;
                response.ReturnMsg = "接口类型[AppCode]错误";

                strJson = "[不支持的类型] 返回[" + retcode + "] 输出:" + PbUtil.Serialize(response);
                // Logged at level 1, and the conversion below then turns this into an outResponse
                // like any other failure.
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                    "完成处理:<5.1>" + strJson);
            }
            // AssignResponse builds outResponse from retcode and response first. ProcReturnCode
            // then adjusts that result using the request, so the two calls must stay in this
            // order.
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                            "准备处理返回状态:<5.2.1>");
            // Every dispatched path ends here, including the unsupported-type branch; only the
            // early returns above skip it.
            CommonUtils.AssignResponse(retcode, response, out outResponse);
            strJson =   PbUtil.Serialize(outResponse);
            CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
                         "处理返回状态:<5.2.2>" + strJson);
            // The accompanying log text notes that this pass reworks the status only for queries
            // and leaves other requests as assigned.
            CommonUtils.ProcReturnCode(retcode, request, ref outResponse);
            // Serialized after ProcReturnCode, so this last line shows exactly what the caller
            // receives.
            strJson = PbUtil.Serialize(outResponse);
            CommonUtils.WriteVELLAVANLog(2, request.Req_Work.PosId.Trim(), request.Req_Base.LogPath,
     "[查询时,会再处理返回状态,其它不管] 返回数据 <5.2.3>" + strJson);
            // Returns the raw provider code, not anything derived from outResponse, so callers may
            // see the two disagree if ProcReturnCode changed the status.
            return retcode;
        }
    }
}
