/*
 * Turns a completed sale order into a prepared return order and reports the amounts the till must
 * refund. OrderBackPrepare checks the request, the till configuration and the original order, then
 * builds the return lines: every line negated for a full return, or matching lines scaled by the
 * requested quantity for a partial one. It creates the return order, adds optional card,
 * tax-certificate, presale-date and member data to it, and groups the lines by salesperson or
 * department. It then runs payment preparation and an optional e-invoice reversal before filling
 * the response. msgInfo is threaded through every call, and the final result depends on it still
 * being null. GetMaxJLBH fills in the current jlbh for a till.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

using CommonService.Utils.Common;
using OrderService.Data;
using OrderService.Order;
using CommonService.PubData;
using CommonService.CrmData;
using BaseService.Common;
using CommonService.Utils.Db;
using CrmService.Deal;
using CrmService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using DataProvider;
using CommonService.Pos_Interface;
using ThirdPartyInterface.DZFP_LORROZA_CH;
using ThirdPartyInterface.ThirdPay;
using CommonService;

namespace OrderService.Proc
{
    /// <summary>
    /// 订单通用处理类
    /// </summary>
    public partial class OrderCommProc
    {
        #region 退货准备
        /// <summary>
        /// 退货准备
        /// </summary>
        /// <returns></returns>
        public static bool OrderBackPrepare(String SMG_hyid, P_OrderBackPrepare paramInfo, out R_OrderBackPrepare backPrepareOut, out MsgInfo msgInfo)
        {
            // Both out values are set first so every early return leaves them defined;
            // backPrepareOut stays null on any failure path.
            msgInfo = null;
            backPrepareOut = null;
            // Offline mode is read from app settings and compared case-insensitively through
            // ToUpper, so "y" also blocks returns; a missing or empty value means online.
            String offlineflag = ConfigurationManager.AppSettings["isOffline"];
            if (!string.IsNullOrEmpty(offlineflag) && offlineflag.ToUpper() == "Y")
            {
                msgInfo = ErrorMsg.E2001("脱机不支持退货");
                return false;
            }
            // The null check comes before any field of paramInfo is read; every check below
            // assumes it passed.
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("退货准备", "数据缺失", "");
                return false;
            }

            if (string.IsNullOrEmpty(paramInfo.ddly))
            {
                msgInfo = ErrorMsg.E2001("订单来源无效");
                return false;
            }
            // Only an order type that parses to 1 is accepted, so "01" also passes. A non-numeric
            // value makes int.Parse throw instead of returning false.
            if (string.IsNullOrEmpty(paramInfo.ddlx) || int.Parse(paramInfo.ddlx) != 1)
            {
                msgInfo = ErrorMsg.E2001("订单类型无效");
                return false;
            }
            //验证原订单
            if (string.IsNullOrEmpty(paramInfo.oldOrderNo))
            {
                msgInfo = ErrorMsg.E2001("原订单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorCode))
            {
                msgInfo = ErrorMsg.E2001("收款员无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("收款台无效");
                return false;
            }
            VELLAVAN vellavanInfo = null;
            // The call's own result is not tested; success is judged only by vellavanInfo being
            // filled, and its message is replaced when the config is missing.
            VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanInfo, out msgInfo);
            if (vellavanInfo == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置!");
                return false;
            }
            int copyFlag = 0;
            // copyFlag chosen here is passed to every later read of the original order, its goods
            // and its member, so all of them read the same source; a negative value means the
            // lookup failed.
            bool flag = OrderDB.GetOrderFlag(paramInfo.storeCode, paramInfo.oldOrderNo, paramInfo.jlbh, paramInfo.sktno, paramInfo.ddly, out copyFlag);
            if (!flag || copyFlag < 0)
            {
                msgInfo = ErrorMsg.E2001("订单查询失败！");
                return false;
            }
            TicketInfo orderInfo = null;
            // storeCode must be numeric here and in every later int.Parse. When no order is found,
            // the message set by GetOrderInfo is returned unchanged.
            orderInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.oldOrderNo, out msgInfo, "", "", copyFlag);//根据订单号查订单
            if (orderInfo == null)
            {
                return false;
            }
            // Only orders with Status 1 and Jylx 0 (sale orders) can be returned.
            if (orderInfo.Status != 1 || orderInfo.Jylx != 0)
            {
                msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                return false;
            }
            if (orderInfo.Jylx != 0)
            {
                msgInfo = ErrorMsg.E2001("此订单不是销售订单，不允许此操作！");
                return false;
            }
            // Checks the requested orderNo and oldOrderNo together; false means a return for this
            // original order is already in progress.
            bool isAllow = OrderDB.CheckOrderRefund(int.Parse(paramInfo.storeCode), paramInfo.sktno, paramInfo.orderNo, paramInfo.oldOrderNo);
            if (!isAllow)
            {
                msgInfo = ErrorMsg.E2001("此订单已经再退货中，不允许此操作！");
                return false;
            }

            #region 订单信息
            TicketInfo ticketinfo = new TicketInfo();
            ticketinfo.StoreCode = paramInfo.storeCode;
            ticketinfo.Jylx = 1;//退单

            ticketinfo.Ddly = int.Parse(paramInfo.ddly); //聚合支付访问
            ticketinfo.VellavanNo = paramInfo.sktno;

            ticketinfo.OldOrderNo = paramInfo.oldOrderNo;
            #endregion
            #region 获取订单商品
            List<CommonService.PubData.Goods> orderGoodsList = new List<CommonService.PubData.Goods>();
            // Loads the original lines with the same copyFlag; a null or empty list stops the
            // return.
            orderGoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), ticketinfo.OldOrderNo, out msgInfo, copyFlag, 1, false);
            if (orderGoodsList == null || orderGoodsList.Count <= 0)
            {
                msgInfo = ErrorMsg.E2001("此订单无商品");
                return false;
            }
            // Collects the lines that go onto the return order, either the whole loaded list or
            // only the matched lines.
            List<CommonService.PubData.Goods> actGoodsList = new List<CommonService.PubData.Goods>();

            //如果不填goodslist，说明是整退
            if (paramInfo.goodsList == null || paramInfo.goodsList.Count <= 0)
            {
                //整退
                //订单中变负值
                foreach (CommonService.PubData.Goods goods in orderGoodsList)
                {
                    // A full return is refused once any line shows an earlier refund. The check
                    // runs inside the loop, so earlier lines are already negated in memory when it
                    // fails, but nothing is saved.
                    if (goods.HasedRefundCount > 0)
                    {
                        msgInfo = ErrorMsg.E2001("已经退过不能整退！");
                        return false;
                    }
                    // Returns store quantities and amounts as negatives, so each figure of the
                    // loaded line is negated in place.
                    goods.SaleCount = -goods.SaleCount;
                    // With returnTax the tax figures are negated along with the sale; without it
                    // TaxAmount and Ms_wsjg are zeroed while the tax-free amounts and counts are
                    // still negated.
                    if (paramInfo.returnTax)
                    {
                        goods.Ms_wsjg = -goods.Ms_wsjg;
                        goods.TaxAmount = -goods.TaxAmount;
                        goods.TaxFreeAmount = -goods.TaxFreeAmount;// 免税金额
                        goods.TaxFreeAmount_TaxedProduct = -goods.TaxFreeAmount_TaxedProduct;// 税控商品的免税金额
                        goods.Freetax_count = -goods.Freetax_count;
                        goods.Tax_count = -goods.Tax_count;
                    }
                    else
                    {
                        goods.TaxAmount = 0;
                        goods.Ms_wsjg = 0;
                        goods.TaxFreeAmount = -goods.TaxFreeAmount;
                        goods.TaxFreeAmount_TaxedProduct = -goods.TaxFreeAmount_TaxedProduct;
                        goods.Freetax_count = -goods.Freetax_count;
                        goods.Tax_count = -goods.Tax_count;
                    }

                    goods.SaleMoney = -goods.SaleMoney;

                    // The original grouping indexes are copied to the _old fields here because the
                    // salesperson grouping further down overwrites SubGoodsInx and SubTicktInx.
                    goods.SubGoodsInx_old = goods.SubGoodsInx;
                    goods.SubTicktInx_old = goods.SubTicktInx;

                    goods.ProcessingFee = -goods.ProcessingFee; //税控加工费
                    goods.ProcessingFee_WB = -goods.ProcessingFee_WB; //税外加工费

                    // Lines with discount bills have each bill negated; lines without any fall
                    // back to the discount fields kept on the line itself.
                    if (goods.DiscountBillList != null && goods.DiscountBillList.Count > 0)
                    {
                        foreach (GoodsDiscountBill gdbDiscountBill in goods.DiscountBillList)
                        {
                            gdbDiscountBill.DiscountMoney = -gdbDiscountBill.DiscountMoney;
                            gdbDiscountBill.DiscountMoneyOne = -gdbDiscountBill.DiscountMoneyOne;
                            gdbDiscountBill.DiscountCount = -gdbDiscountBill.DiscountCount;
                        }
                    }
                    else
                    {
                        //兼容老订单，老订单商品不存goods_discount_bill表
                        goods.BackDiscount = -goods.BackDiscount;
                        goods.MemberDiscount = -goods.MemberDiscount;
                        goods.DecreaseDiscount = -goods.DecreaseDiscount;
                        goods.ChangeDiscount = -goods.ChangeDiscount;
                        goods.FrontDiscount = -goods.FrontDiscount;
                        goods.DecreasePreferential = -goods.DecreasePreferential; //满减优惠
                    }
                }
                // A full return reuses the loaded list objects directly as the return lines.
                actGoodsList = orderGoodsList;
            }
            else
            {
                //传了商品信息，肯定是部分退
                foreach (R_OrderGoods og in paramInfo.goodsList)
                {
                    // Each requested line is converted to a Goods and must carry a quantity and
                    // amount of zero or below.
                    CommonService.PubData.Goods goods = GoodsAssign(og);//适配新参数下的商品对象
                    //部分退商品数量和金额必须是负数
                    if (goods.SaleCount > 0 || goods.SaleMoney > 0)
                    {
                        msgInfo = ErrorMsg.E2001("商品退货数据错误！数量或者金额需要为负数！");
                        return false;
                    }

                    // Every loaded line with the same GoodsGuid is matched. A requested line with
                    // no match adds nothing and raises no error, and a GoodsGuid listed twice
                    // scales the same loaded object again and adds it a second time.
                    foreach (CommonService.PubData.Goods orderGoods in orderGoodsList)
                    {
                        LogHelper.Info("库里查到的商品金额：" + orderGoods.SaleMoney + "，满百优惠：" + orderGoods.DecreasePreferential, "");

                        if (goods.GoodsGuid == orderGoods.GoodsGuid)
                        {
                            if (goods.Id != orderGoods.Id)
                            {
                                msgInfo = ErrorMsg.E2001("商品(" + goods.BarCode + ")商品id校验失败！原单为：" + orderGoods.Id + "退单为：" + goods.Id);
                                return false;
                            }

                            // Compares the absolute quantity against the quantity on the original
                            // line less HasedRefundCount, so earlier partial returns are counted
                            // by this check.
                            if (Math.Abs(goods.SaleCount) > orderGoods.SaleCount - orderGoods.HasedRefundCount)
                            {
                                // For example, an original quantity of 5 with 2 already refunded
                                // leaves 3, so a request of -4 fails and -3 passes.
                                msgInfo = ErrorMsg.E2001("商品(" + goods.BarCode + ")商品数量校验失败！原单为：" + orderGoods.SaleCount + "退单为：" + (goods.SaleCount));
                                return false;
                            }
                            //税外的不参与退货计算
                            if (Math.Abs(goods.SaleMoney) > orderGoods.SaleMoney + orderGoods.TaxAmount)
                            {
                                msgInfo = ErrorMsg.E2001("商品(" + goods.BarCode + ")商品销售金额校验失败！原单为：" + orderGoods.SaleMoney + "退单为：" + (goods.SaleMoney));
                                return false;
                            }

                            // The ratio takes the sign of the requested quantity, so every field
                            // scaled by it turns negative like the full-return branch. It is taken
                            // against the full original quantity, not the quantity left after
                            // earlier refunds.
                            double percent = goods.SaleCount / orderGoods.SaleCount;
                            // The quantity is copied from the request instead of being scaled.
                            orderGoods.SaleCount = goods.SaleCount;
                            //税控的跟退
                            if (paramInfo.returnTax)
                            {
                                // Each figure is rounded on its own by RoundMoney, so scaled parts
                                // may not add up exactly to the scaled totals.
                                orderGoods.Ms_wsjg = CommonUtils.RoundMoney(orderGoods.Ms_wsjg * percent);
                                orderGoods.TaxAmount = CommonUtils.RoundMoney(orderGoods.TaxAmount * percent);
                                orderGoods.TaxFreeAmount = CommonUtils.RoundMoney(orderGoods.TaxFreeAmount * percent);       // 免税金额
                                orderGoods.TaxFreeAmount_TaxedProduct = CommonUtils.RoundMoney(orderGoods.TaxFreeAmount_TaxedProduct * percent);   // 税控商品的免税金额
                                // Counts are rounded as money and then narrowed back to float.
                                orderGoods.Freetax_count = (float)CommonUtils.RoundMoney(orderGoods.Freetax_count * percent);
                                orderGoods.Tax_count = (float)CommonUtils.RoundMoney(orderGoods.Tax_count * percent);
                            }
                            else
                            {
                                //不退税，这些金额全部变为不开追溯
                                orderGoods.TaxAmount = 0;
                                orderGoods.Ms_wsjg = 0;
                                orderGoods.TaxFreeAmount = CommonUtils.RoundMoney(orderGoods.TaxFreeAmount * percent);       // 免税金额
                                orderGoods.TaxFreeAmount_TaxedProduct = CommonUtils.RoundMoney(orderGoods.TaxFreeAmount_TaxedProduct * percent);   // 税控商品的免税金额
                                orderGoods.Freetax_count = (float)CommonUtils.RoundMoney(orderGoods.Freetax_count * percent);
                                orderGoods.Tax_count = (float)CommonUtils.RoundMoney(orderGoods.Tax_count * percent);
                            }

                            // The return amount is derived from the quantity ratio applied to the
                            // original sale money, not from the amount sent in the request.
                            orderGoods.SaleMoney = CommonUtils.RoundMoney(orderGoods.SaleMoney * percent);
                            orderGoods.ProcessingFee = CommonUtils.RoundMoney(orderGoods.ProcessingFee * percent); //税控加工费
                            orderGoods.ProcessingFee_WB = CommonUtils.RoundMoney(orderGoods.ProcessingFee_WB * percent); //税外加工费


                            // Saves the original grouping indexes before the grouping below
                            // reassigns them, as in the full-return branch.
                            orderGoods.SubGoodsInx_old = orderGoods.SubGoodsInx;
                            orderGoods.SubTicktInx_old = orderGoods.SubTicktInx;


                            if (orderGoods.DiscountBillList != null && orderGoods.DiscountBillList.Count > 0)
                            {
                                foreach (GoodsDiscountBill gdbDiscountBill in orderGoods.DiscountBillList)
                                {
                                    gdbDiscountBill.DiscountMoney = CommonUtils.RoundMoney(gdbDiscountBill.DiscountMoney * percent);
                                    gdbDiscountBill.DiscountMoneyOne = CommonUtils.RoundMoney(gdbDiscountBill.DiscountMoneyOne * percent);
                                    // DiscountCount is scaled without rounding, unlike the money
                                    // fields of the bill.
                                    gdbDiscountBill.DiscountCount = gdbDiscountBill.DiscountCount * percent;
                                }
                            }
                            else
                            {
                                //兼容老订单，老订单商品不存goods_discount_bill表
                                orderGoods.BackDiscount = CommonUtils.RoundMoney(orderGoods.BackDiscount * percent);
                                orderGoods.MemberDiscount = CommonUtils.RoundMoney(orderGoods.MemberDiscount * percent);
                                orderGoods.DecreaseDiscount = CommonUtils.RoundMoney(orderGoods.DecreaseDiscount * percent);
                                orderGoods.ChangeDiscount = CommonUtils.RoundMoney(orderGoods.ChangeDiscount * percent);
                                orderGoods.FrontDiscount = CommonUtils.RoundMoney(orderGoods.FrontDiscount * percent);
                                orderGoods.DecreasePreferential = CommonUtils.RoundMoney(orderGoods.DecreasePreferential * percent);

                                LogHelper.Info("退货商品的满抵金额：" + orderGoods.DecreasePreferential + "，总优惠金额：" + orderGoods.PreferentialMoney, "");
                            }

                            // The loaded object itself is added after being changed in place.
                            actGoodsList.Add(orderGoods);
                        }
                    }
                }
            }

            #endregion

            //老订单如果未记载功能号，设置为当前收银机的
            if (orderInfo.OrderFunction != paramInfo.orderFunction)
            {
                // Later checks such as the presale date update and the member lookup read
                // OrderFunction from the order records, and this value is what the new order is
                // created with.
                paramInfo.orderFunction = orderInfo.OrderFunction;
            }
            // The new order is linked to the original through its order number, till and jlbh, and
            // its order type is fixed to "1".
            P_CreatOrderInfo creatOrderInfo = new P_CreatOrderInfo()
            {
                storeCode = paramInfo.storeCode,
                ddlx = 1 + "",
                ddly = paramInfo.ddly,
                sktno = paramInfo.sktno,
                orderFunction = paramInfo.orderFunction,
                operatorCode = paramInfo.operatorCode,

                oldOrderNo = paramInfo.oldOrderNo,
                oldVellavanNo = orderInfo.VellavanNo,
                oldjlbh = (int)orderInfo.Jlbh,
                returnReason = paramInfo.returnReason,

                xshth = orderInfo.Xshth,//销售号退回
                parentOrderno = orderInfo.ParentOrderno
            };

            R_CreatOrderInfo creatOrderOut;

            // Creates the return order record; its orderNo from creatOrderOut keys every later
            // write and the reload below.
            bool status = OrderProc.CreatOrder(SMG_hyid, creatOrderInfo, out creatOrderOut, out msgInfo);//生成退货订单

            //订单建立完成！
            if (!status)
            {
                return false;
            }

            // The card step runs only when glkkh is sent, against the new order number with type
            // "0" and czlx 2; a failure stops the preparation after the order already exists.
            if (!string.IsNullOrEmpty(paramInfo.glkkh))
            {
                var param = new P_GLK
                {
                    cardNo = paramInfo.glkkh,
                    type = "0",
                    orderNo = creatOrderOut.orderNo,
                    storeCode = paramInfo.storeCode,
                    czlx = 2,
                };
                status = GlkProc.GetGLK(param, out R_GLK outObj, out msgInfo);
                if (!status)
                {
                    return false;
                }
            }

            #region 创建追溯订单
            // Tills with permit_freetax 1 save a certificate record linking the new order to the
            // original, using the same copyFlag.
            if (vellavanInfo.permit_freetax == 1 & status)
            {
                status = TaxOrderDB.SaveBackOrderCertificateInfo(null, int.Parse(paramInfo.storeCode), creatOrderOut.orderNo, paramInfo.oldOrderNo, out msgInfo, copyFlag);
                if (!status)
                {
                    return false;
                }
            }
            #endregion
            #region 预售单退货
            //如果是预售订单，修改预售商付款金额
            if (orderInfo.OrderFunction == (int)OrderFunction.Presale)
            {
                // Dots and slashes in the stored date become dashes before Convert.ToDateTime
                // parses it; a null Oldjzrq throws on Replace and a value that cannot be parsed
                // throws on conversion.
                orderInfo.Oldjzrq = orderInfo.Oldjzrq.Replace(".", "-");
                orderInfo.Oldjzrq = orderInfo.Oldjzrq.Replace("/", "-");
                string yj_jzrq = orderInfo.Oldjzrq;
                string overdueFlag = "";
                // A date before today is replaced by today and marked with overdueFlag "1";
                // otherwise the original date is kept with an empty flag.
                if (Convert.ToDateTime(orderInfo.Oldjzrq) < DateTime.Now.Date)
                {
                    yj_jzrq = DateTime.Now.ToString("yyyy-MM-dd");
                    overdueFlag = "1";
                }
                if (!OrderDB.UpdataORDER_JZRQ_ForPreSale(creatOrderOut.orderNo, yj_jzrq, out msgInfo, orderInfo.Oldjzrq, overdueFlag))
                {
                    return false;
                } 
            }
            #endregion
            #region 准备付款

            // The original order is kept for the invoice ids, and orderInfo is reloaded as the new
            // return order.
            TicketInfo oldOrderInfo = orderInfo;
            orderInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), creatOrderOut.orderNo, out msgInfo);

            if (orderInfo == null)
            {
                //订单丢了！
                return false;
            }

            // A positive jlbh from the request is compared with the till's current value and the
            // larger wins: requested 120 against 118 gives 120, requested 100 against 118 gives
            // 118. long.Parse throws on a non-numeric value.
            if (!string.IsNullOrEmpty(paramInfo.jlbh) && long.Parse(paramInfo.jlbh) > 0)
            {
                long pos_jlbh = OrderProc.GetJLBH(paramInfo.sktno, int.Parse(paramInfo.storeCode));
                if (pos_jlbh <= 0)
                {
                    msgInfo = ErrorMsg.E2001("准备付款,记录编号获取失败！");
                    return false;
                }
                orderInfo.Jlbh = Math.Max(long.Parse(paramInfo.jlbh), pos_jlbh);
            }

            // The reloaded order's lines are replaced by the prepared return lines before grouping
            // and payment preparation.
            orderInfo.GoodsList = actGoodsList;

            // Lines are grouped by PersonId when XPHLY is 2, otherwise by DeptCode. Each line gets
            // SubTicktInx (its group's index) and SubGoodsInx (its position within the group from
            // 0); depts A, B, A give (0,0), (1,0), (0,1).
            var list = new List<ShopEmployeeInfo>();
            var maxInx = 0;
            // configInfo is dereferenced for XPHLY inside the loop with no null check.
            var configInfo = ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
            for (int i = 0; i < orderInfo.GoodsList.Count; i++)
            {
                var exist = false;
                var getIndex = 0;

                var goods = new CommonService.PubData.Goods();
                Person psn = null;//查询营业员的时候需要
                goods = orderInfo.GoodsList[i];
                // The first line always opens group 0. Only this first group looks up the
                // salesperson's department when XPHLY is 2, and a failed lookup aborts the whole
                // preparation.
                if (list.Count == 0)
                {
                    ShopEmployeeInfo p = new ShopEmployeeInfo();
                    p.PersonId = goods.PersonId;
                    if (configInfo.XPHLY == 2)
                    {
                        if (PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, "", goods.PersonId, "2", out psn, out msgInfo) && psn != null)
                        {
                            p.PersonDeptId = psn.PersonDeptId;
                            p.PersonDeptCode = psn.PersonDeptCode;
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                            LogHelper.Info("", $"OrderPrepare", msgInfo.msg ?? "");
                            return false;
                        }
                    }
                    else
                    {
                        p.PersonDeptCode = goods.DeptCode;
                        p.PersonDeptId = goods.DeptId;
                    }
                    p.TicktInx = maxInx;
                    p.MaxInx = 0;
                    list.Add(p);

                    goods.SubGoodsInx = p.MaxInx;
                    goods.SubTicktInx = maxInx;
                }
                else
                {

                    // Linear search for an existing group; the first match wins.
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (configInfo.XPHLY == 2)
                        {
                            if (list[j].PersonId == goods.PersonId)
                            {
                                exist = true;
                                getIndex = j;
                                break;
                            }
                        }
                        else
                        {
                            if (list[j].PersonDeptCode == goods.DeptCode)
                            {
                                exist = true;
                                getIndex = j;
                                break;
                            }
                        }
                    }
                    if (exist)
                    {
                        // MaxInx counts lines already in the group, so the next line takes the
                        // next position.
                        list[getIndex].MaxInx = list[getIndex].MaxInx + 1;
                        goods.SubGoodsInx = list[getIndex].MaxInx;
                        goods.SubTicktInx = getIndex;
                    }
                    else
                    {
                        ShopEmployeeInfo p = new ShopEmployeeInfo();
                        p.PersonDeptCode = goods.DeptCode;
                        p.PersonDeptId = goods.DeptId;
                        // maxInx rises by one with every new group, so it always equals the
                        // group's index in the list; groups added here take DeptCode and DeptId
                        // from the line itself.
                        maxInx++;
                        p.TicktInx = maxInx;
                        p.PersonId = goods.PersonId;
                        p.MaxInx = 0;
                        list.Add(p);

                        goods.SubGoodsInx = p.MaxInx;
                        goods.SubTicktInx = maxInx;
                    }
                }
            }

            // The grouping is attached to the order before payment preparation reads it.
            orderInfo.SalerInfoList = list;

            //读订单SKY
            if (orderInfo.Skyid > 0)
            {
                // The SKY data is loaded only when the new order has a Skyid; a null result aborts
                // with the message from the read.
                orderInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(paramInfo.storeCode), orderInfo.OrderNo, out msgInfo);
                if (orderInfo.SKYInfo == null)
                {
                    return false;
                }
            }          
            //原订单会员信息记起来
            VipCard memberInfo = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), orderInfo.OldOrderNo, copyFlag);
            //U店会员请求crm中台(U店发的商品不带会员信息)
            if (vellavanInfo.crmChannel == 0 && vellavanInfo != null)
            {
                if (memberInfo != null && memberInfo.cardId > 0)
                {
                    var noCrm = ConfigurationManager.AppSettings["NOCRM"];
                    if ((string.IsNullOrEmpty(noCrm) || noCrm.ToUpper() != "Y") && orderInfo.OrderFunction != 7)  //预订
                    {
                        P_GetMemberInfo getMemberInfo = new P_GetMemberInfo();
                        getMemberInfo.ddly = paramInfo.ddly;
                        getMemberInfo.orderNo = orderInfo.OrderNo;
                        getMemberInfo.cardNo = memberInfo.cardId.ToString();
                        getMemberInfo.sktno = orderInfo.VellavanNo;
                        getMemberInfo.storeCode = orderInfo.StoreCode;
                        getMemberInfo.condType = "99"; //userflg0-有会员无交易未付款，1-有会员无交易，2-未付款有交易，3-有会员有交易
                        getMemberInfo.isNew = true;
                        VipCard outputMeber;
                        if (!OrderProc.AddOrderMember(getMemberInfo, out outputMeber, out msgInfo, -2))
                        {
                            return false;
                        }
                        orderInfo.Vip = outputMeber;
                    }
                }
            }
            else if (vellavanInfo.crmChannel == 2)
            {
                if (memberInfo != null && (!string.IsNullOrEmpty(memberInfo.mobile) || !string.IsNullOrEmpty(memberInfo.cardCode)))
                {
                    object obj = null;
                    // The mobile number is used when present; the card code is used only without
                    // one.
                    if (!string.IsNullOrEmpty(memberInfo.mobile))
                    {
                        obj = new
                        {
                            Mobile = memberInfo.mobile,
                            VellavanNo = orderInfo.VellavanNo,
                            StoreCode = orderInfo.StoreCode,
                        };
                    }
                    else
                    {
                        obj = new
                        {
                            MallCardNo = memberInfo.cardCode,
                            VellavanNo = orderInfo.VellavanNo,
                            StoreCode = orderInfo.StoreCode,
                        };
                    }
                    object retObj = null;

                    if (!MaoKuProcNew.QueryMember_MaoKu(obj, out retObj, out msgInfo))
                    {
                        return false;
                    }

                    // The response object is round-tripped through JSON to read its fields by name
                    // as a JObject.
                    var tmpresult = JsonHelper.FromJson<Newtonsoft.Json.Linq.JObject>(JsonHelper.ToJson(retObj));
                    if (tmpresult == null)
                    {
                        msgInfo = ErrorMsg.E2001("订单会员操作", "猫酷会员查询失败！", "");
                        return false;
                    }
                    // Fields missing from the response are passed to DbUtils.GetInt or taken as
                    // returned; discType is always set to 0.
                    memberInfo = new VipCard()
                    {
                        cardId = DbUtils.GetInt(JsonHelper.GetJObjectValue(tmpresult, "ThirdPartyCardID")),
                        cardTypeId = DbUtils.GetInt(JsonHelper.GetJObjectValue(tmpresult, "MallCardTypeID")),
                        cardCode = JsonHelper.GetJObjectValue(tmpresult, "MallCardNo"),
                        mobile = JsonHelper.GetJObjectValue(tmpresult, "Mobile"),
                        birthday = JsonHelper.GetJObjectValue(tmpresult, "Birthday"),
                        cardTypeName = JsonHelper.GetJObjectValue(tmpresult, "MallCardName"),
                        vipName = JsonHelper.GetJObjectValue(tmpresult, "NickName"),
                        validCent = JsonHelper.GetJObjectValue(tmpresult, "Score"),
                        discType = 0,
                    };

                    orderInfo.Vip = memberInfo;


                    // The fetched member is saved on the new order, and any save failure stops the
                    // preparation.
                    if (!OrderDB.SaveMember(int.Parse(orderInfo.StoreCode), orderInfo.OrderNo, orderInfo.VellavanNo, memberInfo, out msgInfo))
                    {
                        return false;
                    }
                }
            }


            //前端传过来的参数
            List<CommonService.PubData.Goods> jsonCouponSaleCountList = null;
            // No front-end coupon or payment lists exist for a return, so both are passed as null.
            List<CommonService.PubData.Goods> jsonPayList = null;

            // The three out lists from PreparePaymoney are not used later in this method.
            bool payFlag = OrderProc.PreparePaymoney(orderInfo, jsonCouponSaleCountList, jsonPayList, out msgInfo, out List<PreSaleDateItem> preSaleDateItemList, out List<R_PromationGoods> lPromationGoods, out List<R_PromationGoods> rpgzpList);
            if (!payFlag) return false;

            #region //顺手冲：如果是电子发票，进行原单冲红操作！
            LogHelper.Info($"vellavan.dzfp_ch_Type={vellavanInfo.dzfp_ch_Type}", "");

            // Reversal runs only for tills with dzfp_ch_Type 0, and only when interface group 800
            // holds an entry with Id 807.
            if (vellavanInfo.dzfp_ch_Type == 0)
            {
                try
                {
                    string sqlStr = null;
                    List<InterfaceParamBase> paramList = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(paramInfo.storeCode, 800, out sqlStr);
                    if (paramList != null)
                    {
                        foreach (var param in paramList)
                        {
                            if (param.Id == 807)
                            {
                                //1目前没有实现电子退票，后面自己实现
                                var oldObj = new
                                {
                                    ordIdOld = $"{oldOrderInfo.StoreCode}-{oldOrderInfo.VellavanNo}-{oldOrderInfo.Jlbh}",
                                    ordIdNew = $"{orderInfo.StoreCode}-{orderInfo.VellavanNo}-{orderInfo.Jlbh}",
                                    storeCode = orderInfo.StoreCode
                                };
                                // ToString on an anonymous object lists its property names and
                                // values, so the log shows both ids.
                                LogHelper.Info($"DZFP_LORROZA_CH={oldObj.ToString()}", "");
                                object newObjRes = null;
                                MsgInfo chMsgInfo = null;
                                if (!DZFPCHProc.General(oldObj, out newObjRes, out chMsgInfo))
                                {
                                    // A failure without its own message gets a generic one;
                                    // otherwise the reversal's message is passed back.
                                    if (chMsgInfo == null)
                                    {
                                        msgInfo = ErrorMsg.E2001("此订单电子发票冲红失败！");
                                    }
                                    else
                                    {
                                        msgInfo = chMsgInfo;
                                    }

                                    return false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the reversal is logged and turned into a failed preparation
                    // with the exception text.
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("发票冲红-异常！" + ex.Message);
                    LogHelper.Error("发票冲红-异常", "", ex);
                    return false;
                }

            }

            #endregion

            backPrepareOut = new R_OrderBackPrepare();
            // The refund total is money minus discount minus the full-reduction amount: -100 -
            // (-10) - (-5) gives -85.
            backPrepareOut.totalAmount = CommonUtils.MoneyToString(orderInfo.TotalMoney - orderInfo.TotalDiscount-orderInfo.TotalDecPreferential);
            backPrepareOut.totalCount = orderInfo.TotalCount.ToString();
            backPrepareOut.totalDiscount = CommonUtils.MoneyToString(orderInfo.TotalDiscount);
            backPrepareOut.decMoney = CommonUtils.MoneyToString(orderInfo.TotalDecDiscount);
            backPrepareOut.decPreferentialMoney = CommonUtils.MoneyToString(orderInfo.TotalDecPreferential);
            backPrepareOut.jlbh = orderInfo.Jlbh.ToString();

            backPrepareOut.serverBillId = orderInfo.CrmServiceBillId.ToString();
            backPrepareOut.orderNo = orderInfo.OrderNo;
            backPrepareOut.sktno = orderInfo.VellavanNo;

            backPrepareOut.orderFunction = orderInfo.OrderFunction;
            backPrepareOut.couponPaybackList = orderInfo.CouponPaybackList;
            backPrepareOut.offerBackCouponList = orderInfo.OfferBackCouponList;
            backPrepareOut.isNeedBuyCent = orderInfo.IsNeedBuyCent;
            backPrepareOut.isNeedVipBackVoucher = orderInfo.IsNeedVipBackVoucher;
            backPrepareOut.needBuyCent = orderInfo.NeedBuyCent;
            backPrepareOut.returnCent = orderInfo.NeedReturnCent;
            backPrepareOut.buyMoney = orderInfo.BuyMoney;
            backPrepareOut.isLottery = orderInfo.Islottery;

            //退货兑换契约卡
            try
            {
                // The point-shortfall query runs for every project except quavolio.
                if (VELLAVANProc.GetProjectCode(orderInfo.VellavanNo, "105") != ((int)ProjectCode.quavolio).ToString())
                {
                    // The shortfall query runs only when the order needs points bought; returnCent
                    // has every dash stripped, so "-300" is sent as "300".
                    if (backPrepareOut.isNeedBuyCent)
                    {
                        BuyCentNeedMoneyRequest sendparam = new BuyCentNeedMoneyRequest();
                        BuyCentNeedMoneyResponse outparam = null;

                        sendparam.needBuyCent = backPrepareOut.returnCent.Replace("-", "");
                        sendparam.sktno = paramInfo.sktno;
                        sendparam.vipId = memberInfo.cardId;

                        // On success the buy amount and stored-value balance replace the values
                        // from the order and msgInfo is cleared. On failure the message set by the
                        // call stays and makes the method return false.
                        flag = CrmService.Deal.CrmDeal.BackQueryBuyCentNeedMoney(sendparam, ref outparam, ref msgInfo);
                        if (flag)
                        {
                            backPrepareOut.buyMoney = outparam.buyMoney;
                            backPrepareOut.czkBalance = outparam.czkBalance;
                            //重置msgInfo，即使需要兑换契约卡也是正常情况
                            msgInfo = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is logged and the method returns false with whatever msgInfo
                // already held.
                LogHelper.Error("查询钱买分异常！", e);
                return false;
            }

            // Success is judged only by msgInfo being null here: a message left by an earlier call
            // that returned true still causes false, although backPrepareOut is already filled.
            if (msgInfo == null)
            {
                return true;
            }
            else
            {
                return false;
            }
            #endregion
        }
        #endregion

        #region 获取流水编号
        /// <summary>
        /// 获取流水编号
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static bool GetMaxJLBH(BaseOrderInfo paramInfo, out BaseOrderInfo result, out MsgInfo msgInfo)
        {
            // A null paramInfo throws on the first field read, because the checks sit outside the
            // try block.
            msgInfo = null;
            result = null;
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("收款台号[sktno]无效！");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("分店编号[storeCode]无效！");
                return false;
            }
            else
            {
                try
                {
                    // A non-numeric storeCode makes int.Parse throw; the catch logs it and returns
                    // false with msgInfo still null.
                    long jlbh = OrderProc.GetJLBH(paramInfo.sktno, int.Parse(paramInfo.storeCode));
                    // The jlbh is written into the caller's object.
                    paramInfo.jlbh = jlbh.ToString();
                    result = new BaseOrderInfo();
                    // result points to the same object as paramInfo, so the caller's input and the
                    // result are one instance carrying the new jlbh.
                    result = paramInfo;
                }
                catch (Exception ex)
                {
                    LogHelper.Error("GetMaxJLBH异常！", ex);
                    return false;
                }
                return true;
            }
        }
        #endregion
    }
}
