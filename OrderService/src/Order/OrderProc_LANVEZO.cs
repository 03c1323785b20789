/*
 * Holds two static order helpers that work through DbHelper. One counts an order's item rows whose
 * SPXX record has HSFS=5 and reports whether there are none. The other writes one
 * ORDER_PAYMENT_DETAIL row per coupon of a POS order through the caller's data provider. They
 * share no state, and neither needs the other to be called first.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;

namespace OrderService.Order
{
    public class OrderProc_LANVEZO
    {
        /// <summary>
        ///自采系统检查核算方式
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="flag">1：挂单；0：销售订单</param>
        /// <returns></returns>
        public static bool CheckFP_LANVEZO(string storeId, string orderNo, int flag)
        {
            StringBuilder strBuilder = new StringBuilder();
            object bindVars = new { };
            try
            {
                strBuilder.Length = 0;
                strBuilder.Append(" SELECT COUNT(X.HSFS) SL FROM  ");
                // flag picks the item table joined to SPXX: 1 reads SKTORDER_ITEM and any other
                // value reads ORDER_ITEM. Only the table name differs, so both queries return a
                // single SL count.
                if (flag == 1)
                {
                    strBuilder.Append(" SKTORDER_ITEM A ,");
                }
                else
                {
                    strBuilder.Append(" ORDER_ITEM A ,");
                }
                strBuilder.Append(" SPXX X WHERE A.SP_ID= X.SP_ID AND A.ORDERNO=:ORDERNO AND X.HSFS=5");
                // The order number goes in as the :ORDERNO bind variable instead of being pasted
                // into the SQL text.
                bindVars = new { ORDERNO = orderNo };
                DataTable dt = DbHelper.SelectAll(strBuilder.ToString(), bindVars);
                // True is returned only when the count row exists and SL is 0. A null or empty
                // table, a count above 0 such as 2, or an exception all end in false.
                if (dt != null && dt.Rows.Count > 0)
                {
                    int sl = dt.Rows[0]["SL"].GetInt();
                    if (sl == 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("检查核算方式异常！", ex);
                return false;
            }

            return false;
        }
        /// <summary>
        /// 保存优惠券支付信息
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static bool SaveORDER_PAY_Coupon(IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Starts true, so an empty coupon list skips the loop and reports success without
            // inserting anything.
            bool result = true;
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                object bindVars = new { };
                for (var i = 0; i <= ticketInfo.couponList.Count - 1; i++)
                {
                    // A missing pay id or pay type is filled with a fixed default written back
                    // into the caller's coupon objects, so the caller sees these defaults after
                    // the method returns.
                    if (string.IsNullOrEmpty(ticketInfo.couponList[i].payid))
                    {
                        ticketInfo.couponList[i].payid = "23";
                    }
                    if (string.IsNullOrEmpty(ticketInfo.couponList[i].paytype))
                    {
                        ticketInfo.couponList[i].paytype = "13";
                    }
                    strBuilder.Length = 0;
                    strBuilder.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID,ISREPEAT,WBDDH,SHDDH,ORDERSTATUS");
                    strBuilder.Append(")");
                    strBuilder.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID,:ISREPEAT,:WBDDH,:SHDDH,:ORDERSTATUS");
                    strBuilder.Append(")");
                    // INX is the coupon's position in the list, so the first coupon gets 0. Each
                    // row also gets a new 32-character hex GUID from the "N" format.
                    bindVars = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        INX = i,
                        SKFS = ticketInfo.couponList[i].payid,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        JYSJ = ticketInfo.saleTime,
                        LX = ticketInfo.couponList[i].paytype,
                        JYTYPE = 0,
                        SKJE = CommonUtils.MoneyToString(ticketInfo.couponList[i].money),
                        YHJE = 0,
                        YHJE_SHOP = 0,
                        YHID = "",
                        KH = ticketInfo.couponList[i].code,
                        CKH = "",
                        PZH = "",
                        LSH = "",
                        STATUS = 0,
                        GUID = Guid.NewGuid().ToString("N"),
                        ISREPEAT = 1,//2025-4-8自采需要0-否1-是
                        WBDDH = "",
                        SHDDH = "",
                        ORDERSTATUS = 1
                    };

                    var ret = DbHelper.InsertOrUpdateSql(_dataProvider, strBuilder.ToString(), bindVars);
                    // Any affected-row count other than 1 stops the loop and returns false at
                    // once. Rows inserted for earlier coupons in this call are not removed here.
                    if (ret != 1)
                    {
                        LogHelper.Info("SaveORDER_PAY_Coupon保存失败!" + ret);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as one from a null coupon list, are logged and become false
                // instead of reaching the caller.
                LogHelper.Error("SaveORDER_PAY_Coupon保存异常！", ex);
                result = false;
            }
            return result;
        }
    }
}
