/*
 * Saves a POS order's goods lines, their tax-free breakdown and their discount rows into the order
 * tables, and calls the stored procedures that turn saved orders into sales records.
 * UpDateOrderAndOrderItem is the main path. It recomputes the order total and updates the order
 * header. It then deletes the existing item and discount rows and calls SaveORDER_ITEM and
 * SaveORDER_ITEM_DISC to insert them again from the ticket's goods list, so rows are rewritten
 * rather than appended. The savers build one parameterised INSERT per row, add optional columns
 * when CommonUtils.CheckVersionBig reports a newer schema, and stop at the first failed write. The
 * procedure wrappers share one rule: no output parameters, or a first output value that is empty
 * or "null", means success; any other value is returned as the error text.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Deal;
using DataProvider;
using OrderService.Data;
using System;
using System.Collections.Generic;
using System.Text;
namespace OrderService.Order
{
    /// <summary>
    /// 订单数据库操作相关
    /// </summary>
    public partial class OrderDB
    {
        /// <summary>
        /// 保存商品明细
        /// </summary>
        public static bool SaveORDER_ITEM(IDataProvider _dataProvider, string storeCode, string sktno, string orderNo, long jlbh, List<Goods> goodsList, int Jylx, out MsgInfo msgInfo)
        {
            // Both results start empty; _flag keeps the affected-row count of the latest insert
            // and is checked after each one.
            msgInfo = null;
            int _flag = -1;

            VELLAVAN _vellavanInfo;
            // Till settings are looked up by till number and store code. Two flags from them steer
            // this method: permit_cy decides whether the TASTEID column is written, and
            // permit_freetax decides whether each item also gets a POS_ORDER_FREETAX row.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(sktno, storeCode, out _vellavanInfo, out msgInfo);
            // Without till settings the method returns before any insert, so no item rows are
            // written for this call. This lookup sits outside the try block, so an exception it
            // throws reaches the caller.
            if (_vellavanInfo == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }


            // One builder serves every statement in the loop and is cleared with Length = 0 before
            // each one, so no text from the previous goods line is carried over.
            StringBuilder sql = new StringBuilder();
            Object paramObj = new object();
            try
            {
                //明细表保存
                foreach (Goods _goodsInfo in goodsList)
                {
                    // A pack quantity of 0 is stored as 1. This changes the caller's Goods object,
                    // so SPJX is never written as 0 when that column is present.
                    if (_goodsInfo.Spjx == 0) _goodsInfo.Spjx = 1;
                    sql.Length = 0;
                    // This is the base column list. Every optional column appended below has a
                    // matching placeholder appended in the same order in the VALUES part, and the
                    // two halves must stay in step or the column count will not match the values.
                    sql.Append("insert into ORDER_ITEM(ORDERNO,SKTNO,JLBH,TCKT_INX,INX,DEPTID,DEPTCODE,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,CRMINX,GUID,INPUTCODE,CODE,YHJE,MBYH,JF,STAMP,YYY,TCKT_INX_OLD,INX_OLD");
                    // Each CheckVersionBig gate adds the columns of one schema version. The same
                    // gates are repeated for the placeholders after the VALUES keyword, so adding
                    // or removing a column means editing both blocks.
                    if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        sql.Append(",BZ");
                    }
                    if (CommonUtils.CheckVersionBig("1.03"))
                    {
                        sql.Append(",CXSPBJ");
                    }
                    if (CommonUtils.CheckVersionBig("1.06"))
                    {
                        sql.Append(",BGH");
                    }
                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        sql.Append(",XSDD_JLBH,SPJX");
                    }
                    if (CommonUtils.CheckVersionBig("1.16"))
                    {
                        sql.Append(",YDBJ");
                    }
                    if (CommonUtils.CheckVersionBig("1.17"))
                    {
                        sql.Append(",XJBARCODE");
                    }
                    if (CommonUtils.CheckVersionBig("1.21"))
                    {
                        sql.Append(",TJRCODE");
                    }
                    // TASTEID is written only when permit_cy is 0. The placeholder block further
                    // down uses the same condition.
                    if (_vellavanInfo.permit_cy == 0)
                    {
                        sql.Append(",TASTEID");
                    }
                    // The two ORIGINAL columns are always appended last, after every optional
                    // column, in both the column list and the placeholder list.
                    sql.Append(",ORDERNO_ORIGINAL,FDBH_ORIGINAL");
                    sql.Append(")");
                    //参数
                    sql.Append("values (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:INX,:DEPTID,:DEPTCODE,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:CRMINX,:GUID,:INPUTCODE,:CODE,:YHJE,:MBYH,:JF,:STAMP,:YYY,:TCKT_INX_OLD,:INX_OLD");
                    if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        sql.Append(",:BZ");
                    }
                    if (CommonUtils.CheckVersionBig("1.03"))
                    {
                        sql.Append(",:CXSPBJ");
                    }
                    if (CommonUtils.CheckVersionBig("1.06"))
                    {
                        sql.Append(",:BGH");
                    }
                    if (CommonUtils.CheckVersionBig("1.07"))
                    {
                        sql.Append(",:XSDD_JLBH,:SPJX");
                    }
                    if (CommonUtils.CheckVersionBig("1.16"))
                    {
                        sql.Append(",:YDBJ");
                    }
                    if (CommonUtils.CheckVersionBig("1.17"))
                    {
                        sql.Append(",:XJBARCODE");
                    }
                    if (CommonUtils.CheckVersionBig("1.21"))
                    {
                        sql.Append(",:TJRCODE");
                    }
                    if (_vellavanInfo.permit_cy == 0)
                    {
                        sql.Append(",:TASTEID");
                    }
                    sql.Append(",:ORDERNO_ORIGINAL,:FDBH_ORIGINAL");
                    sql.Append(")");
                    // The parameter object always carries every property, including those whose
                    // placeholders a version gate left out. XSJE is SaleMoney plus TaxAmount; for
                    // example, 1000 + 60 gives 1060, which is then formatted by MoneyToString.
                    paramObj = new
                    {
                        ORDERNO = orderNo,
                        SKTNO = sktno,
                        JLBH = jlbh.ToString(),
                        TCKT_INX = _goodsInfo.SubTicktInx,
                        INX = _goodsInfo.SubGoodsInx,
                        DEPTID = _goodsInfo.DeptId,
                        DEPTCODE = _goodsInfo.DeptCode,
                        SP_ID = _goodsInfo.Id,
                        BARCODE = _goodsInfo.BarCode,
                        LSDJ = CommonUtils.MoneyToString(_goodsInfo.Price),
                        XSSL = _goodsInfo.SaleCount.ToString(),
                        XSJE = CommonUtils.MoneyToString(_goodsInfo.SaleMoney + _goodsInfo.TaxAmount),
                        ZKJE = CommonUtils.MoneyToString(_goodsInfo.Discount),
                        CRMINX = _goodsInfo.CrmInx,
                        GUID = _goodsInfo.GoodsGuid,
                        INPUTCODE = _goodsInfo.InputCode,
                        CODE = _goodsInfo.Code,
                        YHJE = CommonUtils.MoneyToString(_goodsInfo.PreferentialMoney),
                        MBYH = CommonUtils.MoneyToString(_goodsInfo.DecreasePreferential),
                        JF = _goodsInfo.Cent.ToString(),
                        STAMP = _goodsInfo.Stamp,
                        YYY = _goodsInfo.PersonId,
                        BZ = _goodsInfo.Remark,
                        BGH = _goodsInfo.PackageNo,
                        TCKT_INX_OLD = _goodsInfo.SubTicktInx_old,
                        INX_OLD = _goodsInfo.SubGoodsInx_old,
                        ORDERNO_ORIGINAL = _goodsInfo.OriginalOrderNo,
                        XSDD_JLBH = _goodsInfo.Xsdd_jlbh,
                        SPJX = _goodsInfo.Spjx,
                        FDBH_ORIGINAL = _goodsInfo.OriginalStoreId,
                        CXSPBJ = _goodsInfo.PromotionGoodsbj,
                        YDBJ = _goodsInfo.Yd_bj,
                        XJBARCODE = _goodsInfo.Xj_Barcode,
                        TJRCODE = _goodsInfo.TjrCode,
                        TASTEID = _goodsInfo.TasteId
                    };
                    // Each insert must report exactly one affected row. Any other result,
                    // including -1, stops the whole loop with a failure, and rows already inserted
                    // for earlier goods are not removed here.
                    _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                    if (_flag != 1)
                    {
                        msgInfo = ErrorMsg.E2001("SaveORDER_ITEM", "保存失败！", "");
                        return false;
                    }
                    // A tax-free row is written for every goods line on tills with permit_freetax
                    // 1, whatever the transaction type. Its fields are only computed when Jylx is
                    // 0; for other types, whatever values the Goods object already holds are
                    // saved.
                    if (_vellavanInfo.permit_freetax == 1)
                    {
                        if (Jylx == 0)//消费
                        {
                            //~!~免税款台订单
                            if (_goodsInfo.TaxAmount != 0)
                            {
                                // A taxed item puts Xsje_FreeTax into TaxFreeAmount_TaxedProduct,
                                // and an untaxed one puts it into TaxFreeAmount. Only one of the
                                // two is set here, so the other keeps whatever value the Goods
                                // object already had.
                                _goodsInfo.Taxed = 1;
                                _goodsInfo.TaxFreeAmount_TaxedProduct = _goodsInfo.Xsje_FreeTax;
                            }
                            else
                            {
                                _goodsInfo.Taxed = 0;
                                _goodsInfo.TaxFreeAmount = _goodsInfo.Xsje_FreeTax;
                            }
                            if (_goodsInfo.Xsje_FreeTax != 0)
                            {
                                // Taxed quantity is the amount left after discount and tax-free
                                // sales, divided by ActPrice and rounded up. Example: SaleMoney
                                // 3000, Discount 0, Xsje_FreeTax 1000 and ActPrice 1000 give
                                // ceil(2000 / 1000) = 2, so with SaleCount 3 the tax-free quantity
                                // is 1.
                                _goodsInfo.Tax_count = (float)Math.Ceiling((double)(_goodsInfo.SaleMoney - _goodsInfo.Discount - _goodsInfo.Xsje_FreeTax) / (double)_goodsInfo.ActPrice);
                                _goodsInfo.Freetax_count =
                                    (float)_goodsInfo.SaleCount - _goodsInfo.Tax_count;
                            }
                            else
                            {
                                // With no tax-free amount, the whole quantity counts as taxed and
                                // Freetax_count becomes 0.
                                _goodsInfo.Tax_count = (float)_goodsInfo.SaleCount;

                                _goodsInfo.Freetax_count =
                                  (float)_goodsInfo.SaleCount - _goodsInfo.Tax_count;
                            }
                            // The pre-tax price uses the same difference as the taxed-quantity
                            // step above; with the numbers from that example it is 3000 - 0 - 1000
                            // = 2000, and it is saved as PRICEBEFORE.
                            _goodsInfo.Ms_wsjg = _goodsInfo.SaleMoney - _goodsInfo.Discount - _goodsInfo.Xsje_FreeTax;

                        }

                        sql.Length = 0;
                        // MSXPH receives the order number, the same value as ORDERNO.
                        sql.Append("insert into POS_ORDER_FREETAX(ORDERNO,GUID,MSXPH,SP_ID,TAXRATE,TAXAMOUNT,PRICEBEFORE,TAXED,TAXEDBUTFREE,TAXFREEAMOUNT,TAXFREEAMOUNT_TAXEDPRODUCT,MS_SPDL,MS_SPXL,XSSL,FREETAX_SL,TAX_SL");
                        sql.Append(")");
                        sql.Append(" values (:ORDERNO,:GUID,:MSXPH,:SP_ID,:TAXRATE,:TAXAMOUNT,:PRICEBEFORE,:TAXED,:TAXEDBUTFREE,:TAXFREEAMOUNT,:TAXFREEAMOUNT_TAXEDPRODUCT,:MS_SPDL,:MS_SPXL,:XSSL,:FREETAX_SL,:TAX_SL");
                        sql.Append(")");
                        paramObj = new
                        {
                            ORDERNO = orderNo,
                            GUID = _goodsInfo.GoodsGuid,
                            MSXPH = orderNo,
                            SP_ID = _goodsInfo.Id,
                            TAXRATE = _goodsInfo.Ms_sl.ToString(),
                            TAXAMOUNT = CommonUtils.MoneyToString(_goodsInfo.TaxAmount),
                            PRICEBEFORE = CommonUtils.MoneyToString(_goodsInfo.Ms_wsjg),
                            TAXED = _goodsInfo.Taxed,
                            TAXEDBUTFREE = _goodsInfo.TaxedButFree,
                            TAXFREEAMOUNT = CommonUtils.MoneyToString(_goodsInfo.TaxFreeAmount),
                            TAXFREEAMOUNT_TAXEDPRODUCT = CommonUtils.MoneyToString(_goodsInfo.TaxFreeAmount_TaxedProduct),
                            MS_SPDL = _goodsInfo.Ms_spdl,
                            MS_SPXL = _goodsInfo.Ms_spxl,
                            FREETAX_SL = _goodsInfo.Freetax_count.ToString(),
                            TAX_SL = _goodsInfo.Tax_count.ToString(),
                            XSSL = _goodsInfo.SaleCount.ToString()
                        };
                        // The tax-free row follows the same exactly-one-row rule as the item
                        // insert.
                        _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                        if (_flag != 1)
                        {
                            msgInfo = ErrorMsg.E2001("POS_ORDER_FREETAX", "保存失败！", "");
                            return false;
                        }
                    }

                    //处理保存黄金商品明细信息
                    bool goldrs = SaveORDER_ITEM_GOLD(_dataProvider, sktno, orderNo, _goodsInfo, out msgInfo);
                    // Gold details are saved for each goods line after its item and tax-free rows.
                    // On failure the message returned by SaveORDER_ITEM_GOLD is replaced with a
                    // generic one.
                    if (!goldrs)
                    {
                        msgInfo = ErrorMsg.E2001("黄金商品明细", "保存失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised while building or running the inserts, or during the tax
                // arithmetic, are wrapped together with the exception and reported as a failure.
                msgInfo = ErrorMsg.E1002("SaveORDER_ITEM", "", ex, "");
                return false;
            }

            // Reached only when every goods line saved; an empty goods list returns true after
            // just the till lookup.
            return true;
        }
        /// <summary>
        /// 保存商品折扣明细
        /// </summary>
        public static bool SaveORDER_ITEM_DISC(IDataProvider _dataProvider, string sktno, string orderNo, List<Goods> goodsList, out MsgInfo msgInfo)
        {
            // Writes coupon rows to ORDER_ITEM_DISCCOUPON and discount rows to ORDER_ITEM_DISC for
            // each goods line. Lines without discounts add nothing.
            msgInfo = null;
            int _flag = -1;
            StringBuilder sql = new StringBuilder();
            Object paramObj = new object();
            // These working values are per goods line and are reset at the top of each iteration.
            int _prdiscount = 0;    //折扣金额
            int _refno = -1;      //优惠关联号
            decimal _zkl = 0.0m;    //折扣率
            try
            {
                foreach (Goods _goodsInfo in goodsList)
                {
                    // The reset stops a previous line's rate or reference number from reaching
                    // this line's rows.
                    _prdiscount = 0;
                    _refno = -1;
                    _zkl = 0.0m;
                    // Coupon rows are written independently of the discount branch below, so one
                    // goods line can produce both coupon rows and discount rows.
                    if (_goodsInfo.DiscountCouponBillList != null && _goodsInfo.DiscountCouponBillList.Count > 0)
                    {
                        foreach (DiscountCouponBill _couponBill in _goodsInfo.DiscountCouponBillList)
                        {
                            sql.Length = 0;
                            // One row per coupon bill, tied to the goods by GUID and the coupon's
                            // CRM index rather than by ticket and goods index.
                            sql.Append("insert into ORDER_ITEM_DISCCOUPON(ORDERNO,SKTNO,CRMINX,GUID,YHQNO,YHQID,ZKJE,ZKL,ZKDBH)");
                            sql.Append("values (:ORDERNO,:SKTNO,:CRMINX,:GUID,:YHQNO,:YHQID,:ZKJE,:ZKL,:ZKDBH)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                SKTNO = sktno,
                                CRMINX = _couponBill.inx,
                                GUID = _goodsInfo.GoodsGuid,
                                YHQNO = _couponBill.couponCode,
                                YHQID = _couponBill.couponId,
                                ZKJE = CommonUtils.MoneyToString(_couponBill.discountMoney),
                                ZKL = _couponBill.discountRate.ToString(),
                                ZKDBH = _couponBill.discountBillId
                            };
                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            // In this method only a result of 0 rows counts as failure, so a
                            // negative count passes. SaveORDER_ITEM, by contrast, requires exactly
                            // 1.
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣券折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                    }

                    // A non-empty DiscountBillList takes the place of the per-type amount fields
                    // in the else branch, which are then not read for this goods line.
                    if (_goodsInfo.DiscountBillList != null && _goodsInfo.DiscountBillList.Count > 0)
                    {
                        foreach (GoodsDiscountBill _disBill in _goodsInfo.DiscountBillList)
                        {
                            //由于没有拆分商品行，此处特殊处理下：判断类型
                            if (_disBill.DiscountType == 16)
                            {
                                continue;
                            }
                            _prdiscount = _disBill.DiscountMoney;
                            if (_disBill.DiscountType == 22)
                            {
                                // Type 22 measures the rate against ProcessingFee; the other types
                                // measure it against SaleMoney minus ProcessingFee. Example:
                                // SaleMoney 1000, ProcessingFee 200 and discount 80 give 1 - 80 /
                                // 800 = 0.9. A zero divisor throws DivideByZeroException in
                                // decimal division, which is caught below and reported as a
                                // failure.
                                _zkl = 1 - (decimal)_prdiscount / (decimal)_goodsInfo.ProcessingFee;
                            }
                            else
                            {
                                _zkl = 1 - (decimal)_prdiscount / (decimal)(_goodsInfo.SaleMoney - _goodsInfo.ProcessingFee);
                            }
                            // Rounded to three decimals with Math.Round's default to-even rule, so
                            // 0.8125 becomes 0.812.
                            _zkl = Math.Round(_zkl, 3);

                            sql.Length = 0;
                            // ZKSL is added only from schema 1.11 on, with its placeholder gated
                            // by the same check.
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO,CXDBH,CXDINX,CXHDDBH,ZKFTBL,SSFTFS,JKD,CXJJ_HS");
                            if (CommonUtils.CheckVersionBig("1.11"))
                            {
                                sql.Append(",ZKSL");
                            }
                            sql.Append(")");
                            sql.Append(" values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO,:CXDBH,:CXDINX,:CXHDDBH,:ZKFTBL,:SSFTFS,:JKD,:CXJJ_HS");
                            if (CommonUtils.CheckVersionBig("1.11"))
                            {
                                sql.Append(",:ZKSL");
                            }
                            sql.Append(")");
                            //参数
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_disBill.DiscountMoney),
                                ZKLX = _disBill.DiscountType,
                                ZKL = _zkl,
                                REFNO = _disBill.Refno,
                                CXDBH = _disBill.Cxdbh,
                                CXDINX = _disBill.Inx,
                                CXHDDBH = _disBill.Cxhdbh,
                                ZKFTBL = _disBill.Ftbl.ToString(),
                                SSFTFS = _disBill.Ssftfs,
                                JKD = _disBill.Jkd.ToString(),
                                CXJJ_HS = _disBill.Cxjj_hs.ToString(),
                                ZKSL = _disBill.DiscountCount.ToString()
                            };
                            // ZKL is passed as a decimal, while the money and ratio fields are
                            // passed as strings.
                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }

                        }
                    }
                    else
                    {
                        // Without discount bills, each non-zero amount field produces its own row
                        // with a fixed type code: front 1, member 11, back 3, decrease 7, change
                        // 12 and discount coupon 24. DiscountType on the goods is overwritten each
                        // time, so afterwards it holds the code of the last row written.
                        if (_goodsInfo.FrontDiscount != 0)
                        {
                            _goodsInfo.DiscountType = 1;
                            _prdiscount = _goodsInfo.FrontDiscount;
                            // The rate is relative to SaleMoney. Example: a discount of 150 on
                            // 1000 gives 1 - 0.15 = 0.85.
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);
                            // A front discount carries no reference number, so REFNO is written as
                            // -1.
                            _refno = -1;

                            sql.Length = 0;
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = _refno
                            };

                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                        if (_goodsInfo.MemberDiscount != 0)
                        {
                            _goodsInfo.DiscountType = 11;
                            _prdiscount = _goodsInfo.MemberDiscount;
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);
                            // The member discount row is linked through IRefNo_HY.
                            _refno = _goodsInfo.IRefNo_HY;

                            sql.Length = 0;
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = _refno
                            };

                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                        if (_goodsInfo.BackDiscount != 0)
                        {
                            _goodsInfo.DiscountType = 3;
                            _prdiscount = _goodsInfo.BackDiscount;
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);
                            // The REFNO actually written for a back discount comes from
                            // backdiscountbill. If that object is not a BaseDiscountBill, the cast
                            // throws InvalidCastException; if it is null, reading its members
                            // throws NullReferenceException. Either way the exception is caught
                            // and reported as a failure.
                            _refno = _goodsInfo.IRefNo_ZK;

                            sql.Length = 0;
                            // Only the back discount row also records the promotion bill id and
                            // index. CXHDDBH is fixed at 0.
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO,CXDBH,CXDINX,CXHDDBH)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO,:CXDBH,:CXDINX,:CXHDDBH)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = ((BaseDiscountBill)_goodsInfo.backdiscountbill).Refno,
                                CXDBH = ((BaseDiscountBill)_goodsInfo.backdiscountbill).BillId,
                                CXDINX = ((BaseDiscountBill)_goodsInfo.backdiscountbill).Inx,
                                CXHDDBH = 0
                            };
                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                        if (_goodsInfo.DecreaseDiscount != 0)
                        {
                            _goodsInfo.DiscountType = 7;
                            _prdiscount = _goodsInfo.DecreaseDiscount;
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);
                            // The decrease discount row is linked through IRefNo_MJ.
                            _refno = _goodsInfo.IRefNo_MJ;

                            sql.Length = 0;
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = _refno
                            };

                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                        if (_goodsInfo.ChangeDiscount != 0)
                        {
                            _goodsInfo.DiscountType = 12;
                            _prdiscount = _goodsInfo.ChangeDiscount;
                            // _refno is not set in this block, so REFNO keeps the value left by
                            // the last earlier block that ran for this goods line. Example: if the
                            // member and decrease blocks both ran, IRefNo_MJ is written; if none
                            // ran, -1 is written.
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);

                            sql.Length = 0;
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = _refno
                            };

                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                        if (_goodsInfo.DiscountCouponDiscount != 0)
                        {
                            // The discount coupon row always writes REFNO as -1, whatever _refno
                            // holds.
                            _goodsInfo.DiscountType = 24;
                            _prdiscount = _goodsInfo.DiscountCouponDiscount;
                            _zkl = Math.Round(1 - (decimal)_prdiscount / (decimal)_goodsInfo.SaleMoney, 3);

                            sql.Length = 0;
                            sql.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,REFNO)");
                            sql.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:REFNO)");
                            paramObj = new
                            {
                                ORDERNO = orderNo,
                                TCKT_INX = _goodsInfo.SubTicktInx,
                                INX = _goodsInfo.SubGoodsInx,
                                ZKJE = CommonUtils.MoneyToString(_prdiscount),
                                ZKLX = _goodsInfo.DiscountType,
                                ZKL = _zkl,
                                REFNO = -1
                            };

                            _flag = DbHelper.InsertOrUpdateSql(_dataProvider, sql.ToString(), paramObj);
                            if (_flag == 0)
                            {
                                msgInfo = ErrorMsg.E2001("保存商品折扣明细", "保存失败！", "");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept here, not the exception object that
                // SaveORDER_ITEM passes to E1002.
                msgInfo = ErrorMsg.E2001("保存商品折扣明细", ex.Message, "");
                return false;
            }

            // True once every row has been inserted; goods lines without coupons or discounts are
            // passed over without error.
            return true;
        }
        /// <summary>
        /// Deletes coupon discount rows for an order. A crmInx below 0 (the default -1) matches
        /// every CRM index, and a null or empty sktno matches every till. The parameter object
        /// always carries CRMINX and SKTNO, even when the SQL does not use them.
        /// </summary>
        public static bool Delete_ORDER_ITEM_DISCCOUPON(IDataProvider _dataProvider, string sktno, string orderNo, out MsgInfo msgInfo, int crmInx = -1)
        {
            msgInfo = null;
            int _flag = -1;
            StringBuilder _sbSql = new StringBuilder();
            Object paramObj = new object();
            try
            {
                _sbSql.Length = 0;
                _sbSql.Append(" delete from ORDER_ITEM_DISCCOUPON where ORDERNO =:ORDERNO");
                if (crmInx >= 0)
                {
                    _sbSql.Append(" AND CRMINX = :CRMINX");
                }
                if (!String.IsNullOrEmpty(sktno))
                {
                    _sbSql.Append(" AND SKTNO = :SKTNO");
                }
                paramObj = new
                {
                    ORDERNO = orderNo,
                    CRMINX = crmInx,
                    SKTNO = sktno
                };

                _flag = DbHelper.DeleteSql(_dataProvider, _sbSql.ToString(), paramObj);
                // Deleting zero rows counts as failure, so calling this for an order that has no
                // coupon rows returns false.
                if (_flag <= 0)
                {
                    msgInfo = ErrorMsg.E2001("删除商品折扣券信息操作", "商品折扣券信息删除失败！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("订单商品折扣券信息删除异常", ex.Message, "");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 保存和更新订单和商品信息
        /// </summary>
        public static bool UpDateOrderAndOrderItem(IDataProvider _dataProvider, TicketInfo ticketInfo, out MsgInfo msgInfo, bool orderCommit = false)
        {
            msgInfo = null;
            string _info = "";
            bool _res = false;

            try
            {
                // The order's sale total is recomputed before saving. Example: TotalMoney 10000,
                // TotalDiscount 1500 and TotalTaxMoney 300 give 8800.
                ticketInfo.SaleMoney = ticketInfo.TotalMoney - ticketInfo.TotalDiscount + ticketInfo.TotalTaxMoney;
                // The header is updated first. If that fails, no item rows are touched and the
                // commit step below is also skipped.
                _res = UpdataOrder(_dataProvider, ticketInfo, orderCommit, out msgInfo);
                if (_res)
                {
                    //删除订单商品和分摊
                    MsgInfo _msgInfoTemp;
                    // Existing rows are removed so the inserts that follow do not duplicate them.
                    // The delete results go to a temporary message and are ignored, so an order
                    // with nothing to delete still goes on. A non-numeric StoreCode makes
                    // Int32.Parse throw, and the method returns false.
                    Delete_ORDER_ITEM(_dataProvider, ticketInfo.OrderNo, "", Int32.Parse(ticketInfo.StoreCode), "", out _msgInfoTemp);
                    if (_res)
                    {
                        Delete_ORDER_ITEM_DISC(_dataProvider, ticketInfo.OrderNo, Int32.Parse(ticketInfo.StoreCode), -1, -1, out _msgInfoTemp);

                        // Items are inserted again, then discounts, but discounts only if every
                        // item saved. msgInfo carries the message from whichever step failed.
                        _res = SaveORDER_ITEM(_dataProvider, ticketInfo.StoreCode, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.GoodsList, ticketInfo.Jylx, out msgInfo);
                        if (_res)
                        {
                            _res = SaveORDER_ITEM_DISC(_dataProvider, ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.GoodsList, out msgInfo);
                        }
                    }
                    // Saler rows are replaced only when the ticket carries a non-empty saler list;
                    // a null or empty list leaves the saved rows as they are.
                    if (_res && ticketInfo.SalerInfoList != null && ticketInfo.SalerInfoList.Count > 0)
                    {
                        //导购分享也传上来了，只是保存
                        //删除订单的导购分享
                        Delete_Order_Person(_dataProvider, Int32.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);

                        // The delete's message is overwritten here, so only the save result
                        // decides _res.
                        _res = SaveOrder_PersonList(_dataProvider, Int32.Parse(ticketInfo.StoreCode), ticketInfo.VellavanNo, ticketInfo.OrderNo, ticketInfo.Jlbh, ticketInfo.SalerInfoList, out msgInfo);
                    }
                }
                // With two bools, & gives the same result as &&. The commit step runs only when
                // everything above saved and orderCommit is set.
                if (_res & orderCommit)
                {
                    bool _flag = false;
                    // The pay list is scanned for type 2 or 4. A null PayList throws here after
                    // the writes are done, and the method returns false.
                    foreach (TicketPayItem _pay in ticketInfo.PayList)
                    {
                        if (_pay.PayType == 2 || _pay.PayType == 4) _flag = true;
                    }
                    if (_flag)
                    {
                        // The CRM status update runs at most once per call. Its return code and
                        // _info are not checked, so a failure there does not change what this
                        // method returns.
                        int _nCrmResult = CrmDeal.UpdateStatus(_dataProvider, ticketInfo.VellavanNo, -1, ticketInfo.Jlbh, 1, out _info);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单及订单商品更新失败", "", ex, "");
                return false;
            }

            return _res;
        }

        /// <summary>
        /// 16.1.2.1 提交生成主收银流水
        /// 此过程保持与原流程一致
        /// </summary>
        public static bool ProcPOS_ORDER(IDataProvider dataProvider, string tid, out string rMsg)
        {
            string proc_name = "";
            string proc_param = "";
            rMsg = "";

            proc_name = "PROCPOS_ORDER ";
            // The parameter string has the form name,type,value,direction. Example: tid "A100"
            // gives "v_ORDERNO,VARCHAR,A100,IN".
            proc_param = "v_ORDERNO,VARCHAR," + tid + ",IN";
            try
            {
                System.Data.IDataParameter[] sqlParams = DbHelper.ExecuteProcedure(dataProvider, proc_name, proc_param);
                // No output parameters means the procedure reported nothing and counts as success.
                if (sqlParams.Length == 0)
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(sqlParams[0].Value.ToString()) || sqlParams[0].Value.ToString().ToLower() == "null")
                {
                    return true;
                }
                else
                {
                    // Any other first output value is taken as the procedure's error text and is
                    // logged together with the parameters that were sent.
                    rMsg = sqlParams[0].Value.ToString();
                    LogHelper.Info("PROCPOS_ORDER", "PROCPOS_ORDER", " proc_param=" + proc_param + " rMsg=" + rMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged against the order id and returned as text prefixed with
                // the handling-error label.
                LogHelper.Error("PROCPOS_ORDER-异常", tid, ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Runs PROCXSJL for one till and record number through a typed request object rather than
        /// a parameter string. Success depends only on whether the call throws, and rMsg is logged
        /// while still empty.
        /// </summary>
        public static bool ProcXSJL_801(IDataProvider dataProvider, string sktno, long jlbh, out string rMsg)
        {
            string proc_name = "";
            rMsg = "";

            proc_name = "PROCXSJL ";
            var paramObj = new DbHelper.ProcxsjlReq()
            {
                v_SKTID = sktno,
                v_JLBH = jlbh.ToString()
            };
            try
            {
                var res = DbHelper.ExecuteProcedure(dataProvider, proc_name, paramObj);

                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(paramObj) + " rMsg=" + rMsg);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcXSJL-异常", sktno + jlbh, ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 取消订单收银流水整理，只记录参数，不调用ProcXSJL
        /// </summary>
        public static bool ProcXSJL_805(IDataProvider dataProvider, string sktno, long jlbh, out string rMsg)
        {
            string proc_name = "";
            rMsg = "";

            proc_name = "PROCXSJL ";
            object paramObj = new object();
            paramObj = new
            {
                v_SKTID = sktno,
                v_JLBH = jlbh.ToString(),
            };
            try
            {
                #region 订单取消等不调用PROCXSJL了
                // Only the parameters that would have been sent are logged; dataProvider is never
                // used, so this returns true unless serialisation or logging throws.
                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(paramObj) + " rMsg=" + rMsg);
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcXSJL-异常", sktno + jlbh, ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 生成销售明细的过程
        /// </summary>
        public static bool ProcPOS_ORDERtoXSJL(IDataProvider dataProvider, string jzrq, int fdbh, string orderno, out string rMsg)
        {
            string proc_name = "";
            string proc_param = "";
            rMsg = "";

            proc_name = "posorder_to_xsjl ";
            // Three parameters are joined with ';', each in the form name,type,value,direction.
            // jzrq is inserted as given and declared as a date, fdbh as a number and orderno as
            // VARCHAR2. Example: fdbh 12 becomes the segment "v_fdbh,number,12,IN".
            proc_param = "v_jzrq,date," + jzrq + ",IN" + ";v_fdbh,number," + fdbh + ",IN" + ";p_orderno,VARCHAR2," + orderno + ",IN";
            try
            {
                System.Data.IDataParameter[] sqlParams = DbHelper.ExecuteProcedure(dataProvider, proc_name, proc_param);

                // The parameters are logged before the result is checked, so every call leaves a
                // log entry.
                LogHelper.Info("posorder_to_xsjl", "posorder_to_xsjl", " proc_param=" + proc_param);

                // Results follow the same rule as ProcPOS_ORDER: no output, or an empty or "null"
                // first value, means success.
                if (sqlParams.Length == 0)
                {
                    LogHelper.Info("posorder_to_xsjl", "posorder_to_xsjl", "成功");
                    return true;
                }
                else if (string.IsNullOrEmpty(sqlParams[0].Value.ToString()) || sqlParams[0].Value.ToString().ToLower() == "null")
                {
                    return true;
                }
                else
                {
                    rMsg = sqlParams[0].Value.ToString();
                    LogHelper.Info("posorder_to_xsjl", "posorder_to_xsjl", " proc_param=" + proc_param + " rMsg=" + rMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("posorder_to_xsjl-异常", orderno, ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 生成销售明细的过程 后台线程调用
        /// </summary>
        public static bool BackgroundThreadProcPOS_ORDERtoXSJL(IDataProvider dataProvider, int fdbh, out string rMsg)
        {
            string proc_name = "";
            string proc_param = "";
            rMsg = "";

            proc_name = "POSORDER_TO_XSJL ";//调用后台命令处理的POSORDER_TO_XSJL,
            // Only the store number is sent, with no date or order number. Example: fdbh 7 gives
            // "v_fdbh,number,7,IN".
            proc_param = "v_fdbh,number," + fdbh + ",IN";
            try
            {
                System.Data.IDataParameter[] sqlParams = DbHelper.ExecuteProcedure(dataProvider, proc_name, proc_param);

                LogHelper.Info("BackgroundThreadProcPOS_ORDERtoXSJL", "posorder_to_xsjl", " proc_param=" + proc_param);

                // The result is read the same way as in the other procedure wrappers, with log
                // entries under the background-thread label.
                if (sqlParams.Length == 0)
                {
                    LogHelper.Info("BackgroundThreadProcPOS_ORDERtoXSJL", "posorder_to_xsjl", "成功");
                    return true;
                }
                else if (string.IsNullOrEmpty(sqlParams[0].Value.ToString()) || sqlParams[0].Value.ToString().ToLower() == "null")
                {
                    return true;
                }
                else
                {
                    rMsg = sqlParams[0].Value.ToString();
                    LogHelper.Info("BackgroundThreadProcPOS_ORDERtoXSJL", "posorder_to_xsjl", " proc_param=" + proc_param + " rMsg=" + rMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("BackgroundThreadProcPOS_ORDERtoXSJL-异常", ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 获取分店列表
        /// </summary>
        public static void GetFDLIST(List<int> fdList)
        {
            // Appends every FDBH in FDDEF to the caller's list without clearing it first, so
            // calling twice on the same list repeats each store. SelectAll is called here without
            // a data provider.
            StringBuilder _sbSql = new StringBuilder();
            Object paramObj = new object();
            int _fdbh = -1;
            try
            {
                _sbSql.Length = 0;
                _sbSql.Append(" SELECT FDBH FROM FDDEF");

                System.Data.DataTable _dt = DbHelper.SelectAll(_sbSql.ToString(), paramObj);

                if (_dt != null && _dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow _row in _dt.Rows)
                    {
                        // Each FDBH is converted with DbUtils.GetInt before being added.
                        _fdbh = DbUtils.GetInt(_row["FDBH"]);
                        fdList.Add(_fdbh);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at info level, and nothing is returned, so a caller
                // sees the list unchanged or partly filled.
                LogHelper.Info("GetFDLIST", "GetFDLIST查找异常", ex.Message);
            }
        }
        /// <summary>
        /// 生成销售明细的过程
        /// </summary>
        public static bool ProcPOS_ORDER_SQL(IDataProvider dataProvider, string jzrq, int fdbh, string orderno, out string rMsg)
        {
            string proc_name = "";
            string proc_param = "";
            rMsg = "";
            try
            {
                // The result is read with the same empty-or-"null" success rule as the other
                // procedure wrappers.
                System.Data.IDataParameter[] sqlParams = DbHelper.ExecuteProcedure(dataProvider, proc_name, proc_param);
                if (sqlParams.Length == 0)
                {
                    LogHelper.Info("posorder_to_xsjl", "posorder_to_xsjl", "成功");
                    return true;
                }
                else if (string.IsNullOrEmpty(sqlParams[0].Value.ToString()) || sqlParams[0].Value.ToString().ToLower() == "null")
                {
                    return true;
                }
                else
                {
                    rMsg = sqlParams[0].Value.ToString();
                    // A non-empty first output value is treated as the error text and logged under
                    // this method's name.
                    LogHelper.Info("ProcPOS_ORDER_SQL", "posorder_to_xsjl", " proc_param=" + proc_param + " rMsg=" + rMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcPOS_ORDER_SQL-异常", orderno, ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
    }
}
