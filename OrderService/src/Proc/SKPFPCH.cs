/*
 * Reverses the electronic invoice of an earlier sale when goods from it are returned. It reads the
 * original sale's header, items, payments and invoice record from the database, works out how much
 * of that sale could be invoiced, and sends a negative invoice for the returned items to the
 * SKPDZFP web service. ticketInfo describes the return, and its cashierNoOld and flowNoOld point
 * at the original sale, which is rebuilt into a separate R_PosOrderInfo. The invoiceable share of
 * the payments is spread over the original items by their amounts, and the same rate is applied to
 * each returned item. A returned item that completes a full return instead gets what is left of
 * its invoiced amount. Lookup failures are logged and gathered in one flag that is checked before
 * the service call, after a FPJL_XDTH row may already have been inserted.
 */
using CommonService.PubData;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using PosVo = OrderService.Data;
using OrderService.SKPDZFP;

namespace OrderService.Proc
{
    /// <summary>
    /// Holds only the static reversal routine; there is no instance state, so every value lives in
    /// locals of one call.
    /// </summary>
    public class SKPFPCH
    {
        /// <summary>
        /// 撤销支付行
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool dzfpCanclePay(OrderService.Data.R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            // flag starts true and is cleared by each failed lookup, but processing carries on so
            // that every missing piece gets logged before the method gives up.
            bool flag = true;
            msgInfo = null;
            // Rebuilt from the database for the original sale, not copied from ticketInfo; its
            // goods and pay lists are filled by the queries below and hold the original invoice
            // split.
            OrderService.Data.R_PosOrderInfo originalTicketInfo = new OrderService.Data.R_PosOrderInfo();
            originalTicketInfo.goodsList = new List<PosVo.R_PosGoodsItemInfo>();
            originalTicketInfo.payList = new List<PosVo.R_PosOrderPayItemInfo>();

            try
            {
                StringBuilder s = new StringBuilder(); //SQL脚本信息
                System.Object objSql = new System.Object();
                System.Object objSqlParameterWhere = new System.Object();

                s.Clear();
                int billingCount = 0;
                // Counts invoice records for the original sale. More than one record ends the
                // method early; zero or one lets processing go on.
                s.Append("select COUNT(*) AS COUNT from FPJL WHERE SKTNO= :SKTNO AND JLBH = :JLBH ");
                objSql = new
                {
                    SKTNO = ticketInfo.cashierNoOld,
                    JLBH = (int)ticketInfo.flowNoOld
                };
                DataTable dtBillCount = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtBillCount != null && dtBillCount.Rows.Count > 0)
                {
                    billingCount = CommonService.Utils.Db.DbUtils.GetInt(dtBillCount.Rows[0]["COUNT"]);
                }
                else
                {
                    CommonService.LogHelper.Info("查FPJL失败！","");
                    // A failed lookup clears flag and processing continues. The method returns
                    // false before the web service call below.
                    flag = false;
                }
                // With several invoice records the method returns true with a message asking for a
                // manual invoice, and no reversal is sent.
                if (billingCount > 1)
                {
                    msgInfo = ErrorMsg.E2001("请开具手工发票！");
                    return true;
                }
                

                s.Length = 0;
                bool isThsale = false;
                
                // A row in SKTXSJL for the original sale switches every later sale query to the
                // SKT-prefixed tables; otherwise the XSJL family is used.
                s.Append("select SKY from SKTXSJL WHERE SKTNO = :SKTNO AND JLBH = :JLBH ");
                dtBillCount = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtBillCount != null && dtBillCount.Rows.Count > 0)
                {
                    isThsale = true;
                }

                s.Length = 0;
                int isBilling = 0;
                int totalAmount = 0;
                // DZFP_DZBJ becomes isBilling, which gates the FPJL_XDTH insert, and XSJE becomes
                // totalAmount, which is stored there as JYJE.
                s.Append("select DZFPDJ_BJ,XSJE from ");
                if (isThsale)
                {
                    s.Append(" SKTXSJL ");
                }
                else
                {
                    s.Append(" XSJL ");
                }
                s.Append(" WHERE SKTNO= :SKTNO AND JLBH = :JLBH ");
                dtBillCount = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtBillCount != null && dtBillCount.Rows.Count > 0)
                {
                    isBilling = CommonService.Utils.Db.DbUtils.GetInt(dtBillCount.Rows[0]["DZFPDJ_BJ"]);
                    totalAmount = CommonService.Utils.Db.DbUtils.GetMoney(dtBillCount.Rows[0]["XSJE"]);
                    originalTicketInfo.totalMoney = totalAmount;
                }
                else
                {
                    CommonService.LogHelper.Info("查XSJL失败！", "");
                    flag = false;
                }

                s.Length = 0; //开票商品信息
                // Item lines are joined to their ticket rows on SKTNO, JLBH and TCKT_INX, so each
                // result row is one sold item of the original sale.
                s.Append(" select A.TCKT_INX,A.INX,A.SP_ID,A.XSSL, A.LSDJ, A.XSJE, A.YHJE, A.ZKJE from");
                if (isThsale)
                {
                    s.Append(" SKTXSJLC A,SKTXSJLT B");
                }
                else
                {
                    s.Append(" XSJLC A,XSJLT B ");
                }
                s.Append(" where A.SKTNO=B.SKTNO and A.JLBH=B.JLBH and A.TCKT_INX =B.TCKT_INX ");
                s.Append(" AND A.SKTNO= :SKTNO AND A.JLBH = :JLBH "); 
                DataTable dtBilling = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                DataTable dtBility = null;
                if (dtBilling != null && dtBilling.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBilling.Rows.Count; i++)
                    {
                        OrderService.Data.R_PosGoodsItemInfo goodsItem = new PosVo.R_PosGoodsItemInfo();
                        goodsItem.tickInx_old = CommonService.Utils.Db.DbUtils.GetInt(dtBilling.Rows[i]["TCKT_INX"]);
                        goodsItem.inx_old = CommonService.Utils.Db.DbUtils.GetInt(dtBilling.Rows[i]["INX"]);
                        goodsItem.id = CommonService.Utils.Db.DbUtils.GetInt(dtBilling.Rows[i]["SP_ID"]);
                        goodsItem.count = CommonService.Utils.Db.DbUtils.GetDouble(dtBilling.Rows[i]["XSSL"]);
                        goodsItem.price = CommonService.Utils.Db.DbUtils.GetMoney(dtBilling.Rows[i]["LSDJ"]);
                        goodsItem.amount = CommonService.Utils.Db.DbUtils.GetMoney(dtBilling.Rows[i]["XSJE"]);
                        goodsItem.discount = CommonService.Utils.Db.DbUtils.GetMoney(dtBilling.Rows[i]["ZKJE"]);
                        originalTicketInfo.totalMoney += goodsItem.amount;
                        s.Length = 0;
                        // THSL is the quantity of this line already returned; without a matching
                        // row it is taken as 0. It is later compared with count to spot a full
                        // return.
                        s.Append(" select THSL from QTTHSL");
                        s.Append(" where SKTNO= :SKTNO AND JLBH = :JLBH AND TCKT_INX = :TCKT_INX AND INX = :INX AND SP_ID = :SP_ID ");
                        objSqlParameterWhere = new
                        {
                            SKTNO = ticketInfo.cashierNoOld,
                            JLBH = (int)ticketInfo.flowNoOld,
                            TCKT_INX = goodsItem.tickInx_old,
                            INX = goodsItem.inx_old,
                            SP_ID = goodsItem.id,
                        };
                        dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSqlParameterWhere);
                        if (dtBility != null && dtBility.Rows.Count > 0)
                        {
                            goodsItem.ythcount = CommonService.Utils.Db.DbUtils.GetDouble(dtBility.Rows[0]["THSL"]);
                        }
                        else
                        {
                            goodsItem.ythcount = 0;
                        }


                        s.Length = 0; //开票商品明细
                        // The product's tax rate comes from SPXX, and a tax-exempt flag MS_BJ of 1
                        // forces the rate to 0 so no tax is split out of that item.
                        s.Append(" select XXSL,MS_BJ from SPXX   where  SP_ID = :SP_ID");
                        objSqlParameterWhere = new
                        {
                            SP_ID = goodsItem.id,
                        };
                        dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSqlParameterWhere);
                        if (dtBility != null && dtBility.Rows.Count > 0)
                        {
                            goodsItem.taxfree = CommonService.Utils.Db.DbUtils.GetInt(dtBility.Rows[0]["MS_BJ"]);
                            if (goodsItem.taxfree == 1)
                                goodsItem.xxsl = 0;
                            else
                                goodsItem.xxsl = CommonService.Utils.Db.DbUtils.GetDouble(dtBility.Rows[0]["XXSL"]);
                        }
                        else
                        {
                            goodsItem.ythcount = 0;
                        }

                        originalTicketInfo.goodsList.Add(goodsItem);
                    }
                }
                else
                {
                    CommonService.LogHelper.Info("查商品信息失败！", "");
                    flag = false;
                }


                s.Length = 0; //开票支付信息
                // Each payment line is joined to SKFS for its name, type and KPBJ flag, which
                // decides below whether that payment counts towards the invoice.
                s.Append(" select A.SKFS,B.NAME,B.TYPE,A.SKJE,A.YYJE,B.KPBJ,B.YHQID from ");
                if (isThsale)
                {
                    s.Append(" SKTXSJLM ");
                }
                else
                {
                    s.Append(" XSJLM ");
                }
                s.Append(" A, SKFS B ,VELLAVAN C ");
                s.Append(" where  A.SKFS = B.CODE and A.SKTNO = C.SKTNO ");
                s.Append(" AND A.SKTNO= :SKTNO AND A.JLBH = :JLBH ");

                DataTable dtPay = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtPay != null && dtPay.Rows.Count > 0)
                {
                    for (int i = 0; i < dtPay.Rows.Count; i++)
                    {
                        OrderService.Data.R_PosOrderPayItemInfo payItem = new OrderService.Data.R_PosOrderPayItemInfo();
                        payItem.id = CommonService.Utils.Db.DbUtils.GetInt(dtPay.Rows[i]["SKFS"]).ToString();
                        payItem.name = CommonService.Utils.Db.DbUtils.GetString(dtPay.Rows[i]["NAME"]);
                        payItem.type = CommonService.Utils.Db.DbUtils.GetInt(dtPay.Rows[i]["TYPE"]).ToString();
                        payItem.money = CommonService.Utils.Db.DbUtils.GetMoney(dtPay.Rows[i]["SKJE"]);
                        payItem.extraMoney = CommonService.Utils.Db.DbUtils.GetMoney(dtPay.Rows[i]["YYJE"]);
                        payItem.kpbj = CommonService.Utils.Db.DbUtils.GetInt(dtPay.Rows[i]["KPBJ"]);
                        payItem.yhqid = CommonService.Utils.Db.DbUtils.GetInt(dtPay.Rows[i]["YHQID"]);
                        // A payment's total is the paid money plus YYJE; only payments flagged as
                        // invoiceable use this total.
                        payItem.totalMoney = payItem.money + payItem.extraMoney;
                        originalTicketInfo.payList.Add(payItem);
                    }
                }
                else
                {
                    CommonService.LogHelper.Info("查支付信息失败！", "");
                    flag = false;
                }

                // Payments with kpbj 1 add their full total to KPBJ; the rest add only their money
                // to NOKPBJ. For example, a payment of 800 plus 20 extra with kpbj 1 and a coupon
                // of 200 with kpbj 0 give KPBJ 820 and NOKPBJ 200.
                int KPBJ = 0; int NOKPBJ = 0;
                foreach (PosVo.R_PosOrderPayItemInfo payItem in originalTicketInfo.payList)
                {
                    if (payItem.kpbj == 1)
                    {
                        KPBJ += payItem.totalMoney;
                    }
                    else
                    {
                        NOKPBJ += payItem.money;
                    }
                }

                //计算商品的总金额
                int amount = 0;
                foreach (PosVo.R_PosGoodsItemInfo goods in originalTicketInfo.goodsList)
                {
                    amount += goods.amount;
                }
                //当可开票金额大于商品总金额的时候，超额部分放入不开票标志的金额里面
                if (KPBJ > amount)
                {
                    // For example, KPBJ 1200 against item amounts of 1000 moves 200 to NOKPBJ and
                    // caps KPBJ at 1000, so the invoice never exceeds the goods.
                    NOKPBJ = NOKPBJ + (KPBJ - amount);
                    KPBJ = amount;
                }

                int invoiceAmount = KPBJ;
                // Whatever was summed into totalMoney above is replaced here by the invoiceable
                // amount, which is the HSJE written to FPJL_XDTH.
                originalTicketInfo.totalMoney = invoiceAmount;

                //待开票金额和商品原价总金额比例
                double amountRate = 0;
                // If the item amounts sum to zero the rate is 0, so every per-item split below is
                // zero instead of NaN or infinity.
                amountRate = amount == 0 ? 0 : (double)invoiceAmount / (double)amount;

                int temp = 0; //每种商品已开票累计金额
                //重新计算每种商品开票标准（价税合计）
                for (int i = 0; i < originalTicketInfo.goodsList.Count; i++)
                {
                    PosVo.R_PosGoodsItemInfo goods = originalTicketInfo.goodsList[i];
                    if (i == originalTicketInfo.goodsList.Count - 1)
                    {
                        // The last item takes the remainder instead of a rounded share, so the
                        // item amounts always add up exactly to invoiceAmount: the last item gets
                        // invoiceAmount minus the running total of the earlier rounded shares. For
                        // example, 100 over items of 300, 300 and 400 (rate 0.1) gives 30, 30 and
                        // then 100 minus 60, that is 40.
                        temp = invoiceAmount - temp;
                        goods.je = temp;
                        // Tax is taken out of the tax-inclusive amount as je times rate over one
                        // plus rate. For example, je 113 at rate 0.13 gives 113 × 0.13 / 1.13 =
                        // 13.
                        goods.se = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.je * goods.xxsl / (1 + goods.xxsl));
                        originalTicketInfo.taxtotal = originalTicketInfo.taxtotal + goods.se;
                    }
                    else
                    {
                        // Earlier items each get their amount times the rate, rounded by
                        // RoundMoney, and the rounded value is added to temp for the last item's
                        // remainder.
                        goods.je = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.amount * amountRate);
                        temp += goods.je;
                        goods.se = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.je * goods.xxsl / (1 + goods.xxsl));
                        originalTicketInfo.taxtotal = originalTicketInfo.taxtotal + goods.se;
                    }
                }

                int goodsIndex = 0;
                //根据每种商品的开票标准，重新计算每种商品的单价
                foreach (PosVo.R_PosGoodsItemInfo goods in originalTicketInfo.goodsList)
                {
                    // This loop walks the list by index alongside the foreach, so goodsIndex must stay
                    // in step with the enumeration order. The unit price is the invoiced amount
                    // per unit, rounded to 8 decimal places.
                    double price = Math.Round(originalTicketInfo.goodsList[goodsIndex].je / originalTicketInfo.goodsList[goodsIndex].count, 8);
                    // thPrice is the per-unit invoiced price; the three double amounts are the
                    // invoiced net, tax and gross of this original item, used when a return
                    // completes it.
                    goods.thPrice = price;
                    goods.taxfreeamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(originalTicketInfo.goodsList[goodsIndex].je - originalTicketInfo.goodsList[goodsIndex].se);
                    goods.tax = CommonService.Utils.Common.CommonUtils.MoneyToDouble(originalTicketInfo.goodsList[goodsIndex].se);
                    goods.taxamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(originalTicketInfo.goodsList[goodsIndex].je);
                    goodsIndex++;
                }

                //开票结果
                bool flagResult = true;
                // billStatus stays -1 without a record. The buyer, date and invoice code and
                // number are loaded only when STATUS is 0; otherwise they are sent as empty
                // strings.
                int billStatus = -1;
                string BILLING_NAME = "";
                string BILLING_MOBILE = "";
                string BILLING_DATE = "";
                string FPDM = "";
                string FPHM = "";
                s.Length = 0; //开票记录查询
                s.Append(" select STATUS,BUYERNAME,PHONE,KPRQ,FPDM,FPHM from FPJL  ");
                s.Append(" WHERE SKTNO= :SKTNO AND JLBH = :JLBH ");
                // objSql still holds the original sale's SKTNO and JLBH here; it is replaced by
                // the store key further down, so this query must stay before that.
                dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtBility != null && dtBility.Rows.Count > 0)
                {
                    billStatus = CommonService.Utils.Db.DbUtils.GetInt(dtBility.Rows[0]["STATUS"]);
                    if (billStatus == 0)
                    {
                        BILLING_NAME = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["BUYERNAME"]);
                        BILLING_MOBILE = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["PHONE"]);
                        BILLING_DATE = CommonService.Utils.Db.DbUtils.GetDate(dtBility.Rows[0]["KPRQ"]).ToString();
                        FPDM = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["FPDM"]);
                        FPHM = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["FPHM"]);
                    }
                }
                else
                {
                    flagResult = false;
                    CommonService.LogHelper.Info("开票记录查询失败！", "");
                    flag = false;
                }

                //电子发票主档/退货单主档
                int rtnInfo = -1;
                // The insert and its rollback both go through this provider.
                IDataProvider sqlProvider = CommonService.Utils.Db.DbHelper.PosProvider();
                // The FPJL_XDTH row is written only when the original sale is marked as invoiced
                // (isBilling 1) and its invoice record was found.
                if (isBilling == 1 & flagResult)
                {                                                    
                    s.Length = 0; //退货单档案信息
                    s.Append(" insert into FPJL_XDTH(SKTNO_TH,JLBH_TH,KPRQ,HSJE,SKTNO,JLBH,JYJE)  ");
                    s.Append(" values(:SKTNO_TH,:JLBH_TH,:KPRQ,:HSJE,:SKTNO,:JLBH,:JYJE)  ");
                    objSqlParameterWhere = new
                    {
                        SKTNO_TH = ticketInfo.cashierNo,
                        JLBH_TH = (int)ticketInfo.flowNo,
                        KPRQ = DateTime.Now,
                        HSJE = originalTicketInfo.totalMoney,
                        SKTNO = ticketInfo.cashierNoOld,
                        JLBH = (int)ticketInfo.flowNoOld,
                        JYJE = totalAmount,
                    };
                    // Exactly one affected row counts as success; anything else rolls back through
                    // the provider and returns false with a save-failure message.
                    rtnInfo = CommonService.Utils.Db.DbHelper.InsertOrUpdateSql(sqlProvider, s.ToString(), objSqlParameterWhere);
                    if (rtnInfo != 1)
                    {
                        msgInfo = ErrorMsg.E2001("FPJL_XDTH", "保存失败！", "");
                        CommonService.Utils.Db.DbHelper.RollBackTransaction(sqlProvider);
                        return false;
                    }
                }
                string SELLER_NAME = "";
                string SELLER_PHONE = "";
                string SELLER_ADDRESS = "";
                string SELLER_TAXCODE = "";                //销货方纳税人识别号
                string SELLER_CONTACT = "";
                string str = "";

                //发票查询 获取开票方信息
                s.Length = 0; //开票方基础信息
                // Seller details come from DZFP_DZB keyed by the store id; SFRZ_NN goes into str
                // and is passed to CancelPay next to HTTP_CH.
                s.Append(" select KPRMC,FDLXDH,FDDZ,SH,HTTP_CH,SFRZ_NN from DZFP_DZB WHERE FDBH = :FDBH  ");
                objSql = new
                {
                    FDBH = ticketInfo.storeId,
                };
                dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                if (dtBility != null && dtBility.Rows.Count > 0)
                {
                    SELLER_NAME = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["KPRMC"]);
                    SELLER_PHONE = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["FDLXDH"]);
                    SELLER_ADDRESS = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["FDDZ"]);
                    SELLER_TAXCODE = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["SH"]);
                    SELLER_CONTACT = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["HTTP_CH"]);
                    str = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["SFRZ_NN"]);
                }
                else
                {
                    flagResult = true;
                    CommonService.LogHelper.Info("开票信息查询失败！","");
                    flag = false;
                }
                
                // Each returned item gets its tax rate and SSDM code from SPXX; SSDM becomes spbm
                // in the invoice line, and tax-exempt items again get rate 0.
                for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                {
                    s.Length = 0; //开票商品明细
                    s.Append(" select XXSL,SSDM,MS_BJ from SPXX WHERE SP_ID = :SP_ID ");
                    objSql = new
                    {
                        SP_ID = ticketInfo.goodsList[i].id,
                    };
                    dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSql);
                    if (dtBility != null && dtBility.Rows.Count > 0)
                    {
                        ticketInfo.goodsList[i].taxfree = CommonService.Utils.Db.DbUtils.GetInt(dtBility.Rows[0]["MS_BJ"]);
                        if (ticketInfo.goodsList[i].taxfree == 1)
                            ticketInfo.goodsList[i].xxsl = 0;
                        else
                            ticketInfo.goodsList[i].xxsl = CommonService.Utils.Db.DbUtils.GetDouble(dtBility.Rows[0]["XXSL"]);
                        ticketInfo.goodsList[i].ssdm = CommonService.Utils.Db.DbUtils.GetString(dtBility.Rows[0]["SSDM"]);
                    }
                    else
                    {
                        flagResult = true;
                        CommonService.LogHelper.Info("开票信息查询失败！","");
                        flag = false;
                    }
                }

                // A returned item that matches an original item by inx_old and id, where that
                // original item's count equals its already-returned quantity, is treated as the
                // final return of that line.
                foreach (PosVo.R_PosGoodsItemInfo ticketgoods in originalTicketInfo.goodsList)
                {
                    foreach (PosVo.R_PosGoodsItemInfo goods in ticketInfo.goodsList)
                    {
                        if ((ticketgoods.count - ticketgoods.ythcount == 0) && (goods.inx_old == ticketgoods.inx_old && goods.id == ticketgoods.id))
                        {
                            // For such an item the amounts are the original invoiced amounts minus
                            // the sums already reversed in FPJL_CH_SP, so repeated partial returns
                            // add up to the original invoice. For example, 400 invoiced with 300
                            // already reversed leaves 100.
                            s.Length = 0; //发票冲红关系档
                            s.Append(" select SUM(XSSL) AS XSSL,SUM(HSJE) AS HSJE,SUM(BHSJE) AS BHSJE,SUM(SE) AS SE,SUM(SL) AS SL from FPJL_CH_SP  ");
                            s.Append(" where SKTNO = :SKTNO AND JLBH =  :JLBH  AND TCKT_INX = :TCKT_INX AND INX = :INX AND SP_ID = :SP_ID");
                            objSqlParameterWhere = new
                            {
                                SKTNO = ticketInfo.cashierNoOld,
                                JLBH = (int)ticketInfo.flowNoOld,
                                TCKT_INX = ticketgoods.tickInx_old,
                                INX = ticketgoods.inx_old,
                                SP_ID = ticketgoods.id,
                            };
                            dtBility = CommonService.Utils.Db.DbHelper.SelectAll(s.ToString(), objSqlParameterWhere);
                            if (dtBility != null && dtBility.Rows.Count > 0)
                            {
                                goods.thPrice = ticketgoods.thPrice;
                                int hsje = CommonService.Utils.Db.DbUtils.GetMoney(dtBility.Rows[0]["HSJE"]);
                                int bhsje = CommonService.Utils.Db.DbUtils.GetMoney(dtBility.Rows[0]["BHSJE"]);
                                int se = CommonService.Utils.Db.DbUtils.GetMoney(dtBility.Rows[0]["SE"]);
                                goods.taxamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(CommonService.Utils.Common.CommonUtils.StringToMoney(ticketgoods.taxamt + "") - hsje);
                                goods.taxfreeamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(CommonService.Utils.Common.CommonUtils.StringToMoney(ticketgoods.taxfreeamt + "") - bhsje);
                                goods.tax = CommonService.Utils.Common.CommonUtils.MoneyToDouble(CommonService.Utils.Common.CommonUtils.StringToMoney(ticketgoods.tax + "") - se);
                                // end marks the item as settled so the proportional recalculation
                                // below leaves it alone.
                                goods.end = true;
                            }
                            // Only the first matching returned item is used for each original
                            // item, whether or not the sums were found.
                            break;
                        }
                    }
                }

                SKPDZFP.BillingDetail[] goodsArray = new SKPDZFP.BillingDetail[ticketInfo.goodsList.Count];
                for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                {
                    if (!ticketInfo.goodsList[i].end)
                    {
                        temp = 0;

                        PosVo.R_PosGoodsItemInfo goods = ticketInfo.goodsList[i];
                        // Other returned items reuse the rate of the original sale. For example,
                        // amount 500 at rate 0.8 gives je 400, and at tax rate 0.13 the tax is
                        // about 46.02 before RoundMoney.
                        goods.je = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.amount * amountRate);
                        goods.se = CommonService.Utils.Common.CommonUtils.RoundMoney(goods.je * goods.xxsl / (1 + goods.xxsl));
                        double price = Math.Round(ticketInfo.goodsList[i].je / ticketInfo.goodsList[i].count, 8);
                        goods.thPrice = price;
                        goods.xxsl = ticketInfo.goodsList[i].xxsl;
                        goods.taxfreeamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goods.je - goods.se);
                        goods.tax = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goods.se);
                        goods.taxamt = CommonService.Utils.Common.CommonUtils.MoneyToDouble(goods.je);

                        CommonService.LogHelper.Info("开票：", "退货商品的goods.taxfreeamt = " + goods.taxfreeamt + "    goods.tax == " + goods.tax + "    goods.taxamt == " + goods.taxamt, ticketInfo.orderNo);
                    }
                }
                                     
                // Each returned item becomes one BillingDetail with negated amounts and a quantity
                // string prefixed with a minus sign; the array keeps the order of
                // ticketInfo.goodsList.
                for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                {
                    SKPDZFP.BillingDetail info = new SKPDZFP.BillingDetail();
                    // Amounts are held as integers, so thPrice is divided by 100 before it is
                    // written as the price string.
                    info.price = (ticketInfo.goodsList[i].thPrice / 100).ToString();
                    info.num = ("-" + ticketInfo.goodsList[i].count).ToString();
                    info.taxrate = ticketInfo.goodsList[i].xxsl.ToString();
                    info.unit = ticketInfo.goodsList[i].unit;
                    info.goodsname = ticketInfo.goodsList[i].name;
                    info.hsbz = "1";
                    info.spbm = ticketInfo.goodsList[i].ssdm;
                    info.fphxz = "0";
                    info.taxfreeamt = (ticketInfo.goodsList[i].taxfreeamt * -1).ToString();
                    info.tax = (ticketInfo.goodsList[i].tax * -1).ToString();
                    info.taxamt = (ticketInfo.goodsList[i].taxamt * -1).ToString();
                    info.tckt_inx = ticketInfo.goodsList[i].tickInx_old;
                    info.inx = ticketInfo.goodsList[i].inx_old;
                    info.sp_id = ticketInfo.goodsList[i].id;
                    info.xssl = ticketInfo.goodsList[i].count;
                    info.hsje = ticketInfo.goodsList[i].taxamt * -1;
                    info.bhsje = ticketInfo.goodsList[i].taxfreeamt * -1;
                    info.se = ticketInfo.goodsList[i].tax * -1;
                    info.sl = ticketInfo.goodsList[i].xxsl;
                    // Tax-exempt items also carry the flags lslbs and yhzcbs set to "1" and the
                    // exemption label in zzstsgl.
                    if (ticketInfo.goodsList[i].taxfree == 1)
                    {
                        info.lslbs = "1";
                        info.yhzcbs = "1";
                        info.zzstsgl = "免税";
                    }
                    goodsArray[i] = info;
                }
                //开票
                String ISPAPER;  //电子纸质发票标志    1：电子发票；2：纸票；3：电子和纸票
                string CODE = "";//发票代码
                string NO = "";//发票号码
                ISPAPER = "2";
                int billAmount = 0;
                int theBillingNoTaxAmt = 0;
                int theBillingTaxAmt = 0;
                // The invoice totals are rebuilt from the detail strings: each value is parsed
                // back with StringToMoney and its absolute value added, so gross, net and tax are
                // sums of positive integers.
                for (int i = 0; i < goodsArray.Length; i++)
                {
                    CommonService.LogHelper.Info("开票2：", "退货商品的goods.taxfreeamt = " + goodsArray[i].taxfreeamt + "    goods.tax == " + goodsArray[i].tax + "    goods.taxamt == " + goodsArray[i].taxamt, ticketInfo.orderNo);
                    billAmount += Math.Abs(CommonService.Utils.Common.CommonUtils.StringToMoney(goodsArray[i].taxamt));
                    theBillingNoTaxAmt += Math.Abs(CommonService.Utils.Common.CommonUtils.StringToMoney(goodsArray[i].taxfreeamt));
                    theBillingTaxAmt += Math.Abs(CommonService.Utils.Common.CommonUtils.StringToMoney(goodsArray[i].tax));
                }

                // The FPJL_XDTH insert above has already run by this point.
                if (!flag)
                {
                    return false;
                }
                try
                {
                    SKPDZFP.WebService1SoapClient client = new SKPDZFP.WebService1SoapClient();

                    // The reference sent as v_FJH is cashierNoOld padded on the left with 'A' to
                    // six characters followed by flowNoOld padded with zeros to ten; for example
                    // "12" and 345 give "AAAA12" + "0000000345".
                    string sktno = ticketInfo.flowNoOld.ToString().PadLeft(10, '0');
                    string jlbh = ticketInfo.cashierNoOld.PadLeft(6, 'A');
                    string v_FJH = jlbh + sktno;
                    // The totals are negated and converted with MoneyToDouble before sending; NO
                    // and CODE are filled by the service through ref parameters.
                    int result = client.CancelPay(CommonService.Utils.Common.CommonUtils.MoneyToDouble(billAmount * -1), CommonService.Utils.Common.CommonUtils.MoneyToDouble(theBillingNoTaxAmt * -1), CommonService.Utils.Common.CommonUtils.MoneyToDouble(theBillingTaxAmt * -1), SELLER_CONTACT, str,
                        BILLING_NAME, BILLING_MOBILE, v_FJH, BILLING_DATE, SELLER_NAME, SELLER_PHONE, SELLER_ADDRESS, SELLER_TAXCODE, ISPAPER, FPDM, FPHM, goodsArray, ref NO, ref CODE);
                    // A result other than 0 is a refused reversal. It is reported as failure with
                    // the message and serial number that the service returned.
                    if (result != 0)
                    {
                        msgInfo = ErrorMsg.E2001("CancelPay", CODE, NO);
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // A failing service call is logged and returns false with msgInfo left null.
                    CommonService.LogHelper.Error("dzfpCanclePay调用发票接口异常！", ex);
                    return false;
                }
            }
            catch (Exception oEx)
            {
                // Any other exception, including one from the database helpers, ends in this log
                // and the method returns false.
                CommonService.LogHelper.Error("dzfpCanclePay异常！", oEx);
                flag = false;
            }
            return flag;
        }
    }
}
