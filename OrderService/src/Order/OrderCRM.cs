/*
 * Builds the CRM requests for a checkout and sends them through CrmService.Deal.CrmDeal. The steps
 * are a goods upload for sales or returns, a CalDecMoneyToCrm calculation, a pre-checkout and a
 * final checkout, with parallel variants that read an R_PosOrderInfo from a third-party order
 * instead of a TicketInfo. When a sale is uploaded, each goods line gets a number (CrmInx or
 * crmInx). The later steps match CRM's per-line results back to goods by that number, so the
 * upload has to come first for the same ticket. ProcessMbJzByCRM writes DecreaseDiscount and
 * DecreasePreferential onto the goods, UpGoodsToCRMForBack reads them, and PrepareTransaction
 * writes Jyjf and per-line Cent back onto the ticket. Goods amounts are integers divided by 100.0
 * before upload, while payment amounts are passed unscaled.
 */
using System;
using System.Collections.Generic;

using OrderService.Data;
using CommonService.PubData;
using CrmService.Data;
using CommonService.Utils.Common;
using System.Configuration;


namespace OrderService.Order
{
    /// <summary>
    /// Has no fields. The methods share state only through the ticket objects passed in, and
    /// several change them in place (line numbers, reductions, Cent). Calling them in sequence on
    /// the same ticket therefore carries each step's results into the next.
    /// </summary>
    public class OrderCRM
    {
        /// <summary>
        /// 把商品信息上传到CRM
        /// </summary>
        public static bool UpGoodsToCRM(TicketInfo ticket,string transferDate,out CrmService.Data.ConsumUploadGoodsToCrmOutputParam UpLoadGoodsRes,out CommonService.PubData.MsgInfo msgInfo)
        {
            // Both outputs are set before any return, so the early failure path still leaves them
            // defined.
            msgInfo = null;
            UpLoadGoodsRes = null;

            string projectCode = "";
            // Fetches the VELLAVAN record for ticket.VellavanNo. Its projectCode chooses how
            // DeptCode is filled, and its inputVipType_noCent list drives IsNoCent further down.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, "", out VELLAVAN vellavan, out msgInfo);

            // A missing record stops the method before anything is built. Whatever message the
            // lookup produced is replaced by an E2001 error.
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            else
                projectCode = vellavan.projectCode;

            UploadGoodsToCrm upLoadGoodsToCrm = new UploadGoodsToCrm();
            upLoadGoodsToCrm.rSaleBillHead = new RSaleBillHead();
            upLoadGoodsToCrm.rSaleBillHead.BillId = ticket.Jlbh;
            upLoadGoodsToCrm.rSaleBillHead.PosId = ticket.VellavanNo;
            upLoadGoodsToCrm.rSaleBillHead.StoreCode = ticket.StoreCode;
            // AccountDate comes from GetJZRQByRCL for this VellavanNo and store rather than from
            // the clock. SaleTime on the next line is the current local time.
            upLoadGoodsToCrm.rSaleBillHead.AccountDate = BaseService.Common.DB.RCL_DB.GetJZRQByRCL(ticket.VellavanNo, ticket.StoreCode).ToString("yyyy-MM-dd");
            upLoadGoodsToCrm.rSaleBillHead.SaleTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            upLoadGoodsToCrm.rSaleBillHead.Cashier = (ticket.SKYInfo.PersonCode);
            upLoadGoodsToCrm.rSaleBillHead.OrderNo = ticket.OrderNo;

            // A ticket without a member leaves VipId and VipCode at their defaults.
            if (ticket.Vip != null)
            {
                upLoadGoodsToCrm.rSaleBillHead.VipId = ticket.Vip.cardId;
                upLoadGoodsToCrm.rSaleBillHead.VipCode = ticket.Vip.cardCode;
            }

            // BillType is 0 only when Jylx is 0 and TotalMoney is zero or positive. Any other
            // Jylx, or a negative total, gives 1. For example, Jylx 0 with TotalMoney -500 gives
            // 1, and Jylx 0 with TotalMoney 0 gives 0.
            if (ticket.Jylx == 0)
            {
                if (ticket.TotalMoney >= 0)
                    upLoadGoodsToCrm.rSaleBillHead.BillType = 0;
                else
                    upLoadGoodsToCrm.rSaleBillHead.BillType = 1;
            }
            else
                upLoadGoodsToCrm.rSaleBillHead.BillType = 1;
            // transferDate is passed through unchanged as Pre_sale_date. Unlike the return upload,
            // no parsing or formatting happens here.
            upLoadGoodsToCrm.rSaleBillHead.Pre_sale_date = transferDate;

            // Each goods line is numbered by its list position, and that number is written back
            // into the goods as CrmInx. ProcessMbJzByCRM and PrepareTransaction later match CRM
            // results by this number, so reordering GoodsList between those calls would attach
            // results to the wrong lines.
            for (int i = 0; i < ticket.GoodsList.Count; i++)
            {
                Goods item = new Goods();
                RSaleBillArticle rSaleBillArticle = new RSaleBillArticle();
                item = ticket.GoodsList[i];
                item.CrmInx = i;
                rSaleBillArticle.Inx = item.CrmInx;
                // Sales have no original line, so Inx_Old is -1. The return upload fills it from
                // CrmInxOld instead.
                rSaleBillArticle.Inx_Old = -1;
                // For the NCR_XM_JS_JSL project the numeric DeptId is sent as DeptCode. Every
                // other project sends DeptCode itself.
                if (projectCode == ProjectCode.NCR_XM_JS_JSL.ToString())
                {
                    rSaleBillArticle.DeptCode = item.DeptId.ToString();
                }
                else
                {
                    rSaleBillArticle.DeptCode = item.DeptCode;
                }
                rSaleBillArticle.ArticleCode = item.Code;
                rSaleBillArticle.ArticleId = item.Id;
                rSaleBillArticle.SaleNum = item.SaleCount;
                // Goods amounts are integers scaled by 100. SaleMoney is sent net of Discount, and
                // Discount and MemberDiscount also go as separate fields. For example, SaleMoney
                // 1250 with Discount 250 gives SaleMoney 10.0 and DiscMoney 2.5.
                rSaleBillArticle.SaleMoney = (item.SaleMoney - item.Discount) / 100.0;
                rSaleBillArticle.DiscMoney = item.Discount / 100.0;
                rSaleBillArticle.VipDiscMoney = item.MemberDiscount / 100.0;
                rSaleBillArticle.VipDiscRate = item.vipbill.DiscountRate;
                rSaleBillArticle.VipDiscBillId = item.vipbill.BillId;
                rSaleBillArticle.ShopId = item.ShopId.ToString();
                // inputVipType_noCent is searched for ";" + inputType + ";". It has to be
                // semicolon-delimited with a leading and trailing ';' for its first and last
                // entries to match. For example, ";2;5;" matches inputType 5, but "2;5" matches
                // nothing.
                if (!string.IsNullOrEmpty(vellavan.inputVipType_noCent) && ticket.Vip != null && vellavan.inputVipType_noCent.IndexOf(";" + ticket.Vip.inputType + ";") >= 0)
                {
                    rSaleBillArticle.IsNoCent = true;
                }
                else
                {
                    rSaleBillArticle.IsNoCent = false;
                }
                rSaleBillArticle.IsNoProm = false;
                rSaleBillArticle.Brief = item.Remark;
                upLoadGoodsToCrm.rSaleBillArtciles.Add(rSaleBillArticle);

                // Each coupon code is added only once across the whole bill, because the inner
                // scan skips codes already listed. Every line-level coupon discount is still added
                // to rVoucherDiscArtciles. Two lines using one coupon therefore produce one code
                // entry and two discount entries.
                if (ticket.GoodsList[i].DiscountCouponBillList != null && ticket.GoodsList[i].DiscountCouponBillList.Count > 0)
                {
                    foreach (DiscountCouponBill bill in ticket.GoodsList[i].DiscountCouponBillList)
                    {
                        bool flag = false;
                        foreach (DiscountVoucherCode code in upLoadGoodsToCrm.rVoucherCodeArtciles)
                        {
                            if (code.couponCode == bill.couponCode)
                            {
                                flag = true;
                                break;
                            }
                        }

                        if (!flag)
                        {
                            DiscountVoucherCode voucher = new DiscountVoucherCode();
                            voucher.couponCode = bill.couponCode;
                            upLoadGoodsToCrm.rVoucherCodeArtciles.Add(voucher);
                        }

                        ArticleVoucherDisc articleVoucher = new ArticleVoucherDisc();
                        articleVoucher.couponId = bill.couponId;
                        articleVoucher.inx = bill.inx;
                        articleVoucher.discountRate = bill.discountRate;
                        articleVoucher.discountBillId = bill.discountBillId;
                        articleVoucher.discountMoney = bill.discountMoney;

                        upLoadGoodsToCrm.rVoucherDiscArtciles.Add(articleVoucher);
                    }
                }
            }

            // The result object is created before the call and passed by ref, so it is non-null
            // even when the upload fails. Callers should test the returned bool, which simply
            // mirrors the CrmDeal result.
            UpLoadGoodsRes = new ConsumUploadGoodsToCrmOutputParam();
            bool res = CrmService.Deal.CrmDeal.UpLoadGoodsToCrm(upLoadGoodsToCrm, ref UpLoadGoodsRes, ref msgInfo);

            if (!res)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 退货把商品信息传到CRM
        /// </summary>
        public static bool UpGoodsToCRMForBack(TicketInfo ticket, out CrmService.Data.BackUploadGoodsToCrmOutputParam UpLoadGoodsRes,out MsgInfo msgInfo)
        {
            msgInfo = new MsgInfo();
            UpLoadGoodsRes = null;

            string projectCode = "";
            // The lookup's message replaces the MsgInfo created just above.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(ticket.VellavanNo, "", out VELLAVAN vellavan, out msgInfo);

            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            else
                projectCode = vellavan.projectCode;

            // ticket.Oldjzrq is parsed without failing. A non-empty value that does not parse
            // leaves DateTime.MinValue, and that value is what gets formatted into Pre_sale_date.
            // The local is named DateTime, but DateTime.Now below still binds to the static
            // property.
            DateTime DateTime;
            DateTime.TryParse(ticket.Oldjzrq, out DateTime);

            UploadGoodsToCrm upLoadGoodsToCrm = new UploadGoodsToCrm();
            upLoadGoodsToCrm.rSaleBillHead = new RSaleBillHead();
            upLoadGoodsToCrm.rSaleBillHead.BillId = ticket.Jlbh;
            upLoadGoodsToCrm.rSaleBillHead.OrderNo = ticket.OrderNo;
            // Pre_sale_date is set only when an original date is present. Otherwise it stays at
            // the header's default.
            if (!string.IsNullOrEmpty(ticket.Oldjzrq)) {
                upLoadGoodsToCrm.rSaleBillHead.Pre_sale_date = DateTime.ToString("yyyy-MM-dd");
            }
            upLoadGoodsToCrm.rSaleBillHead.PosId = ticket.VellavanNo;
            // Unlike the sale upload, AccountDate here is today's date rather than the
            // GetJZRQByRCL date.
            upLoadGoodsToCrm.rSaleBillHead.AccountDate = DateTime.Now.ToString("yyyy-MM-dd");
            upLoadGoodsToCrm.rSaleBillHead.SaleTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            upLoadGoodsToCrm.rSaleBillHead.Cashier = (ticket.SKYInfo.PersonCode);
            if (ticket.Vip != null)
            {
                upLoadGoodsToCrm.rSaleBillHead.VipId = (ticket.Vip.cardId);
                upLoadGoodsToCrm.rSaleBillHead.VipCode = (ticket.Vip.cardCode);
            }
            // Returns are always sent with BillType 1. They point at the original sale through
            // OriginalBillId and OriginalPosId.
            upLoadGoodsToCrm.rSaleBillHead.BillType = 1;
            upLoadGoodsToCrm.rSaleBillHead.OriginalBillId = ticket.OldJlbh;
            upLoadGoodsToCrm.rSaleBillHead.OriginalPosId = ticket.OldVellavanNo;

            for (int i = 0; i < ticket.GoodsList.Count; i++)
            {
                Goods item = new Goods();
                RSaleBillArticle rSaleBillArticle = new RSaleBillArticle();
                item = ticket.GoodsList[i];
                // Returned lines are renumbered by position just as sales are, so later CrmInx
                // matching applies to this ticket's own order of lines.
                item.CrmInx = i;
                rSaleBillArticle.Inx =item.CrmInx;
                // Inx_Old links each returned line to its number in the original sale. It comes
                // from CrmInxOld, which this method reads but does not set.
                rSaleBillArticle.Inx_Old = item.CrmInxOld;
                if (projectCode == ProjectCode.NCR_XM_JS_JSL.ToString())
                {
                    rSaleBillArticle.DeptCode = item.DeptId.ToString();
                }
                else
                {
                    rSaleBillArticle.DeptCode = item.DeptCode;
                }
                rSaleBillArticle.ArticleCode = item.Code;
                rSaleBillArticle.ArticleId = item.Id;
                rSaleBillArticle.SaleNum = item.SaleCount;
                // For NCR_XM_JX_BLHX and NCR_XM_HZ_STYX the amount keeps its own sign and also
                // subtracts DecreasePreferential, which ProcessMbJzByCRM filled. Every other
                // project sends the net amount forced negative. For example, SaleMoney 1000 with
                // Discount 200 gives -8.0 in the default branch; the special branch with
                // DecreasePreferential 100 gives 7.0.
                if (projectCode == ProjectCode.NCR_XM_JX_BLHX.ToString() || projectCode == ProjectCode.NCR_XM_HZ_STYX.ToString())
                {
                    rSaleBillArticle.SaleMoney = (item.SaleMoney - item.Discount - item.DecreasePreferential) / 100.0;
                }
                else
                {
                    rSaleBillArticle.SaleMoney = -Math.Abs((item.SaleMoney - item.Discount) / 100.0);
                }
                // The CRMMBJZ app setting is read once per line. A value of Y, in any case, makes
                // DiscMoney exclude DecreaseDiscount, and DecreaseDiscount is always sent on its
                // own as DecDiscMoney. For example, Discount 300 and DecreaseDiscount 100 give
                // DiscMoney 2.0 with the setting and 3.0 without it.
                var MBJZ = ConfigurationManager.AppSettings["CRMMBJZ"];
                if (!string.IsNullOrEmpty(MBJZ) && MBJZ.ToUpper() == "Y")
                {
                    rSaleBillArticle.DiscMoney = (item.Discount-item.DecreaseDiscount) / 100.0;
                }
                else
                {
                    rSaleBillArticle.DiscMoney = item.Discount / 100.0;
                }
                rSaleBillArticle.VipDiscMoney = item.MemberDiscount / 100.0;
                rSaleBillArticle.DecDiscMoney = item.DecreaseDiscount / 100.0;
                // Without a vipbill, VipDiscRate and VipDiscBillId keep their defaults.
                if (item.vipbill != null)
                {
                    rSaleBillArticle.VipDiscRate = item.vipbill.DiscountRate;
                    rSaleBillArticle.VipDiscBillId = item.vipbill.BillId;
                }
                // Returns never set IsNoCent, whatever the VELLAVAN no-cent list holds.
                rSaleBillArticle.IsNoCent = false;
                rSaleBillArticle.IsNoProm = false;
                rSaleBillArticle.ShopId = item.ShopId.ToString();
                upLoadGoodsToCrm.rSaleBillArtciles.Add(rSaleBillArticle);
            }

            UpLoadGoodsRes = new BackUploadGoodsToCrmOutputParam();
            bool res = CrmService.Deal.CrmDeal.BackUpLoadGoodsToCrm(upLoadGoodsToCrm, ref UpLoadGoodsRes, ref msgInfo);

            if (!res)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Sends the ticket's payments to CalDecMoneyToCrm, returns the total it reports in
        /// totalDecMoney, and spreads the per-line amounts onto the goods. When CrmServiceBillId is
        /// not positive it returns at once with totalDecMoney 0 and msgInfo null, so a null msgInfo
        /// means no error. When payList is given, it replaces ticket.PayList as the source of
        /// payments.
        /// </summary>
        public static void ProcessMbJzByCRM(TicketInfo ticket, out double totalDecMoney, out MsgInfo msgInfo, List<TicketPayItem> payList = null)
        {
            totalDecMoney = 0d;
            string outMessage = "";
            msgInfo = null;

            if (ticket.CrmServiceBillId <= 0)
                return;

            try
            {
                double decMoney = 0;
                CalDecMoneyToCrmReq req = new CalDecMoneyToCrmReq();
                req.ServerBillId = ticket.CrmServiceBillId;
                req.Sktno = ticket.VellavanNo;
                int PayMoney = 0;
                // Payment type 16 is left out of both the request and the running PayMoney total.
                // The two branches differ only in which list they read.
                if (payList != null)
                {
                    foreach (TicketPayItem item in payList)
                    {
                        if (item.PayType == 16) continue;
                        PayMoney = PayMoney + item.PayAmount;
                        RPayment crmPay = new RPayment();
                        crmPay.Id = item.PayCode;
                        crmPay.PayedMoney = item.PayAmount;
                        crmPay.Name = item.PayName;
                        crmPay.PaymentType = item.PayType;
                        req.PaymentList.Add(crmPay);
                    }
                }
                else
                {
                    if (ticket.PayList != null)
                    {
                        foreach (TicketPayItem item in ticket.PayList)
                        {
                            if (item.PayType == 16) continue;
                            PayMoney = PayMoney + item.PayAmount;
                            RPayment crmPay = new RPayment();
                            crmPay.Id = item.PayCode;
                            crmPay.PayedMoney = item.PayAmount;
                            crmPay.Name = item.PayName;
                            crmPay.PaymentType = item.PayType;
                            req.PaymentList.Add(crmPay);
                        }
                    }
                }

                // If the payments, compared by absolute value, do not match SaleMoney +
                // TotalDecDiscount, the gap is added to every Id 1 entry, or to a new Id 1 entry
                // with PaymentType 0. With at most one Id 1 entry, the payments then sum to the
                // ticket total. For example, SaleMoney 10000, TotalDecDiscount 500 and payments of
                // 9000 give a gap of 1500. A total of -9000 against payments of 9000 counts as a
                // match.
                if (System.Math.Abs(ticket.SaleMoney + ticket.TotalDecDiscount) != System.Math.Abs(PayMoney))
                {
                    bool isFind = false;
                    foreach (RPayment pay in req.PaymentList)
                    {
                        if (pay.Id == 1)
                        {
                            pay.PayedMoney = pay.PayedMoney + ticket.SaleMoney + ticket.TotalDecDiscount - PayMoney;
                            isFind = true;
                        }
                    }
                    if (!isFind)
                    {
                        RPayment crmPay = new RPayment();
                        crmPay.Id = 1;
                        crmPay.PayedMoney = ticket.SaleMoney + ticket.TotalDecDiscount - PayMoney;
                        crmPay.Name = "模拟现金";
                        crmPay.PaymentType = 0;
                        req.PaymentList.Add(crmPay);
                    }
                }

                // Both reductions are cleared before the call. Lines that CRM does not return end
                // at 0, repeated calls do not accumulate, and a failed call leaves them cleared.
                foreach (Goods goods in ticket.GoodsList)
                {
                    goods.DecreaseDiscount = 0;
                    goods.DecreasePreferential = 0;
                }

                List<RSaleBillArticleDecMoney> decMoneyArticleList = new List<RSaleBillArticleDecMoney>();

                var isSuccess = CrmService.Deal.CrmDeal.CalDecMoneyToCrm(req, ref outMessage, ref decMoney, ref decMoneyArticleList);
                // On failure the CRM text is appended to the error message, and totalDecMoney
                // stays 0.
                if (!isSuccess)
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("满减计算有误！" + outMessage);
                    return;
                }

                totalDecMoney = decMoney;

                // Each returned line is matched to goods by CrmInx == ArticleInx, using the
                // numbering from the sale upload. DecMoneyIsExpense 1 sends the amount to
                // DecreasePreferential, and any other value sends it to DecreaseDiscount. Amounts
                // come back unscaled, so they are multiplied by 100 and passed to RoundMoney; for
                // example, 2.5 is passed as 250.0.
                if (decMoneyArticleList != null && decMoneyArticleList.Count > 0)
                {
                    foreach (RSaleBillArticleDecMoney decMoneyItem in decMoneyArticleList)
                    {
                        foreach (Goods goods in ticket.GoodsList)
                        {
                            if (goods.CrmInx == decMoneyItem.ArticleInx)
                            {
                                if (decMoneyItem.DecMoneyIsExpense == 1)
                                {
                                    goods.DecreasePreferential = CommonUtils.RoundMoney(decMoneyItem.DecMoney * 100);
                                }
                                else
                                {
                                    goods.DecreaseDiscount = CommonUtils.RoundMoney(decMoneyItem.DecMoney * 100);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported through msgInfo with totalDecMoney 0. The
                // goods' reductions may already have been cleared.
                CommonService.LogHelper.Error("订单" + ticket.OrderNo + "订单满减计算异常！", ex);
                totalDecMoney = 0d;
                msgInfo = CommonService.PubData.ErrorMsg.E2001("满减计算有误！" + ex.Message);
            }
        }

        /// <summary>
        /// 预交易
        /// </summary>
        public static bool PrepareTransaction(TicketInfo ticketInfo, int returnVoucherMemberID, int grantVoucherMemberID, List<TicketPayItem> orderPayList, out CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut prepareCheckRes, out string msg)
        {
            msg = "";
            prepareCheckRes = null;

            // A non-positive CrmServiceBillId fails at once and leaves prepareCheckRes null.
            if (ticketInfo.CrmServiceBillId <= 0)
            {
                msg = "预提交失败！crm交易号无效！";
                return false;
            }

            try
            {

                RPrepareCheckReq rPrepareCheckReq = new RPrepareCheckReq();
                //01.crm交易号
                rPrepareCheckReq.CrmBillId = ticketInfo.CrmServiceBillId;

                // Jylx 1 always sends ReturnFlag 1. Any other Jylx falls back to the sign of
                // TotalMoney, so Jylx 2 with TotalMoney -100 also gives 1.
                if (ticketInfo.Jylx == 1)
                {
                    rPrepareCheckReq.ReturnFlag = 1;
                }
                else
                {
                    if (ticketInfo.TotalMoney < 0)
                    {
                        rPrepareCheckReq.ReturnFlag = 1;
                    }
                    else
                    {
                        rPrepareCheckReq.ReturnFlag = 0;
                    }
                }


                rPrepareCheckReq.BillId = ticketInfo.Jlbh;

                rPrepareCheckReq.Sktno = ticketInfo.VellavanNo;

                rPrepareCheckReq.MemberIdToReturnVoucher = returnVoucherMemberID;

                rPrepareCheckReq.MemberIdToGrantVoucher = grantVoucherMemberID;

                // Payments come from ticketInfo.PayList. A payment whose nonzero amount equals
                // PayAmount_tax_share would have a net of 0 and is skipped. Zero-amount payments
                // pass this test and are still sent.
                foreach (TicketPayItem ticketPayItem in ticketInfo.PayList)
                {
                    if (ticketPayItem.PayAmount == ticketPayItem.PayAmount_tax_share && ticketPayItem.PayAmount != 0)
                    {
                        continue;
                    }
                    // With CRMMBJZ set to Y, type 16 is also skipped, which lines up with
                    // ProcessMbJzByCRM, where type 16 is always dropped.
                    var MBJZ = ConfigurationManager.AppSettings["CRMMBJZ"];
                    if (!string.IsNullOrEmpty(MBJZ) && MBJZ.ToUpper() == "Y")
                    {
                        if (ticketPayItem.PayType == 16)
                        {
                            continue;
                        }
                    }

                    RPayment rPayment = new RPayment();
                    rPayment.Id = ticketPayItem.PayCode;
                    rPayment.Name = ticketPayItem.PayName;
                    // Only the part outside the tax share is reported. For example, PayAmount 1000
                    // with PayAmount_tax_share 200 gives 800.
                    rPayment.PayedMoney = ticketPayItem.PayAmount - ticketPayItem.PayAmount_tax_share;
                    rPayment.PaymentType = ticketPayItem.PayType;
                    rPrepareCheckReq.PayMents.Add(rPayment);
                }

                prepareCheckRes = new JsCrmReturnParamfromJmPrepareCheckOut();
                bool result = CrmService.Deal.CrmDeal.PrepareCheckOutRSaleBillToCrm(rPrepareCheckReq, ref prepareCheckRes, ref msg);

                if (!result)
                {
                    msg = "预提交失败！" + msg;
                    return false;
                }

                // After a successful call, BillCent goes into Jyjf. Each goods line takes Cent
                // from the entry whose ArticleInx equals its CrmInx, and lines without a match
                // keep their previous Cent.
                ticketInfo.Jyjf = prepareCheckRes.BillCent;
                foreach (Goods goods in ticketInfo.GoodsList)
                {
                    if (prepareCheckRes.RSaleBillArticleCent.Count > 0)
                    {
                        foreach (RSaleBillArticleCent cent in prepareCheckRes.RSaleBillArticleCent)
                        {
                            if (goods.CrmInx == cent.ArticleInx)
                            {
                                goods.Cent = cent.Cent;
                            }
                        }
                    }
                }
                msg = "预提交成功";

            }
            catch (Exception)
            {
                // Any exception gives a generic message and false. By then prepareCheckRes may
                // already hold a response, and Jyjf or Cent may be partly updated.
                msg = "预提交失败！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 正式提交
        /// </summary>
        public static bool ConfirmCommitTransaction(string fdbh, string sktno, string orderNo, int ServerBillId, int memberIdGrantVoucher, string memberNo, out CrmService.Data.JsCrmReturnParamFromCheckOut checkOutRes, out string msg)
        {
            // checkOutRes is created before any check, so it is never null on return, even on the
            // early failure path.
            checkOutRes = new JsCrmReturnParamFromCheckOut();
            msg = string.Empty;

            if (ServerBillId <= 0)
            {
                msg = "正式提交失败！crm交易号无效！";
                return false;
            }

            // The request is built only from the parameters; no ticket object is read or changed.
            CheckoutToCrmReq req = new CheckoutToCrmReq();
            req.CrmBillId = ServerBillId;
            req.Sktno = sktno;
            req.MemberNo = memberNo;
            req.MemberIdToGrantVoucher = memberIdGrantVoucher;
            req.StoreId = fdbh;
            req.OrderNo = orderNo;
            try
            {
                bool result = CrmService.Deal.CrmDeal.CheckoutToCrm(req, ref checkOutRes, ref msg);
                if (!result)
                {
                    if (CommonUtils.CheckVersionBig("1.29") || BaseService.Common.VELLAVANProc.GetProjectCode(sktno,"105") == ProjectCode.CRM.ToString()) //增加CRM重发机制，CRM正式交易失败后，定时发起交易，增加这个机制的目的是为了减少交易的等待时间
                    {
                        OrderDB.SavePOS_CRMREDO(req);   //保证CRM正式失败后的交易再第一次发交易没成功的情况下也可以补正式成功
                    }
                    // On either failure branch, the message CheckoutToCrm returned in msg is
                    // replaced by a generic failure text.
                    msg = "正式提交失败！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. msg keeps whatever CheckoutToCrm had set before
                // throwing, and no redo record is saved on this path.
                CommonService.LogHelper.Error("CRM正式提交", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 把商品信息上传到CRM
        /// </summary>
        public static bool UpGoodsToCRM_FromThirdParty(R_PosOrderInfo ticketInfo, out CrmService.Data.ConsumUploadGoodsToCrmOutputParam UpLoadGoodsRes,out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            UpLoadGoodsRes = null;

            // The project code is fetched with an empty cashier number and "105", whereas the
            // return variant passes ticketInfo.cashierNo. It steers StoreId, Xsbj and the per-line
            // flags below.
            var projectCode = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");

            UploadGoodsToCrm upLoadGoodsToCrm = new UploadGoodsToCrm();
            upLoadGoodsToCrm.rSaleBillHead = new RSaleBillHead();
            upLoadGoodsToCrm.rSaleBillHead.BillId = ticketInfo.flowNo;
            upLoadGoodsToCrm.rSaleBillHead.PosId = ticketInfo.cashierNo;
            // Both dates come from the order itself rather than from GetJZRQByRCL or the clock.
            upLoadGoodsToCrm.rSaleBillHead.AccountDate = ticketInfo.jzrq.ToString("yyyy-MM-dd");
            upLoadGoodsToCrm.rSaleBillHead.SaleTime = ticketInfo.saleTime.ToString("yyyy-MM-dd HH:mm:ss");
            upLoadGoodsToCrm.rSaleBillHead.Cashier = (ticketInfo.personID.ToString());
            // Only a positive vipid is sent, and VipCode is never set for third-party orders.
            if (ticketInfo.vipid > 0)
            {
                upLoadGoodsToCrm.rSaleBillHead.VipId = ticketInfo.vipid;   
            }
            // A negative totalMoney gives BillType 1; zero or positive gives 0.
            if (ticketInfo.totalMoney < 0)
            {
                upLoadGoodsToCrm.rSaleBillHead.BillType = 1;
            }
            else {
                upLoadGoodsToCrm.rSaleBillHead.BillType = 0;
            }

            // Chevron sends storeId_virtual as the store; every other project sends storeId.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Chevron.ToString()))
            {
                upLoadGoodsToCrm.rSaleBillHead.StoreId = ticketInfo.storeId_virtual;
            }
            else {
                upLoadGoodsToCrm.rSaleBillHead.StoreId = ticketInfo.storeId;
            }

            // Xsbj is 1 only for HuzhuTc or ZZLY orders whose ddly is above 4. For example,
            // HuzhuTc with ddly 5 gives 1, and with ddly 4 gives 0.
            if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(ProjectCode.HuzhuTc.ToString()) || projectCode.Equals(ProjectCode.ZZLY.ToString())) && ticketInfo.ddly > 4)
            {
                upLoadGoodsToCrm.rSaleBillHead.Xsbj = 1;
            }
            else {
                upLoadGoodsToCrm.rSaleBillHead.Xsbj = 0;
            }

            for (int i = 0; i < ticketInfo.goodsList.Count; i++)
            {
                R_PosGoodsItemInfo item = new R_PosGoodsItemInfo();
                RSaleBillArticle rSaleBillArticle = new RSaleBillArticle();
                item = ticketInfo.goodsList[i];
                // Inx defaults to the list position, but a non-empty crmInx, which must parse as
                // an integer, takes priority. An empty crmInx is filled with the position. For
                // example, lines with crmInx "3" and "" get Inx 3 and 1, and the second line's
                // crmInx becomes "1".
                rSaleBillArticle.Inx = i;
                if (!string.IsNullOrEmpty(item.crmInx))
                {
                    rSaleBillArticle.Inx = int.Parse(item.crmInx);
                }
                else
                {
                    item.crmInx = i.ToString();
                }
                //上传crm的行号需要与crm传入的商品UID做对应
                if(!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.NCR_XM_HZ_STYX.ToString()))
                {
                    // This override comes after crmInx has been filled, so for this project Inx
                    // and crmInx can differ.
                    rSaleBillArticle.Inx = item.inx;
                }
                rSaleBillArticle.Inx_Old = -1;
                // Version "805" sends storeId left-padded with '0' to four characters, so "12"
                // becomes "0012". Longer ids pass through unchanged.
                if (ticketInfo.version.Equals("805"))
                {
                    rSaleBillArticle.DeptCode = ticketInfo.storeId.PadLeft(4, '0');
                }
                else {
                    rSaleBillArticle.DeptCode = item.deptCode;
                }
                rSaleBillArticle.ArticleCode = item.code;
                rSaleBillArticle.ArticleId = item.id;
                rSaleBillArticle.SaleNum = item.count;
                // Amounts are the order's own values divided by 100, with no Discount subtracted
                // as in UpGoodsToCRM. Member discount data is sent as zeros.
                rSaleBillArticle.SaleMoney = item.amount / 100.0;
                rSaleBillArticle.DiscMoney = item.discount / 100.0;
                rSaleBillArticle.VipDiscMoney = 0;
                rSaleBillArticle.VipDiscRate = 0;
                rSaleBillArticle.VipDiscBillId = 0;


                // IsNoCent is always false and IsNoDecM always true. IsNoProm is true for ZZLY, or
                // for Hzty with ddly 7, and false otherwise.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.ZZLY.ToString()))
                {
                    rSaleBillArticle.IsNoCent = false;
                    rSaleBillArticle.IsNoProm = true;
                    rSaleBillArticle.IsNoDecM = true;
                }
                else {
                    rSaleBillArticle.IsNoCent = false;
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Hzty.ToString()) && ticketInfo.ddly == 7)
                    {
                        rSaleBillArticle.IsNoProm = true;
                    }
                    else { 
                        rSaleBillArticle.IsNoProm = false;
                    }
                    rSaleBillArticle.IsNoDecM = true;
                }

                upLoadGoodsToCrm.rSaleBillArtciles.Add(rSaleBillArticle);
            }

            UpLoadGoodsRes = new ConsumUploadGoodsToCrmOutputParam();
            bool res = CrmService.Deal.CrmDeal.UpLoadGoodsToCrm(upLoadGoodsToCrm, ref UpLoadGoodsRes, ref msgInfo);

            // UpLoadGoodsRes is non-null after the call even when res is false.
            return res;
        }

        /// <summary>
        /// 退货把商品信息传到CRM
        /// </summary>
        public static bool UpGoodsToCRMForBack_FromThirdParty(R_PosOrderInfo ticketInfo, out CrmService.Data.BackUploadGoodsToCrmOutputParam UpLoadGoodsRes, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = new CommonService.PubData.MsgInfo();
            UpLoadGoodsRes = null;

            // The project code is looked up for this order's cashierNo with "105".
            var projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");

            UploadGoodsToCrm upLoadGoodsToCrm = new UploadGoodsToCrm();
            upLoadGoodsToCrm.rSaleBillHead = new RSaleBillHead();
            upLoadGoodsToCrm.rSaleBillHead.BillId = ticketInfo.flowNo;
            upLoadGoodsToCrm.rSaleBillHead.PosId = ticketInfo.cashierNo;
            upLoadGoodsToCrm.rSaleBillHead.AccountDate = ticketInfo.jzrq.ToString("yyyy-MM-dd");
            upLoadGoodsToCrm.rSaleBillHead.SaleTime = ticketInfo.saleTime.ToString("yyyy-MM-dd HH:mm:ss");
            upLoadGoodsToCrm.rSaleBillHead.Cashier = ticketInfo.personID.ToString();
            if (ticketInfo.vipid > 0)
            {
                upLoadGoodsToCrm.rSaleBillHead.VipId = ticketInfo.vipid;
            }

            // Returns always use BillType 1 and point at the original bill through flowNoOld and
            // cashierNoOld.
            upLoadGoodsToCrm.rSaleBillHead.BillType = 1;
            upLoadGoodsToCrm.rSaleBillHead.OriginalBillId = ticketInfo.flowNoOld;
            upLoadGoodsToCrm.rSaleBillHead.OriginalPosId = ticketInfo.cashierNoOld;

            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Chevron.ToString()))
            {
                upLoadGoodsToCrm.rSaleBillHead.StoreId = ticketInfo.storeId_virtual;
            }
            else
            {
                upLoadGoodsToCrm.rSaleBillHead.StoreId = ticketInfo.storeId;
            }

            if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(ProjectCode.HuzhuTc.ToString()) || projectCode.Equals(ProjectCode.ZZLY.ToString())) && ticketInfo.ddly > 4)
            {
                upLoadGoodsToCrm.rSaleBillHead.Xsbj = 1;
            }
            else
            {
                upLoadGoodsToCrm.rSaleBillHead.Xsbj = 0;
            }

            for (int i = 0; i < ticketInfo.goodsList.Count; i++)
            {
                R_PosGoodsItemInfo item = new R_PosGoodsItemInfo();
                RSaleBillArticle rSaleBillArticle = new RSaleBillArticle();
                item = ticketInfo.goodsList[i];
                // Inx follows the same rule as the sale variant, but an empty crmInx is not filled
                // in here.
                rSaleBillArticle.Inx = i;
                if (!string.IsNullOrEmpty(item.crmInx)) {
                    rSaleBillArticle.Inx = int.Parse(item.crmInx);
                }

                rSaleBillArticle.Inx_Old = -1;
                // Only the CRM project sends an original line number, parsed from crmInx, so
                // crmInx "2" gives Inx 2 and Inx_Old 2. All other projects send -1.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.CRM.ToString()))
                {
                    rSaleBillArticle.Inx_Old = int.Parse(item.crmInx);
                }

                if (ticketInfo.version.Equals("805"))
                {
                    rSaleBillArticle.DeptCode = ticketInfo.storeId.PadLeft(4, '0');
                }
                else
                {
                    rSaleBillArticle.DeptCode = item.deptCode;
                }
                rSaleBillArticle.ArticleCode = item.code;
                rSaleBillArticle.ArticleId = item.id;
                rSaleBillArticle.SaleNum = item.count;
                rSaleBillArticle.SaleMoney = item.amount / 100.0;
                rSaleBillArticle.DiscMoney = item.discount / 100.0;
                rSaleBillArticle.VipDiscMoney = 0;
                rSaleBillArticle.VipDiscRate = 0;
                rSaleBillArticle.VipDiscBillId = 0;

                // The flags match the sale variant except that there is no Hzty and ddly 7 case,
                // so IsNoProm is true only for ZZLY.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.ZZLY.ToString()))
                {
                    rSaleBillArticle.IsNoCent = false;
                    rSaleBillArticle.IsNoProm = true;
                    rSaleBillArticle.IsNoDecM = true;
                }
                else
                {
                    rSaleBillArticle.IsNoCent = false;
                    rSaleBillArticle.IsNoProm = false;
                    rSaleBillArticle.IsNoDecM = true;
                }

                upLoadGoodsToCrm.rSaleBillArtciles.Add(rSaleBillArticle);
            }

            UpLoadGoodsRes = new BackUploadGoodsToCrmOutputParam();
            bool res = CrmService.Deal.CrmDeal.BackUpLoadGoodsToCrm(upLoadGoodsToCrm, ref UpLoadGoodsRes, ref msgInfo);

            return res;
        }

        /// <summary>
        /// 预交易 第三方销售调用
        /// </summary>
        public static bool PrepareTransaction_FromThirdParty(R_PosOrderInfo ticketInfo,int crmBillid, int returnVoucherMemberID, int grantVoucherMemberID, out CrmService.Data.JsCrmReturnParamfromJmPrepareCheckOut prepareCheckRes, out string msg)
        {
            msg = "";
            prepareCheckRes = null;

            // The code is fetched with an empty cashier number, as in UpGoodsToCRM_FromThirdParty.
            var projectCode = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");

            if (crmBillid <= 0)
            {
                msg = "预提交失败！crm交易号无效！";
                return false;
            }

            try
            {

                RPrepareCheckReq rPrepareCheckReq = new RPrepareCheckReq();
                //01.crm交易号
                rPrepareCheckReq.CrmBillId = crmBillid;
                // Unlike PrepareTransaction there is no Jylx, so ReturnFlag depends only on the
                // sign of totalMoney.
                if (ticketInfo.totalMoney < 0)
                {
                    rPrepareCheckReq.ReturnFlag = 1;
                }
                else
                {
                    rPrepareCheckReq.ReturnFlag = 0;
                }

                rPrepareCheckReq.BillId = ticketInfo.flowNo;

                rPrepareCheckReq.Sktno = ticketInfo.cashierNo;

                rPrepareCheckReq.MemberIdToGrantVoucher = grantVoucherMemberID;

                rPrepareCheckReq.MemberIdToReturnVoucher = returnVoucherMemberID;

                // StoreId uses the same Chevron rule as the uploads, so both requests carry the
                // same store id.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Chevron.ToString()))
                {
                    rPrepareCheckReq.StoreId = ticketInfo.storeId_virtual;
                }
                else
                {
                    rPrepareCheckReq.StoreId = ticketInfo.storeId;
                }

                // Every payment is sent, with its string id parsed as an integer and money passed
                // as it stands. There are no tax-share or type 16 exclusions here.
                foreach (R_PosOrderPayItemInfo ticketPayItem in ticketInfo.payList)
                {
                    RPayment rPayment = new RPayment();
                    rPayment.Id = int.Parse(ticketPayItem.id);
                    rPayment.Name = ticketPayItem.name;
                    rPayment.PayedMoney = ticketPayItem.money;

                    // For ZZLY each payment also lists its share per goods line. Every goods
                    // payment entry whose id matches adds one ArticleShare with that line's
                    // crmInx, so a line with two matching entries adds two shares.
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.ZZLY.ToString()))
                    {

                        if (rPayment.ArticleShareList == null)
                        {
                            rPayment.ArticleShareList = new List<ArticleShare>();
                        }

                        foreach (R_PosGoodsItemInfo item in ticketInfo.goodsList)
                        {
                            if (item.goodsPamentDataList != null && item.goodsPamentDataList.Count > 0)
                            {
                                foreach (R_PosGoodsPamentData gPay in item.goodsPamentDataList)
                                {
                                    if (gPay.id == rPayment.Id)
                                    {
                                        ArticleShare articleShare = new ArticleShare();
                                        articleShare.ArticleInx = item.crmInx;
                                        // The share amount is built from the entry's skje and
                                        // converted to text with MoneyToString.
                                        articleShare.ShareMoney = CommonService.Utils.Common.CommonUtils.MoneyToString(CommonService.Utils.Common.CommonUtils.StringToMoney(articleShare.ShareMoney) + gPay.skje);
                                        rPayment.ArticleShareList.Add(articleShare);//传商品分摊了
                                    }
                                }
                            }
                        }

                    }

                    rPrepareCheckReq.PayMents.Add(rPayment);
                }

                prepareCheckRes = new JsCrmReturnParamfromJmPrepareCheckOut();
                bool result = CrmService.Deal.CrmDeal.PrepareCheckOutRSaleBillToCrm(rPrepareCheckReq, ref prepareCheckRes, ref msg);

                if (!result)
                {
                    // The CRM message is logged before it is prefixed with the failure text
                    // returned to the caller.
                    CommonService.LogHelper.InfoCrm("PrepareTransaction_FromThirdParty", "前置机中转:报错了" + msg, "");
                    msg = "预提交失败！" + msg;
                    return false;
                }

                msg = "预提交成功";

            }
            catch (Exception e)
            {
                // The exception message is logged, but the caller receives only the generic
                // failure text.
                CommonService.LogHelper.InfoCrm("PrepareCheckOutRSaleBillToCrm", "前置机异常了：" + e.Message, "");
                msg = "预提交失败！";
                return false;
            }
            return true;
        }
    }
}
