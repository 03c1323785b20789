/*
 * Checks and forwards order requests: commit, fast checkout, query, cancel, front discount,
 * discount coupon and goods lookup. Each method resets its out values, checks the request field by
 * field, and returns false with msgInfo from ErrorMsg.E2001 at the first failed check. Otherwise
 * it calls the matching OrderProc method and maps the TicketInfo or Goods it returns with
 * OrderAssign, OrderPrepareAssign or GoodsAssign. Commit and query also add an invoice QR link to
 * sale tickets (Jylx 0), using the store's interface parameters under code 800. On a ticket whose
 * Jylx is not 0, commit also runs third-party invoice reversal when the counter is set to reverse
 * automatically.
 */
using CommonService.Pos_Interface;
using CommonService.PubData;
using static CommonService.PubData.CYInterfaceData;
using CommonService.Utils.Common;
using CrmService.Data;
using HXNNWLibrary.Data;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using OrderService.Order;
using System;
using System.Collections.Generic;
using CommonService;
using System.Linq;
using System.ServiceModel;
using BaseService.Common;

namespace OrderService.Proc
{
    public partial class OrderCommProc
    {

        /// <summary>
        /// 订单提交（保存订单信息）
        /// 调用之前需要组建TICKT、TICKTPAYMENT、TICKTSPLT插入数据库表
        /// </summary>
        /// <param name="paramInfo">提交的订单对象实体</param>
        /// <param name="R_Commit">返回提交结果</param>
        /// <param name="msgInfo">返回的错误信息</param>
        public static bool OrderCommit(P_CommitOrder paramInfo,out R_Order R_Commit, out MsgInfo msgInfo)
        {
            // Both out values are set first so that every early return leaves them defined.
            // R_Commit stays null on every path that returns false.
            msgInfo = null;
            R_Commit = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单完成", "数据缺失", "");
                return false;
            }
            #region 参数验证

            // The checks run in this order, so when several fields are empty only the first one
            // found decides the error message.
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("订单付款信息同步", "分店无效", "");
                return false;
            }
            // An empty member id is replaced with "-1" on the caller's own object before the
            // commit call. OrderProc.OrderCommit therefore always receives a non-empty string for
            // both voucher member ids.
            if (String.IsNullOrEmpty(paramInfo.memberIdToGrantVoucher))
            {
                paramInfo.memberIdToGrantVoucher = "-1";
            }

            if (String.IsNullOrEmpty(paramInfo.memberIdToReturnVoucher))
            {
                paramInfo.memberIdToReturnVoucher = "-1";
            }
            #endregion

            #region 调用执行通用过程
            // OrderProc.OrderCommit fills these two flags. They are copied onto the reloaded
            // ticket below so that OrderAssign maps them into the response.
            bool vipOFFER = false;
            bool iBuyCent = false;
            // When the commit fails, the msgInfo set by this call is what the caller receives.
            bool r = OrderProc.OrderCommit(paramInfo, out vipOFFER, out iBuyCent, out msgInfo);

            if (!r)
            {
                return false;
            }
            else
            {

                // After a successful commit the whole order is read back by store, order number
                // and source. int.Parse throws FormatException on non-numeric storeCode text, and
                // no try block surrounds this call. This call now sets msgInfo.
                TicketInfo R_TicketInfoBase = OrderDB.GetOrderInfoAll(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.ddly, out msgInfo);
                if(R_TicketInfoBase != null)
                {
                    R_TicketInfoBase.NeedVipToOfferCoupon = vipOFFER;
                    R_TicketInfoBase.IsNeedBuyCent = iBuyCent;
                }
                else
                {
                    // This path returns false although the commit itself succeeded. R_Commit is
                    // still null, and msgInfo holds whatever GetOrderInfoAll set.
                    return false;
                }
                //MES只能上传冷零单的发票金额，需要计算发票金额
                if ((VELLAVANProc.GetProjectCode(R_TicketInfoBase.VellavanNo, "105") == ProjectCode.LanbeRix.ToString()) || (VELLAVANProc.GetProjectCode(R_TicketInfoBase.VellavanNo,"105") == ProjectCode.PelraLin.ToString()))
                {
                    // The invoice amount is read with 0 as the third argument. OrderQuery passes
                    // the ticket's Flag in the same place.
                    R_TicketInfoBase.InvoiceAmount = OrderDB.GetOrderInvoiceMoney(R_TicketInfoBase.StoreCode, R_TicketInfoBase.OrderNo, 0);
                }
                // The response object is built here. The park and QR steps below only set single
                // fields on it.
                R_Commit = OrderAssign(R_TicketInfoBase);
                
                #region 获取停车服务信息
                // The project code is looked up again with the same counter and "105". Only the
                // HaveParkService value adds parking content.
                string projectCode = VELLAVANProc.GetProjectCode(R_TicketInfoBase.VellavanNo, "105");
                if (!String.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.HaveParkService.ToString()))
                {
                    // The amount sent for parking is TotalMoney minus TotalDiscount, so a 100.00
                    // total with 15.00 discount sends 85.00. msgInfo is replaced by GetPark's
                    // value and is returned together with true.
                    R_Commit.parkContent = OrderDB.GetPark(paramInfo.sktno, paramInfo.storeCode, (R_TicketInfoBase.TotalMoney - R_TicketInfoBase.TotalDiscount), out msgInfo);
                }
                #endregion

                // Tickets with Jylx 0 get an invoice QR link. Every other Jylx value goes to the
                // reversal branch instead.
                if (R_TicketInfoBase.Jylx == 0)
                {
                    // iscscz starts as true, so only counters whose project code is CyteLor are
                    // checked by CheckFP_LANVEZO. That check can turn the QR link off.
                    bool iscscz = true;
                    //处理未开票订单
                    if (VELLAVANProc.GetProjectCode(R_TicketInfoBase.VellavanNo, "105") == ProjectCode.CyteLor.ToString())
                    {
                        iscscz = OrderProc_LANVEZO.CheckFP_LANVEZO(R_TicketInfoBase.StoreCode, R_TicketInfoBase.OrderNo, R_TicketInfoBase.Flag);
                    }
                    if (iscscz)
                    {
                        string msg = null;
                        // The interface list uses the ticket's StoreCode here, while the reversal
                        // branch below uses paramInfo.storeCode. A null list means no link is
                        // built.
                        List<InterfaceParamBase> interfaceParamBase = PosInterfaceProc.GetInterfaceParamBase(R_TicketInfoBase.StoreCode, 800, out msg);
                        if (interfaceParamBase != null)
                        {
                            // The loop never breaks. If several entries match, each one overwrites
                            // qrcode_fp and the last match wins.
                            foreach (var item in interfaceParamBase)
                            {
                                //商业接口二维码跳转
                                if (R_TicketInfoBase.FreeTax_BJ == 1)//商业小票
                                {
                                    // On a ticket whose FreeTax_BJ is 1, only the 商业发票二维码 entry
                                    // produces a link, and all other interface ids are skipped.
                                    switch(item.Id)
                                    {
                                        case (int)InterfaceIDEnum.商业发票二维码:
                                            // The link appends the store and order as query
                                            // parameters. Store 12 with order "A100" appends
                                            // "?s=12&o=A100" to item.Url.
                                            R_Commit.qrcode_fp = item.Url + "?s=" + R_TicketInfoBase.StoreCode + "&o=" + R_TicketInfoBase.OrderNo;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (item.Id)
                                    {
                                        // The 线上发票二维码 and 商业发票二维码 ids produce the same link format
                                        // on ordinary tickets.
                                        case (int)InterfaceIDEnum.线上发票二维码:
                                            R_Commit.qrcode_fp = item.Url + "?s=" + R_TicketInfoBase.StoreCode + "&o=" + R_TicketInfoBase.OrderNo;
                                            break;
                                        case (int)InterfaceIDEnum.商业发票二维码:
                                            R_Commit.qrcode_fp = item.Url + "?s=" + R_TicketInfoBase.StoreCode + "&o=" + R_TicketInfoBase.OrderNo;
                                            break;
                                        case (int)InterfaceIDEnum.成都易代理发票二维码:
                                            // The 成都易代理 link puts the first four characters of
                                            // VellavanNo, then the full VellavanNo, then today's date as
                                            // yyyyMMdd joined to the last six characters of
                                            // OrderNo, then the sale money. For example, VellavanNo
                                            // "0101" with an OrderNo ending "123456" gives
                                            // "&qr=0101-0101-20240102123456-" followed by the
                                            // money text. VellavanNo needs at least four characters and
                                            // OrderNo at least six, or Substring throws.
                                            R_Commit.qrcode_fp = item.Url + "entid=" + item.Val1 + "&sheettype=" + item.Val2 +
                                                "&qr=" + R_TicketInfoBase.VellavanNo.Substring(0, 4) + "-" + R_TicketInfoBase.VellavanNo + "-" + DateTime.Now.ToString("yyyyMMdd") + R_TicketInfoBase.OrderNo.Substring(R_TicketInfoBase.OrderNo.Length - 6, 6)
                                                + "-" + CommonService.Utils.Common.CommonUtils.MoneyToString(R_TicketInfoBase.SaleMoney);
                                            break;
                                        case (int)InterfaceIDEnum.成都易代理_凯丽发票二维码:
                                            // Url is joined straight to "entid=" with no
                                            // separator, so it must already end with its own "?"
                                            // or "&". The qr part is
                                            // StoreCode-VellavanNo-Jlbh-money with no date. Store
                                            // 12, counter "0101" and Jlbh 35 give
                                            // "&qr=12-0101-35-" followed by the money text.
                                            R_Commit.qrcode_fp = item.Url + "entid=" + item.Val1 + "&sheettype=" + item.Val2 +
                                                "&qr=" + R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.VellavanNo + "-" + R_TicketInfoBase.Jlbh +
                                                "-" + CommonService.Utils.Common.CommonUtils.MoneyToString(R_TicketInfoBase.SaleMoney);
                                            break;
                                        case (int)InterfaceIDEnum.山西佳源发票二维码:
                                            // item.Url is a format string here. {0} takes Appkey
                                            // and {1} takes StoreCode-VellavanNo-Jlbh.
                                            R_Commit.qrcode_fp = String.Format(item.Url, item.Appkey, R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.VellavanNo + "-" + R_TicketInfoBase.Jlbh);
                                            break;
                                        case (int)InterfaceIDEnum.线上商城发票二维码:
                                            // This looks up a value by order number and overwrites
                                            // msgInfo. The link is set only when that value is
                                            // non-empty. Otherwise qrcode_fp keeps what an earlier
                                            // entry set, or stays unset.
                                            string xsfsh = BaseService.Common.DB.UpdateOrderReceiptStatus_DB.GetXSFSH(R_TicketInfoBase.OrderNo, out msgInfo);
                                            if (!string.IsNullOrEmpty(xsfsh))
                                            {
                                                // For this id, item.Url is a format string: {0}
                                                // takes the order number and {1} takes the value
                                                // looked up above.
                                                R_Commit.qrcode_fp = String.Format(item.Url, R_TicketInfoBase.OrderNo, xsfsh);
                                            }
                                            break;
                                        case (int)InterfaceIDEnum.jalvetec发票二维码:
                                            // OrderProc_GALLEVIA.GetFP builds the whole link from
                                            // the counter, Jlbh and the full interface entry.
                                            R_Commit.qrcode_fp = OrderProc_GALLEVIA.GetFP(R_TicketInfoBase.VellavanNo, R_TicketInfoBase.Jlbh, item);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    #region 第3方自动冲红功能
                    // The counter's settings are read for the reversal branch, and msgInfo is
                    // overwritten. Reversal runs only when the settings exist and dzfp_ch_Type is
                    // 1. Any other value skips it.
                    CommonService.PubData.VELLAVAN R_vellavan;
                    BaseService.Common.VELLAVANProc.GetVELLAVANInfo(R_TicketInfoBase.VellavanNo, R_TicketInfoBase.StoreCode, out R_vellavan, out msgInfo);
                    if(R_vellavan != null && R_vellavan.dzfp_ch_Type == 1)//自动冲红
                    {
                        // Any exception during reversal is logged and swallowed, so OrderCommit
                        // still returns true. Reversal problems show up only in the log.
                        try
                        {
                            string errMsg = null;
                            // This lookup uses the request's storeCode rather than the ticket's
                            // StoreCode. A null list skips reversal completely.
                            List<InterfaceParamBase> interfaceParamBase = PosInterfaceProc.GetInterfaceParamBase(paramInfo.storeCode, 800, out errMsg);
                            if (interfaceParamBase != null)
                            {
                                // msg is shared across the loop, so a failure log shows the
                                // message of the most recent reversal call.
                                MsgInfo msg = null;
                                foreach (var item in interfaceParamBase)
                                {
                                    // flag is reset to true for each entry. An entry whose id
                                    // matches none of the blocks below never logs a failure.
                                    bool flag = true;
                                    //hx_nn接口冲红
                                    if (item.Id == (int)InterfaceIDEnum.浩信convert发票接口)
                                    {
                                        // This reversal request carries only the order number from
                                        // the request.
                                        P_CancelFP p_CancelFP = new P_CancelFP();
                                        p_CancelFP.orderno = paramInfo.orderNo;
                                        object objR = null;
                                        flag = ThirdPartyInterface.DZFP.DZFPProc.Cancel(p_CancelFP, out objR, out msg);
                                    }
                                    //bwy接口冲红
                                    if (item.Id == (int)InterfaceIDEnum.八维富发票接口)
                                    {
                                        // This request carries the order number, the store parsed
                                        // as an int, and invoiceType "2". A non-numeric storeCode
                                        // makes int.Parse throw here, and the catch below logs it.
                                        BWYLibrary.Data.P_FPKJ p_FPKJ = new BWYLibrary.Data.P_FPKJ();
                                        p_FPKJ.orderNo = paramInfo.orderNo;
                                        p_FPKJ.storeId = int.Parse(paramInfo.storeCode);
                                        p_FPKJ.invoiceType = "2";
                                        object objR = null;
                                        flag = ThirdPartyInterface.DZFP_BWY.DZFPProc_BWY.FPKJ_BWY(p_FPKJ, out objR, out msg);
                                    }
                                    //17世纪冲红
                                    if (item.Id == (int)InterfaceIDEnum.深圳微校发票接口)
                                    {
                                        // Both keys are built as StoreCode-VellavanNo-Jlbh. The first
                                        // uses the old counter and record of the original sale,
                                        // and the second uses the current refund ticket.
                                        Data.SZWX_FPCH szwx_fpch = new Data.SZWX_FPCH(R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.OldVellavanNo + "-" + R_TicketInfoBase.OldJlbh,R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.VellavanNo + "-" + R_TicketInfoBase.Jlbh ,R_TicketInfoBase.StoreCode);
                                        // The request is logged before the call, so it appears in
                                        // the log even when the call fails or throws.
                                        LogHelper.Info("DZFP_LORROZA_CH=" + szwx_fpch.ToString());
                                        object R_fpch = null;
                                        flag = ThirdPartyInterface.DZFP_LORROZA_CH.DZFPCHProc.General(szwx_fpch, out R_fpch, out msg);
                                    }
                                    //17世纪冲红预处理
                                    if (item.Id == (int)InterfaceIDEnum.深圳微校发票预处理接口)
                                    {
                                        // This builds the same two keys as the block above but
                                        // sends them to the preprocessing handler. If both ids are
                                        // configured, both calls run for one ticket.
                                        Data.SZWX_FPCH szwx_fpch = new Data.SZWX_FPCH(R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.OldVellavanNo + "-" + R_TicketInfoBase.OldJlbh, R_TicketInfoBase.StoreCode + "-" + R_TicketInfoBase.VellavanNo + "-" + R_TicketInfoBase.Jlbh, R_TicketInfoBase.StoreCode);
                                        LogHelper.Info("DZFP_LORROZA_CH_YC=" + szwx_fpch.ToString());
                                        object R_fpch = null;
                                        flag = ThirdPartyInterface.DZFP_LORROZA_CH_YC.DZFPCH_YCProc.General(szwx_fpch, out R_fpch, out msg);
                                    }
                                    //物联码企集成冲红
                                    if (item.Id == (int)InterfaceIDEnum.物联码企集成电子发票)
                                    {
                                        // Reversal here needs a stored receipt for the order. The
                                        // request carries OldOrderNo with that receipt's fp_dm and
                                        // fp_hm. If the lookup fails or finds nothing, flag stays
                                        // true and nothing is logged.
                                        if (BaseService.Common.DB.UpdateOrderReceiptStatus_DB.GetOrderReceipt(R_TicketInfoBase.OrderNo, out var fpqqls, out msgInfo) && fpqqls != null)
                                        {
                                            Data.WLMQJC_FPCH wlmqjc_fpch = new Data.WLMQJC_FPCH(R_TicketInfoBase.OldOrderNo, fpqqls.fp_dm, fpqqls.fp_hm);
                                            CYInterface_Request request = new CYInterface_Request();
                                            request.Data = wlmqjc_fpch;
                                            LogHelper.Info("DZFP_WLMQJC=" + wlmqjc_fpch.ToString());
                                            object R_fpch = null;
                                            flag = ThirdPartyInterface.DZFP_WLMQJC.DZFP_WLMQJCProc.General(request, out R_fpch, out msg);
                                        }
                                    }

                                    // A failed reversal is only logged. The loop goes on to the
                                    // next entry, and the return value of OrderCommit does not
                                    // change.
                                    if (!flag)
                                    {
                                        LogHelper.Info("commit接口冲红发票","冲红失败！",msg);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            LogHelper.Error("发票自动冲红-异常", "commit接口冲红", ex);
                        }
                    }
                    #endregion
                }
                // True is returned whenever the commit and the reload succeeded, whatever the
                // parking, QR or reversal steps produced.
                return true;
            }
            #endregion

        }

        /// <summary>
        /// 快速收银提交（非EC场景，不适用于餐饮及酒楼）
        /// 调用POS现有流程
        /// </summary>
        /// <param name="paramInfo">提交的订单对象实体</param>
        /// <param name="R_Commit">返回提交结果</param>
        /// <param name="msgInfo">返回的错误信息</param>
        public static bool FastTransaction(P_FastTransaction paramInfo, out object R_Commit, out MsgInfo msgInfo)
        {
            // Both out values start as null. R_Commit is null on every false return, and also when
            // OrderFastTransaction gives no ticket.
            msgInfo = null;
            R_Commit = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("快速收银", "数据缺失", "");
                return false;
            }
            #region 参数验证
            // A null payList is rejected, but an empty list passes. An empty list later selects
            // the pending-payment response shape.
            if (paramInfo.payList == null)
            {
                msgInfo = ErrorMsg.E2001("快速收银", "支付数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("快速收银", "分店无效", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("快速收银", "款台号无效", "");
                return false;
            }

            // The cashier is valid if either operatorCode is non-empty or operatorId is above
            // zero. Code "" with id 7 passes, and code "" with id 0 fails.
            if (string.IsNullOrEmpty(paramInfo.operatorCode) && paramInfo.operatorId <= 0)
            {
                msgInfo = ErrorMsg.E2001("收款员信息无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("快速收银", "订单来源无效", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddlx))
            {
                msgInfo = ErrorMsg.E2001("快速收银", "订单类型无效", "");
                return false;
            }
            // goodsPrice is text converted with StringToMoney and must come out above zero, so "0"
            // or a negative amount is rejected.
            if (CommonUtils.StringToMoney(paramInfo.goodsPrice) <= 0)
            {
                msgInfo = ErrorMsg.E2001("快速收银", "金额无效", "");
                return false;
            }
            #endregion
            #region 调用执行通用过程
            TicketInfo R_TicketInfo;
            // OrderProc.OrderFastTransaction runs the existing checkout steps and returns the
            // resulting ticket.
            bool r = OrderProc.OrderFastTransaction(paramInfo, out R_TicketInfo, out msgInfo);

            if (!r)
            {
                return false;
            }
            else
            {
                // A null ticket after a successful call still returns true, with R_Commit left
                // null.
                if (R_TicketInfo != null)
                {
                    // With no payments the response comes from OrderPrepareAssign with three null
                    // arguments, and msgInfo is replaced by its output. With payments, OrderAssign
                    // builds the same response shape as OrderCommit.
                    if (paramInfo.payList == null || paramInfo.payList.Count <= 0)
                    {
                        R_Commit = OrderPrepareAssign(R_TicketInfo, null, null, null, out msgInfo);
                    }
                    else
                    {
                        R_Commit = OrderAssign(R_TicketInfo);
                    }

                }
                return true;
            }
            #endregion
        }


        /// <summary>
        ///  查询订单
        /// </summary>
        ///  <param name="paramInfo">查询条件对象实体</param>
        ///  <param name="R_orderInfo">返回查询的订单</param>
        ///  <param name="msgInfo">返回的错误信息</param>
        public static bool OrderQuery(P_QueryOrder paramInfo, out R_QueryOrder R_orderInfo, out MsgInfo msgInfo)
        {
            // Both out values start as null. On the not-found path, R_orderInfo is never created.
            R_orderInfo = null;
            msgInfo = null;
            #region 参数验证
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单信息查询", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店编号无效");
                return false;
            }
            // A query needs at least one key. That can be orderNo, or sktno or jlbh, or beginTime
            // or endTime. For example, a request with only sktno "01" passes, and a request with
            // only beginTime also passes.
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                if (string.IsNullOrEmpty(paramInfo.sktno) && string.IsNullOrEmpty(paramInfo.jlbh))
                {
                    if (string.IsNullOrEmpty(paramInfo.beginTime) && string.IsNullOrEmpty(paramInfo.endTime))
                    {
                        msgInfo = ErrorMsg.E2001("订单查询参数无效");
                        return false;
                    }
                }
            }
            #endregion
            // The try block covers both the query and the mapping. An exception is logged with the
            // order number and turned into a generic error with false, and R_orderInfo may already
            // be partly filled at that point.
            try
            {
                #region 执行查询
                // A null or empty result counts as failure. The "not found" message replaces
                // whatever msgInfo OrderProc.OrderQuery set.
                List<TicketInfo> R_TicketInfoBase = OrderProc.OrderQuery(paramInfo, out msgInfo);
                if (R_TicketInfoBase == null || R_TicketInfoBase.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("没有查到订单信息");
                    return false;
                }
                #endregion
                R_orderInfo = new R_QueryOrder();
                if (R_TicketInfoBase == null)
                {
                    R_orderInfo.orderCount = "0";
                    R_orderInfo.orderList = null;
                    return false;
                }
                else
                {
                    // orderCount is the number of tickets found, written as text. For example,
                    // three tickets give "3".
                    R_orderInfo.orderCount = R_TicketInfoBase.Count.ToString();
                    string msg = null;
                    // The interface list is fetched once with the request's storeCode and reused
                    // for every ticket. The msg output is ignored.
                    List<InterfaceParamBase> interfaceParamBase = PosInterfaceProc.GetInterfaceParamBase(paramInfo.storeCode, 800, out msg);
                    foreach (var item in R_TicketInfoBase)
                    {
                        //MES只能上传冷零单的发票金额，需要计算发票金额
                        if ((VELLAVANProc.GetProjectCode(item.VellavanNo, "105") == ProjectCode.LanbeRix.ToString()) || (VELLAVANProc.GetProjectCode(item.VellavanNo,"105") == ProjectCode.PelraLin.ToString()))
                        {
                            // Here the ticket's Flag is passed as the third argument, while
                            // OrderCommit passes 0.
                            item.InvoiceAmount = OrderDB.GetOrderInvoiceMoney(item.StoreCode, item.OrderNo, item.Flag);
                        }
                        // Each ticket is mapped with OrderAssign and then gets the same QR rules
                        // as OrderCommit. Query adds no parking content and runs no reversal.
                        var R_GoodsInfo = OrderAssign(item);
                        if (item.Jylx == 0)
                        {
                            bool iscscz = true;
                            //处理未开票订单
                            if (VELLAVANProc.GetProjectCode(item.VellavanNo, "105") == ProjectCode.CyteLor.ToString())
                            {
                                iscscz = OrderProc_LANVEZO.CheckFP_LANVEZO(item.StoreCode, item.OrderNo, item.Flag);
                            }
                           if (iscscz)
                            {
                                if (interfaceParamBase != null)
                                {
                                    // The loop never breaks, so the last matching interface entry
                                    // decides each ticket's qrcode_fp.
                                    foreach (var items in interfaceParamBase)
                                    {
                                        //商业接口二维码跳转
                                        if (item.FreeTax_BJ == 1)//商业小票
                                        {
                                            switch (items.Id)
                                            {
                                                case (int)InterfaceIDEnum.商业发票二维码:
                                                    R_GoodsInfo.qrcode_fp = items.Url + "?s=" + item.StoreCode + "&o=" + item.OrderNo;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            switch (items.Id)
                                            {
                                                case (int)InterfaceIDEnum.线上发票二维码:
                                                    R_GoodsInfo.qrcode_fp = items.Url + "?s=" + item.StoreCode + "&o=" + item.OrderNo;
                                                    break;
                                                case (int)InterfaceIDEnum.商业发票二维码:
                                                    R_GoodsInfo.qrcode_fp = items.Url + "?s=" + item.StoreCode + "&o=" + item.OrderNo;
                                                    break;
                                                case (int)InterfaceIDEnum.成都易代理发票二维码:
                                                    // The date in this link is DateTime.Now when the
                                                    // query runs, not the sale date of the ticket.
                                                    // VellavanNo needs at least four characters and
                                                    // OrderNo at least six. Otherwise Substring throws
                                                    // and the catch turns the whole query into a
                                                    // failure.
                                                    R_GoodsInfo.qrcode_fp = items.Url + "entid=" + items.Val1 + "&sheettype=" + items.Val2 +
                                                        "&qr=" + item.VellavanNo.Substring(0, 4) + "-" + item.VellavanNo + "-" + DateTime.Now.ToString("yyyyMMdd") + item.OrderNo.Substring(item.OrderNo.Length - 6, 6)
                                                        + "-" + CommonService.Utils.Common.CommonUtils.MoneyToString(item.SaleMoney);
                                                    break;
                                                case (int)InterfaceIDEnum.成都易代理_凯丽发票二维码:
                                                    R_GoodsInfo.qrcode_fp = items.Url + "entid=" + items.Val1 + "&sheettype=" + items.Val2 +
                                                        "&qr=" + item.StoreCode + "-" + item.VellavanNo + "-" + item.Jlbh +
                                                        "-" + CommonService.Utils.Common.CommonUtils.MoneyToString(item.SaleMoney);
                                                    break;
                                                case (int)InterfaceIDEnum.山西佳源发票二维码:
                                                    R_GoodsInfo.qrcode_fp = String.Format(items.Url, items.Appkey, item.StoreCode + "-" + item.VellavanNo + "-" + item.Jlbh);
                                                    break;
                                                case (int)InterfaceIDEnum.线上商城发票二维码:
                                                    // This lookup overwrites msgInfo for each ticket
                                                    // that reaches it, and the method can still return
                                                    // true afterwards.
                                                    string xsfsh = BaseService.Common.DB.UpdateOrderReceiptStatus_DB.GetXSFSH(item.OrderNo, out msgInfo);
                                                    if (!string.IsNullOrEmpty(xsfsh))
                                                    {
                                                        R_GoodsInfo.qrcode_fp = String.Format(items.Url, item.OrderNo, xsfsh);
                                                    }
                                                    break;
                                                case (int)InterfaceIDEnum.jalvetec发票二维码:
                                                    R_GoodsInfo.qrcode_fp = OrderProc_GALLEVIA.GetFP(item.VellavanNo, item.Jlbh, items);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Every ticket found is added to the list, whether or not it got a QR
                        // link.
                        R_orderInfo.orderList.Add(R_GoodsInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("订单" + paramInfo.orderNo + "订单查询异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", "订单查询异常!", "");
                return false;

            }
            // True means at least one ticket was found and all of them were mapped.
            return true;
        }


        /// <summary>
        /// 订单取消（已保存订单信息取消）
        /// </summary>
        /// <param name="paramInfo">取消求情条件对象实体</param>
        /// <param name="msgInfo">返回的错误信息</param>
        /// <returns></returns>
        public static bool OrderCancel(BaseOrderInfo paramInfo, out MsgInfo msgInfo)
        {
            // msgInfo starts as null and is set only when a check fails or the cancel call sets
            // it.
            msgInfo = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单取消", "数据缺失", "");
                return false;
            }
            #region 参数验证
            // Only the order source and order number are checked here. Any other rules are left to
            // OrderProc.OrderCancel.
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息无效");
                return false;
            }
            #endregion
            // The result of OrderProc.OrderCancel and the msgInfo it sets are passed straight back
            // to the caller.
            bool r = OrderProc.OrderCancel(paramInfo, out msgInfo);
            if (!r)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 前台折扣
        /// </summary>
        /// <param name="paramInfo">提交的前台折扣对象实体</param>
        /// <param name="R_orderInfo">返回更新后的订单金额（为了部分百货和卖场的需求，增加返回金额）</param>
        /// <param name="msgInfo">返回的错误信息</param>
        /// <returns></returns>
        public static bool OrderFrontDiscount(P_OrderFrontDiscount paramInfo, out R_Order R_orderInfo, out MsgInfo msgInfo)
        {
            // Both out values start as null. The updated order is returned only after the discount
            // is saved.
            msgInfo = null;
            R_orderInfo = null;
            #region 参数验证
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单前台折扣", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.discountType))
            {
                msgInfo = ErrorMsg.E2001("前台折扣类型无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.discount))
            {
                msgInfo = ErrorMsg.E2001("折扣无效");
                return false;
            }
            // discountType must parse to 0 or 1. Non-numeric text makes int.Parse throw
            // FormatException, and no try block surrounds this check.
            if (int.Parse(paramInfo.discountType) != 0 && int.Parse(paramInfo.discountType) != 1)
            {
                msgInfo = ErrorMsg.E2001("前台折扣类型无效");
                return false;
            }
            // For type 0 the absolute discount value may not exceed 10, so "8.5" passes while "12"
            // or "-12" fail. Type 1 has no range check here.
            if (int.Parse(paramInfo.discountType) == 0 && (Math.Abs(double.Parse(paramInfo.discount)) > 10 || Math.Abs(double.Parse(paramInfo.discount)) < 0))
            {
                msgInfo = ErrorMsg.E2001("前台折扣无效");
                return false;
            }
            #endregion
            // OrderProc.OrderFrontDiscount applies and saves the discount, and its msgInfo is
            // returned when it fails.
            bool r = OrderProc.OrderFrontDiscount(paramInfo, out msgInfo);
            if (!r)
            {
                return false;
            }
            else
            {
                // The order is read again after the discount so that the caller gets the updated
                // amounts. storeCode was checked as non-empty above, before the discount is
                // saved.
                TicketInfo R_OrderInfo = OrderDB.GetOrderInfoAllBase(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.ddly, out msgInfo);
                // The response is mapped from GetOrderInfoAllBase, not GetOrderInfoAll as in
                // OrderCommit. It gets no QR link and no parking content.
                R_orderInfo = OrderAssign(R_OrderInfo);
            }
            // True is returned once the discount call succeeds, and msgInfo holds what the reload
            // set.
            return true;
        }

        /// <summary>
        /// 订单折扣券
        /// </summary>
        /// <param name="paramInfo">提交的订单折扣券对象实体</param>
        /// <param name="discountCouponRes">订单折扣券返回结果</param>
        /// <param name="msgInfo">返回的错误信息</param>
        /// <returns></returns>
        public static bool OrderDiscountCoupon(P_OrderDiscountCouponDiscount paramInfo, out DiscountCoupon discountCouponRes, out MsgInfo msgInfo)
        {
            // Both out values start as null. discountCouponRes is filled only by
            // OrderProc.OrderDiscountCoupon.
            msgInfo = null;
            discountCouponRes = null;
            #region 参数验证
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("订单折扣券", "数据缺失", "");
                return false;
            }
            // Only the order number, coupon code and flag are checked. Store and source are not
            // required by this method.
            if (string.IsNullOrEmpty(paramInfo.orderNo))
            {
                msgInfo = ErrorMsg.E2001("订单信息无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.couponCode))
            {
                msgInfo = ErrorMsg.E2001("折扣券号无效");
                return false;
            }
            // flag must be zero or greater, and any negative value is rejected as an invalid
            // coupon type.
            if (paramInfo.flag < 0)
            {
                msgInfo = ErrorMsg.E2001("折扣券类型无效");
                return false;
            }
            #endregion
            // The coupon result comes straight from OrderProc.OrderDiscountCoupon without further
            // mapping, and its msgInfo is passed back on failure.
            bool r = OrderProc.OrderDiscountCoupon(paramInfo, out discountCouponRes, out msgInfo);
            if (!r)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <param name="paramInfo">查询商品条件对象实体</param>
        /// <param name="R_Goods">返回商品结果</param>
        /// <param name="msgInfo">返回的错误信息</param>
        public static bool QueryGoodsInfo(P_QueryGoods paramInfo, out R_OrderGoods R_Goods, out MsgInfo msgInfo)
        {
            // Both out values start as null. R_Goods stays null unless goods are actually
            // returned.
            msgInfo = null;
            R_Goods = null;
            #region 参数验证
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("商品查询", "数据缺失", "");
                return false;
            }
            // Store, counter and barcode are all required before the lookup runs.
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("收款台无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.barcode))
            {
                msgInfo = ErrorMsg.E2001("条码无效");
                return false;
            }
            #endregion

            Goods GoodsInfo = null;
            // OrderProc.QueryGoodsInfo does the lookup, and its msgInfo is returned when it fails.
            bool r = OrderProc.QueryGoodsInfo(paramInfo, out GoodsInfo, out msgInfo);
            if (!r)
            {
                return false;
            }
            else
            {
                // A successful lookup that returns no goods still gives true, with R_Goods left
                // null. Callers must check R_Goods as well as the return value.
                if (GoodsInfo != null)
                {
                    R_Goods = GoodsAssign(GoodsInfo);
                }
                return true;
            }
        }
    }
}
