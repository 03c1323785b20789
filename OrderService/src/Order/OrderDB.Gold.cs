/*
 * Reads and writes the detail rows of an order for the OrderDB partial class. It upserts and
 * deletes gold-goods price rows, and it loads discounts, refunded quantities, payment lines,
 * deposit payment lines and salespeople for an order, either copying database values onto Goods
 * objects or building result lists. Every reader selects by ORDERNO, and where a flag parameter
 * exists, a flag of 1 switches it to the SKTORDER_ tables. Optional columns are added to the
 * SELECT text only when CommonUtils.CheckVersionBig passes for a version string, and the same test
 * guards reading them back, so both sides must change together. Failures are caught and reported
 * through a bool result, a null or partial list, the out MsgInfo, or LogHelper.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Configuration;

namespace OrderService.Order
{
    public partial class OrderDB
    {
        #region 黄金商品

        /// <summary>
        /// 保存订单商品明细黄金
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderno"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_ITEM_GOLD(IDataProvider _dataProvider, string sktno, string orderNo, Goods goods, out MsgInfo msgInfo)
        {
            // msgInfo stays null on every success path. That includes the early return for goods
            // whose GoodsType is not GoodsType.第四类, which writes nothing and still counts as
            // success.
            msgInfo = null;
            //如果不是黄金商品，直接返回
            if (goods.GoodsType != (int)GoodsType.第四类 )
                return true;

            int ret = -1;
            //先更新  如果成功 则没有问题  如果失败，再insert
            StringBuilder sb = new StringBuilder();
            object param = new object();

            try
            {
                // The save is an upsert keyed on ORDERNO and GUID. The UPDATE runs first, and the
                // INSERT runs only when the UPDATE touched no row, so saving the same goods twice
                // rewrites one row instead of adding a second.
                sb.Length = 0;
                sb.Append(" update ORDER_ITEM_GOLD set LSDJ_WB=:LSDJ_WB,LSDJ_RMB=:LSDJ_RMB,SGFY=:SGFY,SGFY_WB=:SGFY_WB,HL=:HL");
                sb.Append(" where ORDERNO=:ORDERNO");
                sb.Append(" AND GUID=:GUID");
                // LSDJ_RMB is derived rather than taken from goods: Price_WB times CurrencyRate,
                // rounded by RoundMoney and formatted by MoneyToString. For example, Price_WB 1000
                // at CurrencyRate 6.5 gives 6500.0 before rounding. Only the INSERT branch writes
                // TCKT_INX and INX, so an existing row keeps the indexes it was first stored with.
                param = new
                {
                    ORDERNO = orderNo,
                    GUID = goods.GoodsGuid,
                    TCKT_INX = goods.SubTicktInx,
                    INX = goods.SubGoodsInx,
                    LSDJ_WB = Common.CommonUtils.MoneyToString(goods.Price_WB),
                    LSDJ_RMB = Common.CommonUtils.MoneyToString(Common.CommonUtils.RoundMoney(goods.Price_WB * goods.CurrencyRate)),
                    SGFY = Common.CommonUtils.MoneyToString(goods.ProcessingFee),
                    SGFY_WB = Common.CommonUtils.MoneyToString(goods.ProcessingFee_WB),
                    HL = goods.CurrencyRate.ToString()
                };
                // ret is read as the count of affected rows. A value of 0 sends control to the
                // INSERT; any other value skips it and falls through to the debug log and success.
                ret = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), param);

                if (ret == 0)
                {
                    sb.Length = 0;
                    sb.Append("insert into ORDER_ITEM_GOLD(ORDERNO,GUID,TCKT_INX,INX,LSDJ_WB,LSDJ_RMB,SGFY,SGFY_WB,HL)");
                    sb.Append(" values (:ORDERNO,:GUID,:TCKT_INX,:INX,:LSDJ_WB,:LSDJ_RMB,:SGFY,:SGFY_WB,:HL");
                    sb.Append(")");
                    param = new
                    {
                        ORDERNO = orderNo,
                        GUID = goods.GoodsGuid,
                        TCKT_INX = goods.SubTicktInx,
                        INX = goods.SubGoodsInx,                  
                        LSDJ_WB = Common.CommonUtils.MoneyToString(goods.Price_WB),
                        LSDJ_RMB = Common.CommonUtils.MoneyToString(Common.CommonUtils.RoundMoney(goods.Price_WB * goods.CurrencyRate)),
                        SGFY = Common.CommonUtils.MoneyToString(goods.ProcessingFee),
                        SGFY_WB = Common.CommonUtils.MoneyToString(goods.ProcessingFee_WB),
                        HL = goods.CurrencyRate.ToString()
                    };
                    // The INSERT runs through the caller's _dataProvider. Anything other than
                    // exactly one inserted row is reported as a save failure through E2001.
                    ret = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), param, 0);

                    if (ret != 1)
                    {
                        msgInfo = ErrorMsg.E2001("黄金商品明细", "保存失败！", "");
                        return false;
                    }
                }

                // Logged on both the update and the insert path. It shows the rounded LSDJ_RMB
                // next to the raw product, so rounding differences can be traced per order and bar
                // code.
                LogHelper.Debug("黄金保存表LSDJ_RMB=" + Common.CommonUtils.MoneyToString(Common.CommonUtils.RoundMoney(goods.Price_WB * goods.CurrencyRate)) + "  (goods.Price_WB * goods.CurrencyRate)=" + goods.Price_WB * goods.CurrencyRate, orderNo + " BarCode=" + goods.BarCode);
            }
            catch (Exception ex)
            {
                // Any exception, whether from building parameters or from either statement, ends
                // in false with the exception message in msgInfo.
                msgInfo = ErrorMsg.E2001("保存黄金商品明细", ex.Message, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询黄金商品信息
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <param name="storeId">企业分店编码</param>
        /// <param name="goods">订单货品信息</param>
        /// <returns></returns>
        public static bool QueryOrderGoldGoodsInfo(int storeId, string orderNo, Goods goods, out MsgInfo msgInfo, int flag = 0)
        {
            msgInfo = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                object parm = new object();
                sb.Length = 0;
                sb.Append(" select SGFY,SGFY_WB,LSDJ_WB,LSDJ_RMB,HL");
                // A flag of 1 reads the VELLAVAN-prefixed copy of the table, and any other value reads
                // the ORDER table. The same switch is used by every query in this file.
                if (flag == 1)
                    sb.Append(" from SKTORDER_ITEM_GOLD ");
                else
                    sb.Append(" from ORDER_ITEM_GOLD ");
                sb.Append(" where ORDERNO =:ORDERNO ");
                sb.Append(" AND GUID=:GUID");
                parm = new
                {
                    ORDERNO = orderNo,
                    GUID = goods.GoodsGuid,
                };
                DataTable dt = new DataTable();
                dt = DbHelper.SelectAll(sb.ToString(), parm);
                // Only the first matching row is used. If no row matches ORDERNO and GUID, goods
                // keeps its current values and the method still returns true. True means the query
                // ran, not that a row was found.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Price_WB, both processing fees and CurrencyRate are overwritten. LSDJ_RMB is
                    // selected but not copied onto goods; the save path recomputes it from
                    // Price_WB and CurrencyRate.
                    goods.Price_WB = DbUtils.GetMoney(dt.Rows[0]["LSDJ_WB"]);
                    goods.ProcessingFee_WB = DbUtils.GetMoney(dt.Rows[0]["SGFY_WB"]);
                    goods.ProcessingFee = DbUtils.GetMoney(dt.Rows[0]["SGFY"]);
                    goods.CurrencyRate = DbUtils.GetDouble(dt.Rows[0]["HL"]);
                }
            }
            catch(Exception ex)
            {
                // On an exception, goods may already be partly updated; the error is both returned
                // in msgInfo and logged.
                msgInfo = ErrorMsg.E1002("查询订单黄金商品信息异常", "", ex, "");
                LogHelper.Error("查询订单黄金商品信息",ex);
                return false;
            }
            return true;
        }

        //删除订单黄金商品信息
        /// <summary>
        /// 删除订单黄金商品信息
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="orderNo">订单号</param>
        /// <param name="storeId">企业分店编码</param>
        /// <param name="guid">商品GUID</param>
        /// <param name="msgInfo">返回异常信息</param>
        /// <returns></returns>
        public static bool Delete_ORDER_ITEM_GOLD(IDataProvider _dataProvider, string orderNo,  int storeId, string guid, out MsgInfo msgInfo)
        {
            // result starts false and becomes true only after the delete reports at least one row,
            // so every failure path returns false.
            bool result = false;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object param = null;
            try
            {
                sb.Length = 0;
                // Always targets ORDER_ITEM_GOLD; this method has no flag. With a null or empty
                // guid the GUID filter is left off and every gold row of the order is removed.
                // Otherwise only that goods line's row is removed.
                sb.Append(" delete from ORDER_ITEM_GOLD where ORDERNO =:ORDERNO");
                if (!String.IsNullOrEmpty(guid))
                {
                    sb.Append(" AND GUID = :GUID");
                }
                param = new { ORDERNO = orderNo, GUID = guid };
                int iRet = DbHelper.DeleteSql(_dataProvider, sb.ToString(), param);
                // Zero deleted rows counts as a failure, so deleting for an order or guid that has
                // no gold row returns false with E2001.
                if (iRet <= 0)
                {
                    msgInfo = ErrorMsg.E2001("订单黄金商品操作", "订单黄金商品删除失败！", "");
                    return false;
                }
                result = true;              
            }
            catch(Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单黄金商品操作", "", ex, "");
                return result;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 获取交易折扣信息
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="goodsList">订单商品列表</param>
        /// <returns></returns>
        public static bool GetORDER_ITEM_DISC(string orderNo, List<Goods> goodsList, out MsgInfo msgInfo, int flag = 0)
        {
            // Failures are reported only through the false result and LogHelper; msgInfo is not
            // assigned again after this point.
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object param = new object();

            try
            {
                sb.Length = 0;
                // The column list and the ZKSL read in the bill branch below share the
                // CheckVersionBig("1.11") test. If the two disagree, reading the missing column
                // throws, and the method returns false.
                sb.Append("select ORDERNO, TCKT_INX, INX, ZKJE, ZKLX, ZKL, REFNO,CXDBH,CXDINX,CXHDDBH,ZKFTBL,SSFTFS,JKD,CXJJ_HS");
                if (Common.CommonUtils.CheckVersionBig("1.11"))
                    sb.Append(",ZKSL");

                if (flag == 1)
                    sb.Append(" from SKTORDER_ITEM_DISC ");
                else
                    sb.Append(" from ORDER_ITEM_DISC ");
                sb.Append(" where ORDERNO =:ORDERNO ");
                param = new
                {
                    @ORDERNO = orderNo,
                };
               
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // ZTCX chooses one of two shapes for the same rows. Unless it equals Y in any
                    // letter case, each row is folded into a single amount field on the goods
                    // according to its discount type. With Y, each row becomes a GoodsDiscountBill
                    // in DiscountBillList.
                    string bm5109 = ConfigurationManager.AppSettings["ZTCX"];
                    // Rows are matched to goods by ticket index and goods index. A row whose pair
                    // matches no goods is ignored, and a pair shared by several goods updates each
                    // of them.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int iTicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);
                        int iGoodsInx = DbUtils.GetInt(dt.Rows[i]["INX"]);

                        foreach (Goods goods in goodsList)
                        {
                            if (iTicktInx == goods.SubTicktInx && iGoodsInx == goods.SubGoodsInx)
                            {
                                if (string.IsNullOrEmpty(bm5109) || bm5109.ToUpper() != "Y")
                                {
                                    goods.DiscountType = DbUtils.GetInt(dt.Rows[i]["ZKLX"]);
                                    int discMoney = DbUtils.GetMoney(dt.Rows[i]["ZKJE"]);
                                    int refNo = DbUtils.GetInt(dt.Rows[i]["REFNO"]);
                                    // Amounts are assigned, not summed, so a later row of the same
                                    // type overwrites the earlier one. For example, two 前台让利 rows
                                    // of 300 and then 200 leave FrontDiscount at 200.
                                    switch (goods.DiscountType)
                                    {
                                        case (int)DiscountType.前台让利:
                                            goods.FrontDiscount = discMoney;
                                            break;
                                        case (int)DiscountType.会员折扣:
                                            goods.MemberDiscount = discMoney;
                                            goods.IRefNo_HY = refNo;
                                            break;
                                        // Only 全局后台折扣 also copies the promotion bill number and
                                        // index from CXDBH and CXDINX into backdiscountbill.
                                        case (int)DiscountType.全局后台折扣:
                                            goods.BackDiscount = discMoney;
                                            goods.IRefNo_ZK = refNo;
                                            goods.backdiscountbill.Refno = refNo;
                                            goods.backdiscountbill.BillId = DbUtils.GetInt(dt.Rows[i]["CXDBH"]);
                                            goods.backdiscountbill.Inx = DbUtils.GetInt(dt.Rows[i]["CXDINX"]);
                                            break;
                                        case (int)DiscountType.单品减价折扣:
                                            goods.DecreaseDiscount = discMoney;
                                            goods.IRefNo_MJ = refNo;
                                            break;
                                        case (int)DiscountType.直接改价:
                                            goods.ChangeDiscount = discMoney;
                                            break;
                                        case (int)DiscountType.头饰折扣:
                                            goods.FrontDiscount_TS = discMoney;
                                            break;
                                        case (int)DiscountType.导购折扣:
                                            goods.TourGuideDiscount = discMoney;
                                            break;
                                        case (int)DiscountType.加工费折扣:
                                            goods.GoldProcessingDiscount = discMoney;
                                            break;
                                        case (int)DiscountType.优惠券:
                                            goods.DiscountCouponDiscount = discMoney;
                                            break;
                                        // Any unlisted discount type is treated as a back
                                        // discount, but only the reference number is kept. The
                                        // BillId and Inx of backdiscountbill keep their previous
                                        // values.
                                        default:
                                            goods.BackDiscount = discMoney;
                                            goods.IRefNo_ZK = refNo;
                                            goods.backdiscountbill.Refno = refNo;
                                            break;
                                    }
                                }
                                else
                                {
                                    // The bill keeps every column of the row: type, reference,
                                    // amount, rate, split ratio and split mode, plus the ZKSL
                                    // count under the same version test as the SELECT.
                                    GoodsDiscountBill disBill = new GoodsDiscountBill();
                                    disBill.DiscountType = DbUtils.GetInt(dt.Rows[i]["ZKLX"]);
                                    disBill.Refno = DbUtils.GetInt(dt.Rows[i]["REFNO"]);
                                    disBill.DiscountMoney = DbUtils.GetMoney(dt.Rows[i]["ZKJE"]);
                                    disBill.DiscountRate = DbUtils.GetFloat(dt.Rows[i]["ZKL"]);
                                    disBill.BillId = DbUtils.GetInt(dt.Rows[i]["CXDBH"]);
                                    disBill.Inx = DbUtils.GetInt(dt.Rows[i]["CXDINX"]);
                                    disBill.Cxhdbh = DbUtils.GetString(dt.Rows[i]["CXHDDBH"]);
                                    // CXDBH is read twice: as an int into BillId and as a string
                                    // into Cxdbh.
                                    disBill.Cxdbh = DbUtils.GetString(dt.Rows[i]["CXDBH"]);
                                    disBill.Ftbl = DbUtils.GetFloat(dt.Rows[i]["ZKFTBL"]);
                                    disBill.Ssftfs = DbUtils.GetInt(dt.Rows[i]["SSFTFS"]);
                                    disBill.Jkd = DbUtils.GetFloat(dt.Rows[i]["JKD"]);
                                    disBill.Cxjj_hs = DbUtils.GetFloat(dt.Rows[i]["CXJJ_HS"]);
                                    if (Common.CommonUtils.CheckVersionBig("1.11"))
                                        disBill.DiscountCount = DbUtils.GetFloat(dt.Rows[i]["ZKSL"]);

                                    // Goods with PromotionGoodsbj 1 or 2 take their promotion bill
                                    // number, plan id (from REFNO) and plan index (from CXDINX)
                                    // from any row with a positive bill id. A later such row
                                    // overwrites them.
                                    if ((goods.PromotionGoodsbj == "1" || goods.PromotionGoodsbj == "2") && disBill.BillId > 0)
                                    {
                                        goods.Cxdbh = DbUtils.GetInt(dt.Rows[i]["CXDBH"]).ToString();
                                        goods.Cxfaid = DbUtils.GetInt(dt.Rows[i]["REFNO"]).ToString();
                                        goods.Cxfaxh = DbUtils.GetInt(dt.Rows[i]["CXDINX"]).ToString();
                                    }

                                    // The list is created on demand, and at most one bill per
                                    // discount type is kept. The first existing bill of the same
                                    // type is removed before the new one is added. The break right
                                    // after Remove ends the foreach before the changed list would
                                    // be enumerated again, which would otherwise throw.
                                    if (goods.DiscountBillList == null)
                                        goods.DiscountBillList = new List<GoodsDiscountBill>();
                                    foreach (GoodsDiscountBill gdb in goods.DiscountBillList)
                                    {
                                        if (gdb.DiscountType == disBill.DiscountType)
                                        {
                                            goods.DiscountBillList.Remove(gdb);
                                            break;
                                        }
                                    }
                                    goods.DiscountBillList.Add(disBill);
                                }
                            }
                        }
                    }
                }

                //若返回的goodsList中有使用优惠券  则设置优惠券到对应商品中 
                bool bIsUsedCouponDisc = false;
                // Coupon rows are loaded only if some goods already shows a coupon. That is either
                // a nonzero DiscountCouponDiscount from the first shape or a 优惠券 bill from the
                // second. Once one is found, the flag check skips the remaining goods.
                foreach (Goods goods in goodsList)
                {
                    if (bIsUsedCouponDisc == false)
                    {
                        if (goods.DiscountCouponDiscount != 0)
                        {
                            bIsUsedCouponDisc = true;
                        }
                        else
                        {
                            if (goods.DiscountBillList != null)
                            {
                                foreach (GoodsDiscountBill disBill in goods.DiscountBillList)
                                {
                                    if (disBill.DiscountType == (int)DiscountType.优惠券)
                                    {
                                        bIsUsedCouponDisc = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (bIsUsedCouponDisc)
                {
                    // Coupon lists and amounts are cleared before reloading, so calling this
                    // method again does not duplicate coupon bills. DiscountCouponDiscount is set
                    // again below from the coupon rows (the last row of a goods wins).
                    foreach (Goods goods in goodsList)
                    {
                        goods.DiscountCouponBillList.Clear();
                        goods.DiscountCouponDiscount = 0;
                    }


                    // The same flag switch picks the coupon table. These rows carry no ticket or
                    // goods index.
                    sb.Length = 0;
                    sb.Append("select ORDERNO,SKTNO,CRMINX,GUID,YHQNO,YHQID,ZKJE,ZKL,ZKDBH");
                    if (flag == 1)
                        sb.Append(" from SKTORDER_ITEM_DISCCOUPON");
                    else
                        sb.Append(" from ORDER_ITEM_DISCCOUPON");
                    sb.Append(" where ORDERNO =:ORDERNO ");
                    param = new
                    {
                        @ORDERNO = orderNo,
                    };

                    dt = DbHelper.SelectAll(sb.ToString(), param);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Coupon rows are matched by CRMINX against goods.CrmInx. Every matching
                        // row adds its own DiscountCouponBill, so one goods can list several
                        // coupons even though it keeps a single coupon amount.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            int crmInx = DbUtils.GetInt(dt.Rows[i]["CRMINX"]);
                            foreach (Goods goods in goodsList)
                            {
                                if (crmInx == goods.CrmInx)
                                {
                                    DiscountCouponBill couponBill = new DiscountCouponBill();
                                    couponBill.couponCode = DbUtils.GetString(dt.Rows[i]["YHQNO"]);
                                    couponBill.couponId = DbUtils.GetInt(dt.Rows[i]["YHQID"]);
                                    couponBill.inx = DbUtils.GetInt(dt.Rows[i]["CRMINX"]);
                                    couponBill.discountRate = DbUtils.GetDouble(dt.Rows[i]["ZKL"]);
                                    couponBill.discountBillId = DbUtils.GetString(dt.Rows[i]["ZKDBH"]);
                                    couponBill.discountMoney = DbUtils.GetMoney(dt.Rows[i]["ZKJE"]);
                                    
                                    goods.DiscountCouponBillList.Add(couponBill);
                                    goods.DiscountCouponDiscount = couponBill.discountMoney;
                                }
                            }

                        }
                    }
                }



                // Returns true once both queries have run, even when no discount row matched any
                // goods.
                return true;

            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + orderNo + "订单商品查找折扣单异常！", ex);
                return false;
            }
        }

        /// <summary>
        /// 获取退货数量
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="goodsList">订单商品列表</param>
        /// <returns></returns>
        public static bool GetORDER_ITEM_THSL(string orderNo, List<Goods> goodsList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parm = new object();
            try
            {
                sb.Length = 0;
                // The table name is fixed here because this method takes no flag.
                sb.Append("select THSL,TCKT_INX,INX,SP_ID from QTTHSL");
                sb.Append(" where ORDERNO =:ORDERNO");
                parm = new
                {
                    @ORDERNO=orderNo,
                };

                DataTable dt = DbHelper.SelectAll(sb.ToString(), parm);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int iTicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);
                        int iGoodsInx = DbUtils.GetInt(dt.Rows[i]["INX"]);
                        int iSpId = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);

                        foreach (Goods goods in goodsList)
                        {
                            // A row must match the ticket index, the goods index and the goods id
                            // (SP_ID against goods.Id). The matched goods takes THSL as its
                            // already refunded quantity, and a later matching row replaces it.
                            // Goods with no matching row keep whatever HasedRefundCount they had.
                            if (goods.SubTicktInx == iTicktInx && goods.SubGoodsInx == iGoodsInx && goods.Id == iSpId)
                            {
                                goods.HasedRefundCount = DbUtils.GetDouble(dt.Rows[i]["THSL"]);
                            }
                        }
                    }
                }
                // Returns true even when the order has no refund row.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + orderNo + "订单商品查找退货数量异常！", ex);
                return false;
            }
        }

        /// <summary>
        /// 查询订单收款方式
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="storeId">企业分店编码</param>
        /// <returns></returns>
        public static List<TicketPayItem> GetOrderPayList(int storeId, string orderNo, string sktno, out MsgInfo msgInfo, int flag = 0)
        {
            // list stays null until a row is found, so callers get null rather than an empty list
            // when nothing matches. On an exception they get whatever was built so far.
            List<TicketPayItem> list = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parms = new object();
            try
            {
                // Each optional column group is tied to a condition that is tested again,
                // identically, when reading each row. The 1.24 group is also enabled when the
                // project code returned for sktno and 105 equals ProjectCode.jallelix.
                sb.Append("select A.SKFS,A.SKJE,A.YYJE,A.PAYGUID,B.NAME,B.TYPE,B.BJ_YH,B.YHQID,B.ZLCLFS");
                if (Common.CommonUtils.CheckVersionBig("1.05"))
                    sb.Append(",C.ISCODED,A.HL,A.TAXAMOUNT,SKJE_BB");
                if (Common.CommonUtils.CheckVersionBig("1.14"))
                    sb.Append(",A.ZLJE");
                if (Common.CommonUtils.CheckVersionBig("1.24") || BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ((int)ProjectCode.jallelix).ToString())
                    sb.Append(",B.BJ_QLY,A.YHJE");

                if (flag == 1)
                    sb.Append(" from SKTORDER_PAY A,SKFS B");
                else
                    sb.Append(" from ORDER_PAY A,SKFS B");

                // The YHQDEF left join supplies C.ISCODED and is added under the same 1.05 test as
                // that column. It hangs off SKFS through B.YHQID, so payment methods with no
                // coupon definition still appear.
                if (Common.CommonUtils.CheckVersionBig("1.05"))
                    sb.Append(" left join YHQDEF C on B.YHQID=C.YHQID");


                sb.Append(" where A.SKFS=B.CODE AND A.ORDERNO =:ORDERNO");

                // Deposit (定金单) payments are left out here and appended later as separate items
                // with nested deposit details, so they are not listed twice.
                sb.Append(" AND A.SKFS<>:SKFS");
                parms = new
                {
                    ORDERNO = orderNo,
                    SKFS = (int)PayTypes.定金单,   
                };
 

                DataTable dt = DbHelper.SelectAll(sb.ToString(), parms);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<TicketPayItem>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        TicketPayItem item = new TicketPayItem();
                        item.PayName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        item.PayAmount = DbUtils.GetMoney(dt.Rows[i]["SKJE"]);
                        item.OverflowAmount = DbUtils.GetMoney(dt.Rows[i]["YYJE"]);
                        item.PayCode = DbUtils.GetInt(dt.Rows[i]["SKFS"]);
                        item.PayType = DbUtils.GetInt(dt.Rows[i]["TYPE"]);
                        item.Yhbj = DbUtils.GetInt(dt.Rows[i]["BJ_YH"]);
                        item.Yhqid = DbUtils.GetInt(dt.Rows[i]["YHQID"]);
                        item.PayGuid = DbUtils.GetString(dt.Rows[i]["PAYGUID"]);
                        item.ChangeType = DbUtils.GetInt(dt.Rows[i]["ZLCLFS"]);
                        if (Common.CommonUtils.CheckVersionBig("1.05"))
                        {
                            item.Iscoded = DbUtils.GetInt(dt.Rows[i]["ISCODED"]);
                            item.Rate = DbUtils.GetDouble(dt.Rows[i]["HL"]);
                            item.PayAmount_original = DbUtils.GetMoney(dt.Rows[i]["SKJE_BB"]);
                            item.PayAmount_tax_share = DbUtils.GetMoney(dt.Rows[i]["TAXAMOUNT"]);
                        }
                        if (Common.CommonUtils.CheckVersionBig("1.14"))
                            item.ChangeAmount = DbUtils.GetMoney(dt.Rows[i]["ZLJE"]);
                        if (Common.CommonUtils.CheckVersionBig("1.24") || BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105") == ((int)ProjectCode.jallelix).ToString())
                        {
                            item.OtherFTBJ = DbUtils.GetInt(dt.Rows[i]["BJ_QLY"]);
                            item.Yhje = DbUtils.GetMoney(dt.Rows[i]["YHJE"]);
                        }
                        list.Add(item);

                    }

                }
                //获取每种收款收取详情
                List<OrderPayitem> payInfos = GetOrderPayInfo(storeId, orderNo, out msgInfo, flag);
                // Details come from GetOrderPayInfo with the same store, order and flag. They are
                // attached to every item whose PayCode, compared as a string, equals the detail's
                // pay_code. That call also writes msgInfo, which becomes this method's out value
                // unless a later step replaces it.
                if (payInfos != null && list != null)
                {
                    foreach (TicketPayItem item in list)
                    {
                        foreach (OrderPayitem orderPayItem in payInfos)
                        {
                            if (item.PayCode.ToString() == orderPayItem.pay_code)
                            {
                                item.PayInfoList.Add(orderPayItem);
                            }
                        }
                    }
                }

                // Deposit items are added only when CheckVersionBig("1.04") passes. Otherwise the
                // order's deposit rows are absent from the result.
                if (Common.CommonUtils.CheckVersionBig("1.04"))
                {
                    //将订单定金单带上
                    sb.Length = 0;
                    sb.Append("select SKFS,SKJE,YYJE,PAYGUID");
                    if (flag == 1)
                        sb.Append(" from SKTORDER_PAY");
                    else
                        sb.Append(" from ORDER_PAY");

                    sb.Append(" where SKFS=:SKFS AND ORDERNO =:ORDERNO");


                    parms = new
                    {
                        ORDERNO = orderNo,
                       SKFS = (int)PayTypes.定金单,   
                    };

                    dt = DbHelper.SelectAll(sb.ToString(), parms);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        if (list == null)
                            list = new List<TicketPayItem>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Deposit items are built from ORDER_PAY alone, because no SKFS join
                            // supplies the other columns here. So the name is fixed, PayType
                            // repeats the SKFS code, change handling is 找零, Yhbj is 0 and Yhqid is
                            // -1.
                            TicketPayItem item = new TicketPayItem();
                            item.PayName = "定金单";
                            item.PayAmount = DbUtils.GetMoney(dt.Rows[i]["SKJE"]);
                            item.OverflowAmount = DbUtils.GetMoney(dt.Rows[i]["YYJE"]);
                            item.PayCode = DbUtils.GetInt(dt.Rows[i]["SKFS"]);
                            item.PayType = DbUtils.GetInt(dt.Rows[i]["SKFS"]);
                            item.PayGuid = DbUtils.GetString(dt.Rows[i]["PAYGUID"]);
                            item.ChangeType = (int)ChangeType.找零;
                            item.Yhbj = 0;
                            item.Yhqid = -1;
                            // Each deposit item loads the full deposit-detail list of the order,
                            // so two deposit rows would each carry the same details. The call also
                            // overwrites msgInfo.
                            item.DJDPayInfoList = GetOrderDJDPayList(storeId, orderNo, out msgInfo, flag);
                            list.Add(item);
                        }
                    }
                    else
                    {
                        // With no deposit row and no other payment row, the method ends here and
                        // returns list, which is null or empty in this case.
                        if (list == null || (list != null && list.Count <= 0))
                        {
                            ErrorMsg.E2001("订单收款方式没有查到", "订单收款方式没有查到!", "");
                            return list;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere, including inside the nested detail lookups, yields the
                // partial list and a generic E2001 message.
                LogHelper.Error("订单" + orderNo + "订单收款方式查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单收款方式查找异常", "订单收款方式查找异常!", "");
                return list;
            }
            return list;
        }

        /// <summary>
        /// 查询订单收款方式
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="storeId">企业分店编码</param>
        /// <returns></returns>
        public static List<TicketPayItem> GetOrderDJDPayList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0)
        {
            // Returns null both when no deposit-detail row exists and when the query throws.
            // msgInfo keeps the null set here on every path, so a caller can tell these cases
            // apart only through the log.
            List<TicketPayItem> list = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parms = new object();
            try
            {
                // Rows are joined to SKFS on the payment code to get name, type and coupon flags,
                // and DJDH carries each row's deposit number. HL and SKJE_BB are selected and read
                // under the same 1.05 test.
                sb.Append("select A.SKFS,A.SKJE,A.YYJE,A.PAYGUID,B.NAME,B.TYPE,B.BJ_YH,B.YHQID,A.DJDH");

                if (Common.CommonUtils.CheckVersionBig("1.05"))
                    sb.Append(",A.HL,A.SKJE_BB");

                if (flag == 1)
                    sb.Append(" from SKTORDER_PAY_DJD A,SKFS B ");
                else
                    sb.Append(" from ORDER_PAY_DJD A,SKFS B");

                sb.Append(" where A.SKFS=B.CODE AND A.ORDERNO =:ORDERNO");

                parms = new
                {
                    ORDERNO = orderNo,
                };
             
                DataTable dt = DbHelper.SelectAll(sb.ToString(), parms);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<TicketPayItem>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        TicketPayItem item = new TicketPayItem();
                        item.PayName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        item.PayAmount = DbUtils.GetMoney(dt.Rows[i]["SKJE"]);
                        item.OverflowAmount = DbUtils.GetMoney(dt.Rows[i]["YYJE"]);
                        item.PayCode = DbUtils.GetInt(dt.Rows[i]["SKFS"]);
                        item.PayType = DbUtils.GetInt(dt.Rows[i]["TYPE"]);
                        item.Yhbj = DbUtils.GetInt(dt.Rows[i]["BJ_YH"]);
                        item.Yhqid = DbUtils.GetInt(dt.Rows[i]["YHQID"]);
                        item.PayGuid = DbUtils.GetString(dt.Rows[i]["PAYGUID"]);
                        item.DJDH= DbUtils.GetString(dt.Rows[i]["DJDH"]);
                        if (Common.CommonUtils.CheckVersionBig("1.05"))
                        {
                            item.Rate = DbUtils.GetDouble(dt.Rows[i]["HL"]);
                            item.PayAmount_original = DbUtils.GetMoney(dt.Rows[i]["SKJE_BB"]);
                        }
                        list.Add(item);
                    }
                }
                else
                {
                    ErrorMsg.E2001("定金单收款明细查询", "定金单收款明细没有查到!", "");
                    return list;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + orderNo + "定金单收款方式查找异常！", ex);
                ErrorMsg.E2001("定金单收款明细查询异常", ex.Message, "");
                return list;
            }
            return list;
        }

        /// <summary>
        /// 查询订单营业员
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="storeId">企业分店编码</param>
        /// <returns></returns>
        public static List<Data.ShopEmployeeInfo> GetOrderSalerList(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0, int info = 0)
        {
            List<Data.ShopEmployeeInfo> list = null;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object parms = new object();
            try
            {
                // Each row gives a ticket index, a salesperson id and a department id. The
                // person's code, name, department and shop stay empty until the lookup below fills
                // them.
                sb.Append("select TCKT_INX,YYY,DEPTID");
                if (flag == 1)
                    sb.Append(" from SKTORDER_PERSON");
                else
                    sb.Append(" from ORDER_PERSON");

                sb.Append(" where ORDERNO =:ORDERNO");
                parms = new
                {
                    ORDERNO = orderNo,
                };
              
                DataTable dt = DbHelper.SelectAll(sb.ToString(), parms);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<Data.ShopEmployeeInfo>();
                    for (int i = 0; i < dt.Rows.Count; ++i)
                    {
                        Data.ShopEmployeeInfo item = new Data.ShopEmployeeInfo();
                        item.TicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);
                        item.PersonId = DbUtils.GetInt(dt.Rows[i]["YYY"]);
                        item.PersonDeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);

                        list.Add(item);
                    }
                }
                // A nonzero info skips the lookup and returns only the ids. With info 0, each
                // salesperson is looked up by store id and person id through PersonProc.GetPerson.
                // A failed or empty lookup leaves the item as read from the table, and msgInfo
                // ends up holding the value from the last call.
                if (list != null && info == 0)
                {
                    foreach (var item in list)
                    {
                        Person tmpSaler;
                        if (BaseService.Common.PersonProc.GetPerson(storeId.ToString(), "", "", item.PersonId, "2", out tmpSaler, out msgInfo))
                        {
                            if (tmpSaler != null)
                            {
                                item.PersonCode = tmpSaler.PersonCode;
                                // PersonId and PersonDeptId are replaced from the person record,
                                // so the table's DEPTID gives way to the department stored on that
                                // record.
                                item.PersonId = tmpSaler.PersonId;
                                item.PersonName = tmpSaler.PersonName;
                                item.PersonDeptCode = tmpSaler.PersonDeptCode;
                                item.PersonDeptId = tmpSaler.PersonDeptId;
                                item.PersonDeptName = tmpSaler.PersonDeptName;
                                item.ShopID = tmpSaler.ShopID;
                                item.ShopName = tmpSaler.ShopName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, the list built so far is returned, possibly with only some
                // salespeople filled in by the lookup.
                LogHelper.Error("订单" + orderNo + "订单查找营业员异常！", ex);
                msgInfo = ErrorMsg.E2001("订单营业员查找异常", "订单营业员查找异常!", "");
                return list;
            }
            return list;
        }
    }
}
