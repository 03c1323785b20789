/*
 * Static order helpers: most report failure through a bool result plus an out MsgInfo, and the
 * other two return strings. CheckGoodsMaxZKLAndMinZKL reads per-store MAXZKL and MINZKL limits for
 * an order's items from ORDER_ITEM joined to SPXX_FD. It rejects the first goods line whose net
 * amount falls outside them while the limit's date window covers the current date. The two coupon
 * savers write one ORDER_OFFERCOUPON row per coupon plus its ORDER_OFFERCOUPON_BMQ rows on the
 * caller's provider, linking them by a shared INX. GetFP builds an invoice URL with an XOR verify
 * code, and UpdateBHZT increments and returns a per-table counter in BHZT inside its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;

using CrmService.Data;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CommonService.PubData;

using DataProvider;
using CommonService;
using Newtonsoft.Json;
using OrderService.Data;

namespace OrderService.Order
{
    /// <summary>
    /// Every member is static and the class holds no fields, so calls share nothing except the
    /// database.
    /// </summary>
    public class OrderProc_GALLEVIA
    {

        /// <summary>
        /// 检查商品最大最小折扣率
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goodsList"></param>
        /// <param name="msgInfo"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool CheckGoodsMaxZKLAndMinZKL(string storeId, string orderNo, List<Goods> goodsList, out MsgInfo msgInfo, string guid = "")
        {
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                sb.Length = 0;
                // DQSJ is produced in the same query by the SQL expression DbUtils.GetSYSDATE
                // builds, so the date window below is judged by that value and not by
                // DateTime.Now. DISTINCT collapses order lines that share an SP_ID and identical
                // limits into one row.
                sb.Append(" SELECT DISTINCT A.SP_ID,B.MAXZKL,B.MINZKL,B.ZKKSRQ,B.ZKJSRQ, " + DbUtils.GetSYSDATE("SYSDATE") + " DQSJ");
                sb.Append(" FROM ORDER_ITEM A ,SPXX_FD B ");
                sb.Append(" WHERE A.SP_ID= B.SP_ID AND A.ORDERNO=:ORDERNO ");
                sb.Append(" AND B.FDBH=:FDBH ");

                // With a guid, only order lines carrying that GUID are checked, and the goods loop
                // below applies the same filter on GoodsGuid; without one every line of the order
                // is checked.
                if (!string.IsNullOrEmpty(guid))
                {
                    sb.Append(" AND A.GUID=:GUID ");
                }

                whereParams = new
                {
                    orderNo,
                    FDBH = storeId,
                    guid
                };

                DataTable dt = DbHelper.SelectAll(sb.ToString(), whereParams);
                // No matching rows means no limits apply, and the method falls through to return
                // true.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int spId = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);
                        double maxZKL = DbUtils.GetDouble(dt.Rows[i]["MAXZKL"]);
                        double minZKL = DbUtils.GetDouble(dt.Rows[i]["MINZKL"]);
                        DateTime DQSJ = DbUtils.GetDateTime(dt.Rows[i]["DQSJ"]);
                        // A limit row only counts while both ends of its window are set: a null or
                        // empty ZKKSRQ or ZKJSRQ skips the row, so an item lacking either date is
                        // never limited.
                        object hhh = dt.Rows[i]["ZKKSRQ"];
                        if (hhh != null && !string.IsNullOrEmpty(hhh.ToString()))
                        {
                            DateTime ZKKSRQ = DbUtils.GetDateTime(dt.Rows[i]["ZKKSRQ"]);
                            // Only the date parts are compared, so a current date equal to ZKKSRQ
                            // passes and only a strictly earlier one skips the row.
                            if (DateTime.Compare(DQSJ.Date, ZKKSRQ.Date) < 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        hhh = dt.Rows[i]["ZKJSRQ"];
                        if (hhh != null && !string.IsNullOrEmpty(hhh.ToString()))
                        {
                            DateTime ZKJSRQ = DbUtils.GetDateTime(dt.Rows[i]["ZKJSRQ"]);
                            // The end date is inclusive as well: only a current date strictly
                            // after ZKJSRQ skips the row.
                            if (DateTime.Compare(DQSJ.Date, ZKJSRQ.Date) > 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        // Each limit row is checked against every goods line with the same Id, so
                        // one SP_ID appearing on several lines is tested line by line.
                        foreach (var item in goodsList)
                        {
                            bool isTrue = false;
                            if (!string.IsNullOrEmpty(guid))
                            {
                                if (item.Id == spId && guid == item.GoodsGuid)
                                {
                                    isTrue = true;
                                }
                            }
                            else
                            {
                                if (item.Id == spId)
                                {
                                    isTrue = true;
                                }
                            }

                            if (isTrue)
                            {
                                // A zero rate switches this bound off. maxJE caps the net amount
                                // SaleMoney - Discount: SaleMoney 10000 with maxZKL 0.9 gives a
                                // product of 9000, so a line netting 9500 is rejected.
                                if (maxZKL != 0)//最大折扣率
                                {
                                    int maxJE = CommonUtils.RoundMoney(item.SaleMoney * maxZKL);
                                    LogHelper.Info("maxZKL=" + maxZKL + " maxJE=" + maxJE + " item.SaleMoney-item.Discount=" + (item.SaleMoney - item.Discount), "");
                                    if ((item.SaleMoney - item.Discount) > maxJE)
                                    {
                                        // The first failing line ends the whole check; later lines
                                        // and later limit rows are not examined.
                                        msgInfo = ErrorMsg.E2001("商品(" + item.Code + ")的折扣率超过规定限制！");
                                        return false;
                                    }
                                }
                                // minJE is the floor on the same net amount: SaleMoney 10000 with
                                // minZKL 0.5 gives 5000, so a line netting 4000 is rejected, while
                                // a zero rate skips this test.
                                if (minZKL != 0)//最小折扣率
                                {
                                    int minJE = CommonUtils.RoundMoney(item.SaleMoney * minZKL);
                                    LogHelper.Info("minZKL=" + minZKL + " minJE=" + minJE + " item.SaleMoney-item.Discount=" + (item.SaleMoney - item.Discount), "");
                                    if ((item.SaleMoney - item.Discount) < minJE)
                                    {
                                        msgInfo = ErrorMsg.E2001("商品(" + item.Code + ")的折扣率低于规定限制！");
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result with the exception text appended to the
                // message in msgInfo.
                LogHelper.Error("检查商品最大最小折扣率异常！", ex);
                msgInfo = ErrorMsg.E2001("检查商品最大最小折扣率异常！" + ex.Message);
                return false;
            }
            return true;
        }


        #region 返券相关

        /// <summary>
        /// 批量保存返券信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="itemList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_OfferCoupon(IDataProvider _dataProvider, int storeId, string orderNo, List<OfferCoupon> OfferCouponList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int effect = -1;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                // inx restarts at 0 on every call and numbers the coupons of this order in list
                // order; every BMQ row of a coupon reuses the same value, which is what ties it to
                // its parent row.
                int inx = 0;
                foreach (var offerItem in OfferCouponList)
                {
                    sb.Length = 0;
                    // CODE takes paperCouponCode, and YE and JE are written as the ToString of
                    // balance and offerMoney.
                    sb.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,SPECIAL_TYPE,NOTE1,NOTE2,CODE)");
                    sb.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2,:CODE)");

                    whereParams = new
                    {
                        orderNo,
                        inx,
                        YE = offerItem.balance.ToString(),
                        JE = offerItem.offerMoney.ToString(),
                        TYPE = offerItem.couponType,
                        NAME = offerItem.couponTypeName,
                        VALIDDATE = offerItem.validDate,
                        SPECIAL_TYPE = offerItem.special_type,
                        NOTE1 = offerItem.note1,
                        NOTE2 = offerItem.note2,
                        CODE = offerItem.paperCouponCode
                    };

                    // Every insert runs on the caller's _dataProvider, so commit or rollback is
                    // left to the caller; a count other than 1 returns false at once and leaves
                    // the rows already written on that provider.
                    effect = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), whereParams);
                    if (effect != 1)
                    {
                        LogHelper.Error("返券明细保存失败！orderNo=" + orderNo, null);

                        msgInfo = ErrorMsg.E2001("返券明细保存", "保存失败！");
                        return false;
                    }

                    //保存返纸质券明细信息
                    sb.Length = 0;

                    // A null codeCoupons list writes no BMQ rows for this coupon, and the loop
                    // moves on.
                    if (offerItem.codeCoupons != null)
                    {
                        foreach (var item in offerItem.codeCoupons)
                        {
                            sb.Length = 0;
                            sb.Append("insert into ORDER_OFFERCOUPON_BMQ(ID,NAME,CODE,YE,TYPE,YXQ,ORDERNO,INX,NOTE1,NOTE2)");
                            sb.Append("values (:ID,:NAME,:CODE,:YE,:TYPE,:YXQ,:ORDERNO,:INX,:NOTE1,:NOTE2)");

                            whereParams = new
                            {
                                ID = item.codeCouponId,
                                NAME = item.codeCouponName,
                                CODE = item.couponCode,
                                YE = item.balance,
                                TYPE = item.couponType,
                                YXQ = item.dateValid,
                                NOTE1 = item.note1,
                                NOTE2 = item.note2,
                                ORDERNO = orderNo,
                                INX = inx
                            };

                            effect = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), whereParams);
                            if (effect != 1)
                            {
                                LogHelper.Error("返券编码券明细保存失败！orderNo=" + orderNo, null);

                                msgInfo = ErrorMsg.E2001("返券编码券明细保存", "保存失败！");
                                return false;
                            }
                        }
                    }
                    // Advanced only after the coupon and all of its code coupons are written, so
                    // the next coupon gets the next number.
                    inx += 1;
                }
            }
            catch (Exception ex)
            {
                //数据库操作错误信息
                msgInfo = ErrorMsg.E1002("返券明细保存", "", ex);
                // Exceptions go through E1002 with the exception attached, unlike the E2001
                // message used for a wrong row count.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存退返券明细表信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="itemList"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_OfferBackCoupon(IDataProvider _dataProvider, int storeId, string orderNo, List<OfferBackCoupon> OfferBackCouponList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int effect = -1;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                int inx = 0;
                // Same layout as SaveORDER_OfferCoupon and the same two tables; each call numbers
                // INX from 0 in list order.
                foreach (var offerItem in OfferBackCouponList)
                {
                    sb.Length = 0;
                    sb.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,special_type,NOTE1,NOTE2,CODE)");
                    sb.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2,:CODE)");

                    // Unlike the coupon variant, NOTE1 and NOTE2 of the main row are always empty
                    // strings; the code-coupon rows below still carry their own note1 and note2.
                    whereParams = new
                    {
                        orderNo,
                        inx,
                        YE = offerItem.balance.ToString(),
                        JE = offerItem.offerMoney.ToString(),
                        TYPE = offerItem.couponType,
                        NAME = offerItem.couponTypeName,
                        VALIDDATE = offerItem.validDate,
                        SPECIAL_TYPE = offerItem.special_type,
                        NOTE1 = "",
                        NOTE2 = "",
                        CODE = offerItem.paperCouponCode
                    };

                    // Runs on the caller's provider; a wrong row count returns false without
                    // undoing rows already written.
                    effect = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), whereParams);
                    if (effect != 1)
                    {
                        LogHelper.Error("退返券明细保存失败！orderNo=" + orderNo, null);

                        msgInfo = ErrorMsg.E2001("退返券明细保存", "保存失败！");
                        return false;
                    }

                    //保存返纸质券明细信息
                    sb.Length = 0;

                    if (offerItem.codeCoupons != null)
                    {
                        foreach (var item in offerItem.codeCoupons)
                        {
                            sb.Length = 0;
                            sb.Append("insert into ORDER_OFFERCOUPON_BMQ(ID,NAME,CODE,YE,TYPE,YXQ,ORDERNO,INX,NOTE1,NOTE2)");
                            sb.Append("values (:ID,:NAME,:CODE,:YE,:TYPE,:YXQ,:ORDERNO,:INX,:NOTE1,:NOTE2)");

                            whereParams = new
                            {
                                ID = item.codeCouponId,
                                NAME = item.codeCouponName,
                                CODE = item.couponCode,
                                YE = item.balance,
                                TYPE = item.couponType,
                                YXQ = item.dateValid,
                                NOTE1 = item.note1,
                                NOTE2 = item.note2,
                                ORDERNO = orderNo,
                                INX = inx
                            };

                            effect = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), whereParams);
                            if (effect != 1)
                            {
                                LogHelper.Error("退返券编码券明细保存失败！orderNo=" + orderNo, null);

                                msgInfo = ErrorMsg.E2001("退返券编码券明细保存", "保存失败！");
                                return false;
                            }
                        }
                    }

                    // Advanced once per back coupon, after its code coupons share the current
                    // value.
                    inx += 1;
                }
            }
            catch (Exception ex)
            {
                //数据库操作错误信息
                msgInfo = ErrorMsg.E1002("退返券明细保存", "", ex);
                return false;
            }
            return true;
        }

        #endregion

        #region 电子发票

        /// <summary>
        /// 获取电子发票地址
        /// </summary>
        /// <param name="sktno">所属Pos</param>
        /// <param name="jlbh">记录编号</param>
        /// <returns></returns>
        public static string GetFP(string sktno, long jlbh, InterfaceParamBase parm)
        {
            // Stays empty if any step throws. Worked example: sktno "007" parses to 7, dropping
            // the leading zeros; with jlbh 123 the string is "7123" and the long 7123; with Appkey
            // "5", 7123 XOR 5 is 7126. The URL still carries the raw sktno "007". A non-numeric
            // sktno or Appkey, or a concatenation too long for a long, ends in the catch.
            string fp = "";
            //电子发票
            try
            {
                //获取Pos编号
                int intGetPos = int.Parse(sktno);
                //生成LONG型编号
                string Get_Pos_NO = intGetPos.ToString() + jlbh.ToString();
                //客户编号转化为LONG类型
                long cust_no = long.Parse(Get_Pos_NO);
                //获取密钥
                int appKey = int.Parse(parm.Appkey);
                //加密规则：交易流水号和密钥异或运算，结果转换为字符串
                string VerifyCode = (cust_no ^ appKey).ToString();
                //拼接URL
                fp = parm.Url + "?PosID=" + sktno + "&ListNo=" + jlbh + "&VerifyCode=" + VerifyCode;
            }
            catch (Exception ex)
            {
                // A null parm also lands here, since its members are first read inside the try;
                // callers only see the empty string.
                LogHelper.Error("电子发票地址获取异常！", ex);
            }

            return fp;
        }

        #endregion

        #region 单据编号
        /// <summary>
        /// 更新单据编号并返回当前编号
        /// </summary>
        /// <param name="TblName"></param>
        /// <returns></returns>
        public static String UpdateBHZT(String TblName, String dbuser = "")
        {
            // "0" comes back when neither the update nor the insert touches a row or when the
            // select finds nothing; "" signals a rejected dbuser or an exception.
            String s = "0";
            // A null TblName throws here, before the try, so that exception reaches the caller;
            // upper-casing makes names that differ only in case share one counter.
            TblName = TblName.ToUpper();
            // dbuser is concatenated into the SQL as a schema prefix, so it is accepted only when
            // made of letters, digits, _, $ and #.
            if (!string.IsNullOrEmpty(dbuser) && !Regex.IsMatch(dbuser, @"^[A-Za-z0-9_$#]+$"))
            {
                return "";
            }
            IDataProvider dp = DbHelper.PosProvider();
            try
            {
                StringBuilder sb = new StringBuilder();
                // The update, the optional insert and the read all run on dp inside this one
                // transaction.
                DbHelper.BeginTransaction(dp);
                sb.Length = 0;
                sb.Append(" update ");
                if (!string.IsNullOrEmpty(dbuser)) sb.Append(" " + dbuser + ".");
                // Incrementing before reading means a counter standing at 41 is read back and
                // returned as "42".
                sb.Append("BHZT set REC_NUM=REC_NUM+1");
                sb.Append(" where TBLNAME=:TBLNAME");
                object whereParams = new
                {
                    TBLNAME = TblName
                };
                int effect = DbHelper.InsertOrUpdateSql(dp, sb.ToString(), whereParams);
                // No row exists for this table yet, so the counter starts at 1 and the first call
                // returns "1".
                if (effect <= 0)
                {
                    sb.Length = 0;
                    sb.Append("insert into ");
                    if (!string.IsNullOrEmpty(dbuser)) sb.Append(" " + dbuser + ".");
                    sb.Append("BHZT(TBLNAME, REC_NUM)");
                    sb.Append(" values (:TBLNAME, :REC_NUM)");
                    whereParams = new
                    {
                        TBLNAME = TblName,
                        REC_NUM = 1
                    };
                    effect = DbHelper.InsertOrUpdateSql(dp, sb.ToString(), whereParams);
                    if (effect <= 0)
                    {
                        DbHelper.RollBackTransaction(dp);
                        return s;
                    }
                }
                // The read happens inside the transaction, on the same connection, while the
                // updated row is still locked, so no other caller can read the same value.
                sb.Length = 0;
                sb.Append("select REC_NUM from ");
                if (!string.IsNullOrEmpty(dbuser)) sb.Append(" " + dbuser + ".");
                sb.Append("BHZT where TBLNAME=:TBLNAME");
                whereParams = new
                {
                    TBLNAME = TblName
                };
                DataTable dt = dp.ExecuteTable(sb.ToString(), whereParams);
                // Committing only after the select releases the row; the conversion to string
                // below happens outside the transaction.
                DbHelper.CommitTransaction(dp);
                if (dt != null && dt.Rows.Count > 0)
                {
                    s = DbUtils.GetString(dt.Rows[0]["REC_NUM"]);
                }
            }
            catch (Exception)
            {
                // The rollback undoes the increment, so a call that fails here uses up no number.
                s = "";
                DbHelper.RollBackTransaction(dp);
            }
            return s;
        }
        #endregion
    }
}
