/*
 * Writes a finished POS order into the sales database and records coupon write-offs against it.
 * The save methods each take one R_PosOrderInfo and write rows for it. Payment totals go to XSJLM
 * and XSJLMITEM, a single line to XSJLT, a member card row to XSJL_CZKJL, and a head, detail and
 * payment set to the V_SELL tables. SaveCouponDeduSale turns coupon deductions into goods and
 * payment groups, then SaveDeduSaleToJXC writes them in one transaction as a negative sale under
 * "-" plus the cashierNo, linked through CXQJL. SaveCouponDeduSale_Back later copies that
 * write-off with its amounts negated and sets the CXQJL flag so it is reversed only once. Money is
 * held as integers, and a coupon share is scaled by 100 before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using DataProvider;
using OrderService.Data;

namespace OrderService.Order.GARDELIX
{
    /// <summary>
    /// Every static method here catches its own exceptions and logs them through LogHelper instead
    /// of throwing. The bool methods report failure as false and the void ones just stop. Lookups
    /// run through DbHelper.SelectAll with no provider, while writes go through the provider passed
    /// in or through DbHelper.PosProvider().
    /// </summary>
    public class OrderProc_GARDELIX
    {

        #region 销售记录
        /// <summary>
        /// 保存子收款方式
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool SaveXSJLM(IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // b changes only in the catch block. Every other failure leaves the method through an
            // early return false.
            bool b = true;
            try
            {

                List<Payment> paymentList = new List<Payment>();
                // A null payList throws here, and the catch turns that into false. Each pay item
                // is grouped by its main payment code, and its money and extraMoney are added into
                // that group.
                foreach (R_PosOrderPayItemInfo payItemInfo in ticketInfo.payList)
                {
                    // An id of 100 or more is split into a main code and a two-digit sub code. For
                    // "302", skfs is 3 and skzfs is 2. For "7", skfs stays 7 and skzfs stays 0. An
                    // id that is not a number makes int.Parse throw, and the method returns false.
                    int skfs = int.Parse(payItemInfo.id);
                    int skzfs = 0;
                    int skfsMother = int.Parse(payItemInfo.id) / 100;
                    // The split applies only when the quotient is above zero. So "100" becomes
                    // skfs 1 with skzfs 0, and that entry gets no sub item.
                    if (skfsMother > 0)
                    {
                        skfs = skfsMother;
                        skzfs = int.Parse(payItemInfo.id) % 100;
                    }
                    // flag shows whether a group with this main code already exists. If none does,
                    // a new Payment is created after the loop.
                    bool flag = false;
                    foreach (Payment payItem in paymentList)
                    {
                        if (payItem.Id == skfs)
                        {
                            payItem.PayedMoney = payItem.PayedMoney + payItemInfo.money;
                            payItem.yYje = payItem.yYje + payItemInfo.extraMoney;
                            flag = true;
                            // Only split ids carry a sub item, so a group's paymemtItemList can
                            // mix entries of the same main code with and without sub items.
                            if (skzfs > 0)
                            {
                                bool zflag = false;
                                // A sub item matches on both Id and SubId. Pay items "302" and
                                // "302" add into one sub item, while "302" and "305" give two sub
                                // items under main code 3.
                                foreach (PaymentItem zpaymentItem in payItem.paymemtItemList)
                                {
                                    if (zpaymentItem.Id == skfs && zpaymentItem.SubId == skzfs)
                                    {
                                        zpaymentItem.PayedMoney = zpaymentItem.PayedMoney + payItemInfo.money;
                                        zpaymentItem.yYje = zpaymentItem.yYje + payItemInfo.extraMoney;
                                        zflag = true;
                                    }
                                }
                                // No sub item matched, so this pay item starts its own sub item
                                // under the existing group.
                                if (!zflag)
                                {
                                    PaymentItem zpaymentItem = new PaymentItem();
                                    zpaymentItem.PayedMoney = payItemInfo.money;
                                    zpaymentItem.Id = skfs;
                                    zpaymentItem.SubId = skzfs;
                                    zpaymentItem.yYje = payItemInfo.extraMoney;
                                    payItem.paymemtItemList.Add(zpaymentItem);
                                }
                            }
                        }
                    }
                    // This is the first pay item seen for this main code. It seeds the group's
                    // totals and, when it was split, its first sub item.
                    if (!flag)
                    {
                        Payment payItem = new Payment();
                        payItem.PayedMoney = payItemInfo.money;
                        payItem.Id = skfs;
                        payItem.yYje = payItemInfo.extraMoney;
                        if (skzfs > 0)
                        {
                            PaymentItem zpaymentItem = new PaymentItem();
                            zpaymentItem.PayedMoney = payItemInfo.money;
                            zpaymentItem.Id = skfs;
                            zpaymentItem.SubId = skzfs;
                            zpaymentItem.yYje = payItemInfo.extraMoney;
                            payItem.paymemtItemList.Add(zpaymentItem);
                        }
                        paymentList.Add(payItem);
                    }
                }
                // paymentList is never null here, so this catches only an empty payList. In that
                // case nothing is written and false is returned.
                if (paymentList == null || paymentList.Count <= 0)
                {
                    LogHelper.Info("SaveXSJLM错误，子收款方式读取错误！", "");
                    return false;
                }

                // One StringBuilder is reused for every statement. Setting Length to 0 clears it
                // before each new SQL text.
                StringBuilder sb = new StringBuilder();
                object objUpdate = new object();
                foreach (Payment payItem in paymentList)
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJLM(SKTNO, JLBH, SKFS,SKJE,YYJE)");
                    sb.Append("VALUES (:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE)");
                    // SKJE stores the paid amount net of the extra amount. With PayedMoney 10000
                    // and yYje 500 the row gets SKJE from 9500 and YYJE from 500.
                    objUpdate = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = (int)ticketInfo.flowNo,
                        SKFS = payItem.Id,
                        SKJE = CommonUtils.MoneyToString(payItem.PayedMoney - payItem.yYje),
                        YYJE = CommonUtils.MoneyToString(payItem.yYje)
                    };
                    // Each insert must affect exactly one row. The first one that does not makes
                    // the method return false, and later groups are not written.
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                    {
                        LogHelper.Info("SaveXSJLM失败！", "");
                        return false;
                    }

                    // Sub rows are written right after their main row, using the same SKTNO and
                    // JLBH and the sub item's own Id and SubId.
                    if (payItem.paymemtItemList != null && payItem.paymemtItemList.Count > 0)
                    {
                        foreach (PaymentItem zpayItem in payItem.paymemtItemList)
                        {
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJLMITEM (SKTNO,JLBH,SKFS,SUBCODE,SKJE,YYJE)");
                            sb.Append("VALUES (:SKTNO,:JLBH,:SKFS,:SUBCODE,:SKJE,:YYJE)");
                            objUpdate = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = (int)ticketInfo.flowNo,
                                SKFS = zpayItem.Id,
                                SUBCODE = zpayItem.SubId,
                                SKJE = CommonUtils.MoneyToString(zpayItem.PayedMoney - zpayItem.yYje),
                                YYJE = CommonUtils.MoneyToString(zpayItem.yYje)
                            };
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                            {
                                LogHelper.Info("XSJLMITEM失败！", "");
                                return false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Parse errors, a null list and database exceptions all end here as false.
                LogHelper.Error("SaveXSJLM异常！", ex);
                b = false;
            }
            return b;
        }

        /// <summary>
        /// 保存二维码相关子收款方式
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool SaveXSJLT(IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, int deptid, int tickInx)
        {
            bool b = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object objUpdate = new object();
                sb.Length = 0;
                sb.Append("INSERT INTO XSJLT(SKTNO, JLBH, TCKT_INX, YYY, DEPTID)");
                sb.Append("VALUES (:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                // All values come from the order header and from goodsList[0] only. An empty or
                // null goodsList throws, and the catch returns false. JLBH is bound as a string
                // here, while SaveXSJLM binds it as an int.
                objUpdate = new
                {
                    SKTNO = ticketInfo.cashierNo,
                    JLBH = ticketInfo.flowNo.ToString(),
                    TCKT_INX = ticketInfo.goodsList[0].tickInx,
                    YYY = ticketInfo.personID,
                    DEPTID = ticketInfo.goodsList[0].deptId

                };
                // A row count other than one sets false without a log line, unlike the other save
                // methods.
                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                {
                    b = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLT_HZDS异常！", ex);
                b = false;
            }
            return b;
        }
        #endregion



        #region  充值卡
        /// <summary>
        /// 保存充值卡
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool SaveXSJL_CZKJL(IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // When vipid is 0 or below, nothing is queried or written and the method returns true.
            bool b = true;
            try
            {
                if (ticketInfo.vipid > 0)
                {
                    MsgInfo msg = null;
                    VipCard vipCard = null;
                    // The member is looked up in the CRM by vipid. condType is passed to the query
                    // exactly as written.
                    QueryMemberInfoReq queryMemberInfoReq = new QueryMemberInfoReq()
                    {
                        condType = 99,
                        condValue = ticketInfo.vipid.ToString(),
                        sktno = ticketInfo.cashierNo,
                        storeCode = ticketInfo.storeCode
                    };
                    // If the CRM call fails, this returns false without writing its own log line.
                    // Any reason is left in msg, which is not read here.
                    if (!CrmService.Query.CrmQuery.GetVipCard(queryMemberInfoReq, ref vipCard, ref msg)){
                        return false;
                    }
                    // The call can succeed and still return no card. That case is logged and
                    // treated as a failure.
                    if (vipCard == null)
                    {
                        LogHelper.Info("保存XSJL_CZKJL失败！没有查到crm会员", "");
                        return false;
                    }

                    int maxInx = 0;
                    StringBuilder sb = new StringBuilder();
                    object objUpdate = new object();
                    DataTable dataTable = null;
                    sb.Length = 0;
                    // This reads the current highest INX already stored for this SKTNO and JLBH.
                    sb.Append("SELECT MAX(INX) MAXINX FROM XSJL_CZKJL WHERE SKTNO=:SKTNO AND JLBH=:JLBH");
                    objUpdate = new { SKTNO = ticketInfo.cashierNo, JLBH = (int)ticketInfo.flowNo };
                    dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // maxInx stays 0 when no row comes back. What GetInt gives for a NULL MAX
                        // is decided by DbUtils.
                        maxInx = DbUtils.GetInt(dataTable.Rows[0]["MAXINX"]);
                    }


                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJL_CZKJL(SKTNO,JLBH,INX,KLX,KH,HYNAME,JE,PHONENUMBER)");
                    // ROUND(:JE,2) rounds the bound amount in the database, not in C#.
                    sb.Append(" VALUES(:SKTNO,:JLBH,:INX,:KLX,:KH,:HYNAME,ROUND(:JE,2),:PHONENUMBER) ");
                    // INX takes maxInx exactly as read. KLX and JE are fixed at 0, and the card
                    // code, name and mobile come from the CRM card.
                    objUpdate = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = (int)ticketInfo.flowNo,
                        INX = maxInx,
                        KLX = 0,
                        KH = vipCard.cardCode,
                        HYNAME = vipCard.vipName,
                        JE = 0,
                        PHONENUMBER = vipCard.mobile
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                    {
                        LogHelper.Info("XSJL_CZKJL失败！", "");
                        return false;
                    }
                }          
                

            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLM异常！", ex);
                b = false;
            }
            return b;
        }
        #endregion

        /// <summary>
        /// Writes one sheet to V_SELLHEAD, one V_SELLDETAIL row per goods line and one
        /// V_SELLPAYMENT row per pay item. All of them share sheetId. It returns false at the first
        /// failed lookup or insert.
        /// </summary>
        public static bool SaveXSJL_FPJL(IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            bool b = true;
            try
            {
                MsgInfo msg = null;
                StringBuilder sb = new StringBuilder();
                object objUpdate = new object();
                DataTable dataTable = null;
                int dbdh = -1;
                // A negative total marks a return. personID is then parsed as a number, and a
                // value that is not numeric throws and gives false.
                if (ticketInfo.totalMoney < 0)
                {
                    dbdh = int.Parse(ticketInfo.personID);//退货，人员对应单号，如果是-1，就是没有查到原单
                }
                // The sheet id joins the fixed shop code, the cashierNo and the flowNo. Cashier
                // "05" with flow 123 gives "1002-05-123".
                string sheetId = "1002-" + ticketInfo.cashierNo+"-"+ticketInfo.flowNo;
                // Status 4 is chosen when the order carries an old flow number, or when it is a
                // return whose personID parses to 1. Every other order gets status 1. For example,
                // flowNoOld 88 gives 4, and a normal sale with flowNoOld 0 gives 1.
                int status = (ticketInfo.flowNoOld > 0 || (dbdh == 1)) ? 4 : 1;//状态 （0已保存 1、已确认 2、已过账 3、部分核销 4、已返冲)
                string refsheetId = "";
                // Only a status-4 sheet points at the earlier sheet, whose id is built the same
                // way from cashierNoOld and flowNoOld. For any other status REFSHEETID stays
                // empty.
                if (status == 4)
                {
                    refsheetId = "1002-" + ticketInfo.cashierNoOld + "-" + ticketInfo.flowNoOld;
                }
                // amt keeps the sign of totalMoney, so a return head carries a negative amount
                // while its detail and payment rows are stored as absolute values.
                double amt = CommonUtils.MoneyToDouble(ticketInfo.totalMoney);//总金额
                string editor = "";
                //查人员 
                sb.Length = 0;
                // The operator name is looked up before any insert. If no RYXX row exists, the
                // method returns false and nothing has been written.
                sb.Append("SELECT  PERSON_NAME FROM RYXX WHERE PERSON_ID=:PERSON_ID");
                objUpdate = new {  PERSON_ID = ticketInfo.personID };
                dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    editor = DbUtils.GetString(dataTable.Rows[0]["PERSON_NAME"]);
                }
                else
                {
                    LogHelper.Info("人员查找失败！", "");
                    return false;
                }

                //写V_SELLHEAD
                sb.Length = 0;
                // SHOPID is written as the same fixed code that prefixes sheetId.
                sb.Append("insert into V_SELLHEAD(SHEETID,STATUS,REFSHEETID,SHOPID,SYJID,BILLNO,SDATE,AMT,EDITOR)");
                sb.Append(" values(:SHEETID,:STATUS,:REFSHEETID,:SHOPID,:SYJID,:BILLNO,:SDATE,:AMT,:EDITOR)");
                objUpdate = new
                {
                    SHEETID = sheetId,
                    STATUS = status,
                    REFSHEETID = refsheetId,
                    SHOPID = 1002,
                    SYJID = ticketInfo.cashierNo,
                    BILLNO = (int)ticketInfo.flowNo,
                    SDATE = ticketInfo.saleTime,
                    AMT = amt,
                    EDITOR = editor
                };
                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                {
                    LogHelper.Info("保存V_SELLHEAD失败！", "");
                    return false;
                }
                //写V_SELLDETAIL
                foreach (R_PosGoodsItemInfo goodInfo in ticketInfo.goodsList)
                {
                    //查商品
                    #region 查商品
                    sb.Length = 0;
                    // Each goods line is looked up by code, and the SPXX values are copied into
                    // the caller's goodInfo object. So classType, spgg, name and xxsl on the order
                    // are changed in place.
                    sb.Append("SELECT  SPFL,SPGG,NAME,XXSL FROM SPXX WHERE SPCODE=:SPCODE");
                    objUpdate = new { SPCODE = goodInfo.code };
                    dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        goodInfo.classType = DbUtils.GetString(dataTable.Rows[0]["SPFL"]);
                        goodInfo.spgg = DbUtils.GetString(dataTable.Rows[0]["SPGG"]);
                        goodInfo.name = DbUtils.GetString(dataTable.Rows[0]["NAME"]);
                        goodInfo.xxsl = DbUtils.GetDouble(dataTable.Rows[0]["XXSL"]);
                    }
                    else
                    {
                        // The log names the barcode, but the lookup used code. When this fails,
                        // the head row and any earlier detail rows have already been inserted.
                        LogHelper.Info("商品"+goodInfo.barcode+"查找失败！", "");
                        return false;
                    }
                    #endregion

                    sb.Length = 0;
                    sb.Append("insert into V_SELLDETAIL(SHEETID,ROWNO,CATEGORYID,UNIT,ITEMID,ITEMNAME,QTY,AMT,TAXRATE,SPEC)");
                    sb.Append(" values(:SHEETID,:ROWNO,:CATEGORYID,:UNIT,:ITEMID,:ITEMNAME,:QTY,:AMT,:TAXRATE,:SPEC)");
                    // ROWNO is one-based from inx, so inx 0 becomes row 1. QTY and AMT are
                    // absolute values, so a return line for -2 units is stored as 2.
                    objUpdate = new
                    {
                        SHEETID = sheetId,
                        ROWNO = goodInfo.inx+1,
                        CATEGORYID = goodInfo.classType,
                        UNIT = goodInfo.unit,
                        ITEMID = goodInfo.code,
                        ITEMNAME = goodInfo.name,
                        QTY = Math.Abs(goodInfo.count),
                        AMT = Math.Abs(CommonUtils.MoneyToDouble(goodInfo.amount)),
                        TAXRATE = goodInfo.xxsl,
                        SPEC = goodInfo.spgg
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                    {
                        LogHelper.Info("保存V_SELLDETAIL失败！", "");
                        return false;
                    }

                }

                //写V_SELLPAYMENT
                foreach (R_PosOrderPayItemInfo payInfo in ticketInfo.payList)
                {
                    sb.Length = 0;
                    // PAYID takes the pay item id unsplit, so "302" is stored as "302", unlike
                    // SaveXSJLM, which splits it into 3 and 2. AMT is absolute here too.
                    sb.Append("insert into V_SELLPAYMENT(SHEETID,PAYID,AMT)");
                    sb.Append(" values(:SHEETID,:PAYID,:AMT)");
                    objUpdate = new
                    {
                        SHEETID = sheetId,
                        PAYID = payInfo.id,
                        AMT = Math.Abs(CommonUtils.MoneyToDouble(payInfo.money))
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), objUpdate) != 1)
                    {
                        LogHelper.Info("保存V_SELLPAYMENT失败！", "");
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJL_FPJL异常！", ex);
                b = false;
            }
            return b;
        }


        #region 促销券冲销
        /// <summary>
        /// Builds the goods and payment lists for a coupon write-off from the deduction entries and
        /// hands them to SaveDeduSaleToJXC. Nothing is written if any lookup fails first.
        /// </summary>
        public static void SaveCouponDeduSale(R_PosOrderInfo req, List<CouponMoneyDeduSaleInfo> CouponDeduSaleInfoList)
        {
            try
            {
                // A null or empty list leaves without any database work or log line.
                if (CouponDeduSaleInfoList==null||CouponDeduSaleInfoList.Count<=0)
                {
                    return;
                }
                // SKTNO_CX and JLBH_CX name the sale that the coupon is charged against. They stay
                // "" and 0 unless some entry has DeduSaleMoneyType 1 or 2.
                string SKTNO_CX = "";
                long JLBH_CX = 0;

                // iTotalMoney adds up every entry's deduction and becomes the negative XSJE of the
                // write-off record.
                int iTotalMoney = 0;
                List<Goods> goodsList_Total = new List<Goods>();
                List<Payment> paymentList_Total = new List<Payment>();
                foreach (CouponMoneyDeduSaleInfo deduSaleInfo in CouponDeduSaleInfoList)
                {          
                    // iDeduMoney sums the share money of this entry's articles. It becomes the
                    // amount of the one payment created for the entry.
                    int iDeduMoney = 0;
                    //充值券消费
                    foreach (DeduArticle deduArticle in deduSaleInfo.DeduArticles)
                    {
                        // Every article becomes its own Goods line. Articles are never merged,
                        // even when two carry the same code.
                        Goods DeduGoods = new Goods();
                        DeduGoods.Code = deduArticle.ArticleCode;
                        DeduGoods.DeptCode = deduArticle.DeptCode;
                        DeduGoods.DeptId = GetDeptIdFromBMDM(deduArticle.DeptCode);
                        // ShareMoney is scaled by 100 and cast to int, which truncates toward
                        // zero. A share of 12.345 becomes 1234.
                        DeduGoods.SaleMoney = (int)(deduArticle.ShareMoney * 100);
                        // SaleCount is kept on the Goods, but SaveDeduSaleToJXC writes XSSL as 1
                        // for every line.
                        DeduGoods.SaleCount = deduArticle.SaleNum;
                        goodsList_Total.Add(DeduGoods);
                        iDeduMoney += DeduGoods.SaleMoney;
                    }

                    int skfs, skzfs;
                    // If the coupon type maps to no payment code, the method returns. Everything
                    // collected so far is discarded and no CXQJLLOG row is written.
                    if (!GetMoneyData(deduSaleInfo.CouponType, out skfs, out skzfs))
                    {
                        return;
                    }
                    // Types 1 and 2 set the source keys from req itself. Since every entry uses
                    // the same req, the last matching entry gives the same values as the first.
                    if (deduSaleInfo.DeduSaleMoneyType==1||deduSaleInfo.DeduSaleMoneyType==2)
                    {
                        SKTNO_CX = req.cashierNo;
                        JLBH_CX = req.flowNo;
                    }                   
                    // One Payment is made per deduction entry, with no merging by code. Two
                    // entries with the same skfs are combined later, because SaveDeduSaleToJXC
                    // updates the row before it inserts.
                    Payment payItem = new Payment();
                    payItem.Id = skfs;
                    payItem.PayedMoney = iDeduMoney;
                    // GetMoneyData sets skzfs to -1 when the code came from SKFS. Only a code
                    // found in SKFSITEM adds a sub item carrying the same amount.
                    if (skzfs!=-1)
                    {
                        PaymentItem zpaymentItem = new PaymentItem();
                        zpaymentItem.Id = payItem.Id;
                        zpaymentItem.SubId = skzfs;
                        zpaymentItem.PayedMoney = iDeduMoney;
                        payItem.paymemtItemList.Add(zpaymentItem);
                    }                  
                    iTotalMoney += iDeduMoney;
                    paymentList_Total.Add(payItem);
                }
                foreach(Goods TmpGoods in goodsList_Total)
                {
                    // Each goods line is given its write-off product id; an id of 0 or below is
                    // logged and stops the write-off.
                    TmpGoods.Id= GetCouponDeduGoods(TmpGoods.Code);
                    if (TmpGoods.Id<=0)
                    {
                        SaveCouonDeduLog(req.cashierNo, req.flowNo, "商品:" + TmpGoods.Code + ("," + "对应的SP_ID_CXQ:") + TmpGoods.Id + "错误");
                        return;
                    }
                }
                // This is reached only after every coupon type and every goods id has resolved. A
                // failed lookup returns earlier, so no write-off is started at all.
                SaveDeduSaleToJXC(req, SKTNO_CX, JLBH_CX, iTotalMoney, goodsList_Total, paymentList_Total);
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveCouponDeduSale异常！", "orderNo=" + req.orderNo, ex, "");
            }
        }

        #region 券冲销
        /// <summary>
        /// Writes one write-off record under "-" plus the cashierNo, as XSJL, CXQJL, XSJLC, XSJLM
        /// and XSJLMITEM rows, in a single transaction on the POS provider. The amounts are
        /// negated.
        /// </summary>
        public static void SaveDeduSaleToJXC(R_PosOrderInfo ticketInfo, string sSKTNO_CXQ, long iJLBH_CXQ,int mTotal, List<Goods> goodsList, List<Payment> paymentList)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                object objUpdate = new object();
                DataTable dataTable = null;

                // iCXQSJLBH holds the highest JLBH in SKTXSJL for the "-" cashier. It is used only
                // when the sequence gives nothing.
                int iCXQSJLBH = 0;

                // The next number normally comes from the database sequence. GetNextval_JLBH
                // returns 0 on failure, and that triggers the MAX-based fallback below.
                int flowNo = GetNextval_JLBH("");//新单号
                if (flowNo <= 0)
                {
                    //查单号
                    sb.Length = 0;
                    // The fallback takes the highest JLBH already used by the "-" cashier in both
                    // XSJL and SKTXSJL, so the new number is above both.
                    sb.Append("SELECT MAX(JLBH) JLBH FROM XSJL");
                    sb.Append(" WHERE SKTNO=:SKTNO");
                    objUpdate = new {  SKTNO = "-"+ticketInfo.cashierNo };
                    dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        flowNo = DbUtils.GetInt(dataTable.Rows[0]["JLBH"]);
                    }

                    sb.Length = 0;
                    sb.Append("SELECT MAX(JLBH) JLBH FROM SKTXSJL");
                    sb.Append(" WHERE SKTNO=:SKTNO");
                    objUpdate = new {  SKTNO = "-" + ticketInfo.cashierNo };
                    dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        iCXQSJLBH = DbUtils.GetInt(dataTable.Rows[0]["JLBH"]);
                    }
                    // The larger of the two maxima wins, plus one. XSJL 40 and SKTXSJL 55 give 56,
                    // XSJL 60 and SKTXSJL 55 give 61, and 55 and 55 give 56.
                    if (flowNo < iCXQSJLBH)
                    {
                        flowNo = iCXQSJLBH + 1;
                    }
                    else
                    {
                        flowNo += 1;
                    }
                }

                // The write-off rows go through their own POS provider, separate from the lookups
                // above. All of them must sit between BeginTransaction and CommitTransaction.
                DataProvider.IDataProvider mydp = DbHelper.PosProvider();
                try
                {
                    DbHelper.BeginTransaction(mydp);

                    //XSJL
                    sb.Length = 0;
                    sb.Append("INSERT into XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE)");

                    sb.Append(" values(:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE)");
                    // XSJE is the negated coupon total, so mTotal 1500 is stored from -1500. JYSJ
                    // is the local clock, and VIPTYPE and VIPID are fixed at -1.
                    objUpdate = new
                    {
                        SKTNO = "-"+ticketInfo.cashierNo,
                        JLBH = flowNo,
                        JYSJ = DateTime.Now,
                        JZRQ = ticketInfo.jzrq,
                        SKY = ticketInfo.personID,
                        VIPTYPE = -1,
                        VIPID = -1,
                        XSJE = CommonUtils.MoneyToString(-mTotal)

                    };
                    DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);



                    //CXQJL
                    sb.Length = 0;
                    // CXQJL links the new record to the coupon's source sale (SKTNO_CXQ, JLBH_CXQ)
                    // and to the sale being paid (SKTNO_JY, JLBH_JY). FCXBJ starts at 0, and
                    // SaveCouponDeduSale_Back reads it to decide whether a reversal is still due.
                    sb.Append("INSERT into CXQJL(SKTNO,JLBH,SKTNO_CXQ,JLBH_CXQ,SKTNO_JY,JLBH_JY,FCXBJ)");
                    sb.Append(" values(:SKTNO,:JLBH,:SKTNO_CXQ,:JLBH_CXQ,:SKTNO_JY,:JLBH_JY,:FCXBJ)");
                    objUpdate = new
                    {
                        SKTNO = "-" + ticketInfo.cashierNo,
                        JLBH = flowNo,
                        SKTNO_CXQ = sSKTNO_CXQ,
                        JLBH_CXQ = iJLBH_CXQ.ToString(),
                        SKTNO_JY = ticketInfo.cashierNo,
                        JLBH_JY = ticketInfo.flowNo.ToString(),
                        FCXBJ = 0
                    };
                    DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);

                    // j numbers the lines from 0 in list order and becomes INX.
                    int j = 0;
                    //XSJLC
                    foreach (Goods goodInfo in goodsList)
                    {
                        sb.Length = 0;
                        sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,DEPTID,SP_ID,XSJE,ZKJE,YHJE,BARCODE,XSSL)");
                        sb.Append(" values(:SKTNO,:JLBH,:TCKT_INX,:INX,:DEPTID,:SP_ID,:XSJE,:ZKJE,:YHJE,:BARCODE,:XSSL)");
                        // Each line is written with TCKT_INX 1 and XSSL 1, and ZKJE is fixed at 0.
                        // XSJE and YHJE both get the negated share. A share of 1234 gives -1234 in
                        // both.
                        objUpdate = new
                        {
                            SKTNO = "-" + ticketInfo.cashierNo,
                            JLBH = flowNo,
                            TCKT_INX = 1,
                            INX = j,
                            DEPTID = goodInfo.DeptId,
                            SP_ID = goodInfo.Id,
                            XSJE = CommonUtils.MoneyToString(-goodInfo.SaleMoney),
                            ZKJE = 0,
                            YHJE = CommonUtils.MoneyToString(-goodInfo.SaleMoney),
                            BARCODE = goodInfo.Code,
                            XSSL = 1

                        };
                        DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);
                        j++;
                    }
                    //XSJLM
                    foreach (Payment payInfo in paymentList)
                    {
                        sb.Length = 0;
                        // The payment is added to an existing row first. So two coupon entries
                        // with the same code end in one XSJLM row: -500 is inserted, then -300
                        // raises it to -800.
                        sb.Append("UPDATE XSJLM SET SKJE=SKJE+:SKJE");
                        sb.Append(" WHERE SKTNO=:SKTNO AND JLBH=:JLBH AND SKFS=:SKFS");
                        objUpdate = new
                        {
                            SKTNO = "-" + ticketInfo.cashierNo,
                            JLBH = flowNo,
                            SKFS = payInfo.Id,
                            SKJE = CommonUtils.MoneyToString(-payInfo.PayedMoney)
                        };
                        int iUpdate = DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);
                        // No row matched, so this code is new for the record. It is inserted with
                        // YYJE 0.
                        if (iUpdate == 0)
                        {
                            sb.Length = 0;
                            sb.Append("INSERT into XSJLM(SKTNO,JLBH,SKFS,SKJE,YYJE)");
                            sb.Append(" values(:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE)");
                            objUpdate = new
                            {
                                SKTNO = "-" + ticketInfo.cashierNo,
                                JLBH = flowNo,
                                SKFS = payInfo.Id,
                                SKJE = CommonUtils.MoneyToString(-payInfo.PayedMoney),
                                YYJE = 0
                            };
                            DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);
                        }

                        // Sub rows are always inserted, never updated. They take SKFS from the
                        // parent payment.
                        if (payInfo.paymemtItemList != null && payInfo.paymemtItemList.Count > 0)
                        {
                            foreach (PaymentItem zpayItem in payInfo.paymemtItemList)
                            {
                                sb.Length = 0;
                                sb.Append("INSERT INTO XSJLMITEM (SKTNO,JLBH,SKFS,SUBCODE,SKJE,YYJE)");
                                sb.Append(" values(:SKTNO,:JLBH,:SKFS,:SUBCODE,:SKJE,:YYJE)");
                                objUpdate = new
                                {
                                    SKTNO = "-" + ticketInfo.cashierNo,
                                    JLBH = flowNo,
                                    SKFS = payInfo.Id,
                                    SUBCODE = zpayItem.SubId,
                                    SKJE = CommonUtils.MoneyToString(-zpayItem.PayedMoney),
                                    YYJE = 0
                                };
                                DbHelper.InsertOrUpdateSql(mydp, sb.ToString(), objUpdate);
                            }
                        }
                    }
                    // The row counts of the inserts above are not checked. Only an exception
                    // reaches the rollback below.
                    DbHelper.CommitTransaction(mydp);
                }
                catch (Exception ex)
                {
                    // After the rollback, the reason is written to CXQJLLOG through
                    // SaveCouonDeduLog. That call takes no provider, so nothing passes mydp to it.
                    DbHelper.RollBackTransaction(mydp);
                    SaveCouonDeduLog(ticketInfo.cashierNo, ticketInfo.flowNo, "保存冲销异常:" + ex.Message);
                    LogHelper.Error("SaveCouonDeduLog失败！", "保存冲销失败", ex.Message, "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveCouonDeduLog失败！", "", ex, "");
            }
            finally
            {

            }

        }




        #endregion



        #region 退货冲销
        /// <summary>
        /// Reverses a coupon write-off when its sale comes back as a return. It copies the
        /// write-off record with every amount negated under a new number, then sets FCXBJ so the
        /// same write-off is not reversed twice.
        /// </summary>
        public static void SaveCouponDeduSale_Back(R_PosOrderInfo ticketInfo)
        {
            // iDeduState takes FCXBJ from CXQJL. sSKTNO_YSOLD and iJLBH_YSOLD take the write-off
            // record's own keys, which the copies below read from.
            int iDeduState = 0;//冲销标记，0：未冲销，1：已冲销
            string sSKTNO_YSOLD = "";
            int iJLBH_YSOLD = 0;
            string sFildName = "";

            StringBuilder sbSql = new StringBuilder();
            try
            {
                //判断原单是否已经被冲销
                sbSql.Length = 0;
                // The CXQJL row is found through the returned order's old cashier and flow number,
                // the sale the coupon was charged against. Only the first matching row is used.
                sbSql.Append("SELECT FCXBJ,SKTNO,JLBH from CXQJL ");
                sbSql.Append(" WHERE SKTNO_JY=:SKTNO_JY AND JLBH_JY=:JLBH_JY");
                object objUpdate = new
                {
                    SKTNO_JY = ticketInfo.cashierNoOld,
                    JLBH_JY = ticketInfo.flowNoOld.ToString()
                };
                DataTable dataTables = DbHelper.SelectAll(sbSql.ToString(), objUpdate);
                if (dataTables != null && dataTables.Rows.Count > 0)
                {
                    iDeduState = DbUtils.GetInt(dataTables.Rows[0]["FCXBJ"]);
                    sSKTNO_YSOLD = DbUtils.GetString(dataTables.Rows[0]["SKTNO"]);
                    iJLBH_YSOLD = DbUtils.GetInt(dataTables.Rows[0]["JLBH"]);
                }
                else
                {
                    // A sale with no CXQJL row had no write-off, so there is nothing to reverse.
                    LogHelper.Info("没有查到需要反冲销，不处理", "");
                    return;
                }
                // FCXBJ 1 is set by this method's last statement, so a second return of the same
                // sale stops here.
                if (iDeduState == 1)
                {
                    LogHelper.Info("已经反冲销，不处理", "");
                    return;
                }
                //查原单是流水还是销售

                sbSql.Length = 0;
                // This checks whether the old sale itself sits in SKTXSJL. The check uses the
                // sale's keys, not the write-off keys.
                sbSql.Append("SELECT JLBH FROM SKTXSJL");
                sbSql.Append(" WHERE SKTNO=:SKTNO AND JLBH=:JLBH");
                objUpdate = new
                {
                    SKTNO = ticketInfo.cashierNoOld,
                    JLBH = ticketInfo.flowNoOld.ToString()
                };
                DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), objUpdate);
                // When the old sale is in SKTXSJL the copies below read from the VELLAVAN-prefixed
                // tables; otherwise from the plain tables.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    sFildName = "VELLAVAN";
                }

                //查流水号
                int iCXQSJLBH_myVellavan = 0;
                // The new number is found exactly as in SaveDeduSaleToJXC: sequence first, then
                // the higher of the XSJL and SKTXSJL maxima plus one.
                int flowNo = GetNextval_JLBH("");
                if (flowNo <= 0)
                {
                    //查单号
                    sbSql.Length = 0;
                    sbSql.Append("SELECT MAX(JLBH) JLBH FROM XSJL");
                    sbSql.Append(" WHERE SKTNO=:SKTNO");
                    objUpdate = new
                    {
                        SKTNO = "-" + ticketInfo.cashierNo
                    };
                    dataTable = DbHelper.SelectAll(sbSql.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        flowNo = DbUtils.GetInt(dataTable.Rows[0]["JLBH"]);
                    }

                    sbSql.Length = 0;
                    sbSql.Append("SELECT MAX(JLBH) JLBH FROM SKTXSJL");
                    sbSql.Append(" WHERE SKTNO=:SKTNO");
                    objUpdate = new
                    {
                        SKTNO = "-" + ticketInfo.cashierNo
                    };
                    dataTable = DbHelper.SelectAll(sbSql.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        iCXQSJLBH_myVellavan = DbUtils.GetInt(dataTable.Rows[0]["JLBH"]);
                    }
                    if (flowNo < iCXQSJLBH_myVellavan)
                    {
                        flowNo = iCXQSJLBH_myVellavan + 1;
                    }
                    else
                    {
                        flowNo += 1;
                    }
                }

                // All five statements below share this transaction, so the reversal is committed
                // only as a whole.
                DataProvider.IDataProvider mydp = DbHelper.PosProvider();
                try
                {
                    DbHelper.BeginTransaction(mydp);
                    //XSJL
                    sbSql.Length = 0;
                    sbSql.Append("INSERT into XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,SKTNO_OLD,JLBH_OLD )");
                    // The write-off head is copied with XSJE negated, and SKTNO_OLD and JLBH_OLD
                    // point back at it. A write-off of -800 is reversed by a record of 800. JYSJ
                    // comes from the database clock here.
                    sbSql.Append(" select :SKTNO,:JLBH,sysdate,:JZRQ,B.SKY,B.VIPTYPE,B.VIPID,-B.XSJE,B.SKTNO,B.JLBH  from " + sFildName + "XSJL B");
                    sbSql.Append(" where B.SKTNO=:SKTNOOLD and B.JLBH=:JLBHOLD");
                    // This one parameter object is bound to every statement up to the commit. The
                    // SKTNOOLD and JLBHOLD pair selects the write-off rows in each copy.
                    objUpdate = new
                    {
                        SKTNO = "-" + ticketInfo.cashierNo,
                        JLBH = flowNo,
                        JZRQ = ticketInfo.jzrq,
                        SKTNOOLD = sSKTNO_YSOLD,
                        JLBHOLD = iJLBH_YSOLD
                    };
                    DbHelper.InsertOrUpdateSql(mydp, sbSql.ToString(), objUpdate);

                    //XSJLC
                    sbSql.Length = 0;
                    sbSql.Append(" insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,DEPTID,SP_ID,XSJE,ZKJE,YHJE,BARCODE)");
                    // The goods lines are copied with XSJE, ZKJE and YHJE negated, keeping
                    // TCKT_INX, INX, DEPTID, SP_ID and BARCODE. XSSL is not copied.
                    sbSql.Append(" select :SKTNO,:JLBH,B.TCKT_INX,B.INX,B.DEPTID,B.SP_ID,-B.XSJE,-B.ZKJE,-B.YHJE,B.BARCODE from " + sFildName + "XSJLC B");
                    sbSql.Append(" where B.SKTNO=:SKTNOOLD and B.JLBH=:JLBHOLD");
                    DbHelper.InsertOrUpdateSql(mydp, sbSql.ToString(), objUpdate);

                    //XSJLM
                    sbSql.Length = 0;
                    sbSql.Append(" INSERT into XSJLM(SKTNO,JLBH,SKFS,SKJE,YYJE)");
                    // The payment rows are copied with SKJE and YYJE negated.
                    sbSql.Append(" select :SKTNO,:JLBH,B.SKFS,-B.SKJE,-B.YYJE from " + sFildName + "XSJLM B");
                    sbSql.Append(" where B.SKTNO=:SKTNOOLD and B.JLBH=:JLBHOLD");
                    DbHelper.InsertOrUpdateSql(mydp, sbSql.ToString(), objUpdate);

                    //XSJLMITEM
                    sbSql.Length = 0;
                    sbSql.Append(" INSERT INTO XSJLMITEM (SKTNO,JLBH,SKFS,SUBCODE,SKJE,YYJE)");
                    // The sub payment rows are copied the same way. If the write-off had none,
                    // this inserts nothing.
                    sbSql.Append(" select :SKTNO,:JLBH,B.SKFS,B.SUBCODE,-B.SKJE,-B.YYJE from " + sFildName + "XSJLMITEM B");
                    sbSql.Append(" where B.SKTNO=:SKTNOOLD and B.JLBH=:JLBHOLD");
                    DbHelper.InsertOrUpdateSql(mydp, sbSql.ToString(), objUpdate);

                    //回写冲销负面标记
                    sbSql.Length = 0;
                    // CXQJL's own SKTNO and JLBH are the write-off keys read earlier, so this
                    // marks exactly the row that was checked above.
                    sbSql.Append(" update CXQJL SET FCXBJ=1 ");
                    sbSql.Append(" WHERE SKTNO=:SKTNOOLD and JLBH=:JLBHOLD");
                    DbHelper.InsertOrUpdateSql(mydp, sbSql.ToString(), objUpdate);
                    DbHelper.CommitTransaction(mydp);
                }
                catch (Exception ex)
                {
                    // Unlike SaveDeduSaleToJXC, a failed reversal is only logged here. No CXQJLLOG
                    // row is written.
                    DbHelper.RollBackTransaction(mydp);
                    LogHelper.Error("SaveCouonDeduLog失败！", "保存冲销失败", ex.Message, "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveCouonDeduLog失败！", "", ex, "");
            }
            finally
            {

            }
            return;
        }
        #endregion

        #region 公共函数
        /// <summary>
        /// 根据部门代码获取部门ID
        /// </summary>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public static int GetDeptIdFromBMDM(string bmdm)
        {
            // Returns the DEPTID of the first BM row with this code. It gives 0 when no row exists
            // or the query throws, and the caller stores that 0 as the line's DeptId without a
            // check.
            int id = 0;
            StringBuilder sb = new StringBuilder();
            object objUpdate = new object();
            DataTable dataTable = null;
            try
            {

                sb.Length = 0;
                sb.Append("SELECT DEPTID FROM BM WHERE BMDM=:BMDM");
                objUpdate = new { BMDM = bmdm };
                dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    id = DbUtils.GetInt(dataTable.Rows[0]["DEPTID"]);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetDeptIdFromBMDM", ex.Message ?? "", "");
            }
            return id;
        }

        /// <summary>
        /// 根据优惠券ID获取收款方式
        /// </summary>
        /// <param name="yhqid"></param>
        /// <returns></returns>
        public static bool GetMoneyData(int yhqid, out int code, out int subCode)
        {
            // Both outputs start at -1, so every false return leaves code and subCode at -1.
            code = -1;
            subCode = -1;
            StringBuilder sb = new StringBuilder();
            object objUpdate = new object();
            DataTable dataTable = null;
            try
            {
                sb.Length = 0;

                sb.Length = 0;
                // A coupon id found in SKFS maps to a main payment code alone. SKFSITEM is tried
                // only when SKFS has no row.
                sb.Append("SELECT CODE FROM SKFS WHERE YHQID=:YHQID");
                objUpdate = new { YHQID = yhqid };
                dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    code = DbUtils.GetInt(dataTable.Rows[0]["CODE"]);
                    // subCode -1 tells the caller there is no sub code to attach.
                    subCode = -1;
                }
                else
                {
                    sb.Length = 0;
                    // A match in SKFSITEM gives both the main code and the sub code from the first
                    // row.
                    sb.Append(" SELECT CODE,SUBCODE FROM SKFSITEM WHERE YHQID=:YHQID");
                    objUpdate = new { YHQID = yhqid };
                    dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        code = DbUtils.GetInt(dataTable.Rows[0]["CODE"]);
                        subCode = DbUtils.GetInt(dataTable.Rows[0]["SUBCODE"]);
                    }
                    else
                    {
                        // No row in either table means the coupon type has no payment method, and
                        // the caller abandons the write-off.
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetMoneyData", ex.Message ?? "", "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 根据商品编码获取商品ID
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int GetCouponDeduGoods(string code)
        {
            // Returns 0 when the code is not found or the lookup fails; callers stop on ids of
            // 0 or below.
            int id = 0;
            StringBuilder sb = new StringBuilder();
            object objUpdate = new object();
            DataTable dataTable = null;
            try
            {
        
                sb.Length = 0;
                // Only the first SPXX_DZ row for the code is used.
                sb.Append("SELECT SP_ID_CXQ FROM SPXX_DZ WHERE SPCODE=:SPCODE");
                objUpdate = new { SPCODE = code };
                dataTable = DbHelper.SelectAll(sb.ToString(), objUpdate);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    id = DbUtils.GetInt(dataTable.Rows[0]["SP_ID_CXQ"]);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetCouponDeduGoods", ex.Message ?? "", "");
            }
            return id;
        }


        /// <summary>
        /// 保存券冲销日志
        /// </summary>
        /// <param name="sktno">收款机号</param>
        /// <param name="jlbh">记录编号</param>
        /// <param name="sLogstr">日志内容</param>
        public static void SaveCouonDeduLog(string sktno, long jlbh, string sLogstr)
        {
            // Adds one line to CXQJLLOG for a given sale. Failures are only logged to LogHelper,
            // so a caller never sees an exception from this method.
            try
            {
                //增加流水日志
                StringBuilder _strSql = new StringBuilder();
                object _param = new object();
                DataTable _table = null;
                _strSql.Append("INSERT INTO CXQJLLOG(SKTNO,JLBH,LOG)");
                _strSql.Append("values (:SKTNO,:JLBH,:LOG)");
                _param = new
                {
                    SKTNO = sktno,
                    JLBH = jlbh.ToString(),
                    LOG = sLogstr
                };

                // The insert goes through DbHelper.InsertOrUpdateSqlWithTran with no provider
                // argument. A row count other than one is logged and not retried.
                int icount = DbHelper.InsertOrUpdateSqlWithTran(_strSql.ToString(), _param);

                if (icount != 1)
                {
                    LogHelper.Info("SaveCouonDeduLog失败！", "");
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveCouonDeduLog异常！", "", ex, "");
            }
            finally
            {

            }

        }

        public static int GetNextval_JLBH(string storeId)
        {
            DataTable dataTable = null;
            int flowNo = 0;

            StringBuilder sb = new StringBuilder();
            object objNo = new object();

            try
            {

                // Reads the next value of the write-off sequence. Both callers pass "", so the
                // plain SelectAll branch is the one they use.
                sb.Append("select S_XSJL_JLBH_FCX.Nextval as JLBH from dual ");
                objNo = new { };
                // Only a non-empty storeId other than "-1" is passed to SelectAll as its third
                // argument.
                if (!string.IsNullOrEmpty(storeId) && !storeId.Equals("-1"))
                {
                    dataTable = DbHelper.SelectAll(sb.ToString(), objNo, storeId);
                }
                else
                {
                    dataTable = DbHelper.SelectAll(sb.ToString(), objNo);
                }

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // flowNo stays 0 when no row comes back. Callers treat 0 or below as the
                    // signal to compute the number from MAX(JLBH).
                    flowNo = DbUtils.GetInt(dataTable.Rows[0]["JLBH"]);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("GetNextval_JLBH", "取订单序列异常", ex, "");
                // Any exception also yields 0, which sends callers to the same fallback.
                return flowNo;
            }
            return flowNo;
        }
        #endregion

        #endregion


        /// <summary>
        /// Groups one main payment code with its amounts. This file reads and writes only Id,
        /// PayedMoney, yYje and paymemtItemList.
        /// </summary>
        public class Payment
        {
            public int Id;                //收款方式代码
            public string Name;            //收款方式名称
            public int PaymentType;        //收款类型             
            public int ChangeType;        //找零方式  0，不可找零；1人民币找零；2用当前收款方式返还客户
            public int Yhjid;            //优惠券ID关联
            public int PayedMoney;        //支付金额
            public int MorePayedMoney;    //多支付
            public int realuserMoney;    //实际支付(扣除找零)
            public int mZLYYJE;         //找零/用于挣钱的额度
            public int xssx;            //当前顺序
            public int bj_jf;            //是否允许此方式积分
            public int zqbh_bj;          //客户自取标记，一券通自取客户提成
            public int yYje;             //溢余金额(汇总)

            public int sumSkfsMoney;     //充值协议收费框累计充值金额
            public int sumSkfsNumber;    //充值协议收费框累计充值次数
            public List<PaymentItem> paymemtItemList;

            /// <summary>
            /// The list is created here, so callers add sub items without a null check.
            /// </summary>
            public Payment()
            {
                paymemtItemList = new List<PaymentItem>();
            }

        }

        /// <summary>
        /// Holds one sub payment under a main code. In this file Id repeats the parent's code, and
        /// SubId, PayedMoney and yYje carry the sub amounts.
        /// </summary>
        public class PaymentItem
        {
            public int Id;                //收款方式代码
            public int SubId;            //子方式代码
            public int MotherInx;        //对应的母表收款方式的INX

            public string Name;            //收款方式名称
            public int Yhjid;            //优惠券ID关联
            public int yYje;             //溢余金额(汇总)
            public int zqbh_bj;          //客户自取标记，一券通自取客户提成
            public int yhbj;             //POS参数需要清0

            public int PaymentType;        //收款类型             
            public int ChangeType;        //找零方式  0，不可找零；1人民币找零；2用当前收款方式返还客户
            public int PayedMoney;        //支付金额
            public int MorePayedMoney;    //多支付
            public int realuserMoney;    //实际支付(扣除找零)

            public int bj_jf;            //是否允许此方式积分    
        }

       
        
    }
}
