/*
 * Connects a point-of-sale system to a remote coupon and membership HTTP API, and records coupon
 * use and coupon return in the ORDER_PAYMENT_DETAIL table. There are two call paths. The older one
 * configures the APIClient helper through InitClient and posts through it. The newer one signs
 * each JSON body with Sign and sends it with Trans, reading the static appID, publicKey,
 * privateKey, apiUrl and TimeStamp fields as shared state. Database steps bracket the remote
 * calls: PreSave inserts a pending row before a coupon is used and Update completes it afterwards,
 * while PreSave_Cancel/Update_Cancel and their 2 variants do the same for returns. The coupon and
 * database operations catch exceptions and report failure through a false return plus a message.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using Cynovia.OpenPlatform.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Security;

namespace ThirdPartyInterface.MAOKU
{
    /// <summary>
    /// 猫酷对接API
    /// </summary>
    public class MaoKuProc
    {
        #region -- 公共参数 --

        //-- 以下四个值默认从配置文件中获取
        private static string appID = System.Configuration.ConfigurationManager.AppSettings["appID"];
        /// <summary>
        /// Like appID and apiUrl, these start out as app-setting values, and InitClient2 may
        /// overwrite all four from the POSMAOKUCFG table. Trans, Sign and the V2 callers read these
        /// statics at call time, so each V2 call uses whatever values were loaded last.
        /// </summary>
        private static string publicKey = System.Configuration.ConfigurationManager.AppSettings["publicKey"];
        private static string privateKey = System.Configuration.ConfigurationManager.AppSettings["privateKey"];
        private static string apiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"];

        /// <summary>
        /// Sign sets this value and Trans sends it as the TimeStamp header. The signed text embeds
        /// the same value, so Sign must run just before the Trans call it belongs to; otherwise the
        /// header and the signed timestamp would differ.
        /// </summary>
        private static string TimeStamp;//时间戳

        /// <summary>
        /// 初始化设置
        /// </summary>
        /// <returns></returns>
        private static bool InitClient(out MsgInfo msgInfo)
        {
            // An out parameter must be assigned on every path. msgInfo stays null on success, so
            // callers read msgInfo.msg only after a false return.
            msgInfo = null;
            string clientAppID, clientPublicKey, clientPrivateKey, clientApiUrl;
            // Any TEST_MODE value other than exactly "Y", including a missing key, takes the
            // database branch. Only "Y" takes the credentials straight from app settings.
            if (!(System.Configuration.ConfigurationManager.AppSettings["TEST_MODE"] == "Y"))
            {
                //查公司信息对外基础表获取猫酷配置
                StringBuilder dbCmdText = new StringBuilder();
                try
                {
                    object dbParms = new object();
                    // Only the first row returned is read. With several rows in the table, the row
                    // the database happens to return first supplies the configuration, since the
                    // query sets no order.
                    dbCmdText.Append("select * from POSMAOKUCFG ");
                    DataTable ds = DbHelper.SelectAll(dbCmdText.ToString(), dbParms);
                    if (ds != null && ds.Rows.Count > 0)
                    {
                        clientAppID = DbUtils.GetString(ds.Rows[0]["appID"]);
                        clientPublicKey = DbUtils.GetString(ds.Rows[0]["publicKey"]);
                        clientPrivateKey = DbUtils.GetString(ds.Rows[0]["privateKey"]);
                        clientApiUrl = DbUtils.GetString(ds.Rows[0]["apiUrl"]);
                    }
                    else
                    {
                        // An empty or null result is reported as a configuration error, and
                        // APIClient is left as it was.
                        msgInfo = ErrorMsg.E2002("InitClient", "没有查询到配置", "");

                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Query exceptions are wrapped into msgInfo. APIClient.Init is skipped on both
                    // failure paths.
                    msgInfo = ErrorMsg.E1002("InitClient", "", ex, "");

                    return false;
                }
            }
            else
            {
                clientAppID = System.Configuration.ConfigurationManager.AppSettings["appID"];
                clientPublicKey = System.Configuration.ConfigurationManager.AppSettings["publicKey"];
                clientPrivateKey = System.Configuration.ConfigurationManager.AppSettings["privateKey"];
                clientApiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"];

            }
            // This line is reached only when all four locals are assigned. That is why the
            // compiler accepts them: every branch that does not return sets each one.
            APIClient.Init(clientAppID, clientPublicKey, clientPrivateKey, clientApiUrl);
            return true;
        }

        /// <summary>
        /// Loads the same configuration as InitClient but writes it into the static appID,
        /// publicKey, privateKey and apiUrl fields used by Sign and Trans, instead of configuring
        /// APIClient. A failed lookup returns false and leaves the fields holding their earlier
        /// values.
        /// </summary>
        private static bool InitClient2(out MsgInfo msgInfo)
        {
            msgInfo = null;
            if (!(System.Configuration.ConfigurationManager.AppSettings["TEST_MODE"] == "Y"))
            {
                //查公司信息对外基础表获取猫酷配置
                StringBuilder dbCmdText = new StringBuilder();
                try
                {
                    object dbParms = new object();
                    dbCmdText.Append("select * from POSMAOKUCFG ");
                    DataTable ds = DbHelper.SelectAll(dbCmdText.ToString(), dbParms);
                    if (ds != null && ds.Rows.Count > 0)
                    {
                        appID = DbUtils.GetString(ds.Rows[0]["appID"]);
                        publicKey = DbUtils.GetString(ds.Rows[0]["publicKey"]);
                        privateKey = DbUtils.GetString(ds.Rows[0]["privateKey"]);
                        apiUrl = DbUtils.GetString(ds.Rows[0]["apiUrl"]);
                        // Only the loaded appID goes to the log; the keys are not written here.
                        LogHelper.Info("maoku", "查询", "查到的数据：=" + appID, "");
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2002("InitClient", "没有查询到配置", "");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    msgInfo = ErrorMsg.E1002("InitClient", "", ex, "");
                    return false;
                }
            }
            else
            {
                // Test mode resets the fields to the app-setting values, replacing any values
                // loaded earlier from the database.
                appID = System.Configuration.ConfigurationManager.AppSettings["appID"];
                publicKey = System.Configuration.ConfigurationManager.AppSettings["publicKey"];
                privateKey = System.Configuration.ConfigurationManager.AppSettings["privateKey"];
                apiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"];
            }
            return true;
        }
        #endregion

        #region -- MD5 --
        /// <summary>
        /// MD5 16位加密
        /// </summary>
        /// <param name="EncryptString"></param>
        /// <returns></returns>
        public static string MD5EncryptTo16(string EncryptString)
        {
            // Null or empty input throws instead of returning. Sign always passes a non-empty
            // braced text, so this guard does not fire for calls that come through Sign.
            if (String.IsNullOrEmpty(EncryptString))
            {
                throw new Exception("密文不得为空");
            }
            // HashPasswordForStoringInConfigFile returns the MD5 digest as 32 uppercase
            // hexadecimal characters.
            string result = FormsAuthentication.HashPasswordForStoringInConfigFile(EncryptString, "MD5");
            // Substring(8, 16) keeps hex characters 8 through 23, the middle 16 of the 32. The
            // length guard returns an empty string instead of letting Substring throw on a short
            // result.
            if (result == "" || result.Length < 30)
                return string.Empty;
            else
                return result.Substring(8, 16);
        }
        #endregion

        #region -- V1版本优惠券对接 --

        #region -- 核券 --
        /// <summary>
        /// 核销优惠券
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool ProcessVoucher(string VCode, int Verification, string McShopID, string CrmShopID, string DevShopID
            , string POSID, string TradeSerialNo, string OrderNo, string ThirdOperator, string guid, ref string msg, ref double amount)
        {
            try
            {
                // Only null is rejected for the string inputs. An empty string passes these checks
                // and is sent as null after the conversions further down.
                if (VCode == null)
                {
                    msg = "VCode数据缺失";
                    return false;
                }
                // Verification must be non-zero. The values 2 and 3 get their own handling below;
                // any other non-zero value is sent with McShopID 0 and no CRM or device shop ID.
                if (Verification == 0)
                {
                    msg = "Verification数据缺失";
                    return false;
                }
                if (POSID == null)
                {
                    msg = "POSID 数据缺失";
                    return false;
                }
                if (TradeSerialNo == null)
                {
                    msg = "TradeSerialNo数据缺失";
                    return false;
                }
                if (guid == null)
                {
                    msg = "guid数据缺失";
                    return false;
                }
                MsgInfo msgInfo = null;
                // APIClient is configured again before every voucher, so a changed POSMAOKUCFG row
                // takes effect on the next call.
                if (!InitClient(out msgInfo))
                {
                    msg = "初始化失败" + msgInfo.msg;
                    return false;
                }
                Voucher voucher = new Voucher();
                voucher.VCode = VCode;
                voucher.Verification = Verification;
                // Verification 2 sends no shop identity: both string IDs become null and McShopID
                // becomes 0.
                if (voucher.Verification == 2)
                {
                    voucher.CrmShopID = null;
                    voucher.DevShopID = null;
                    voucher.McShopID = 0;
                }
                // Verification 3 passes the caller's shop IDs, with blank strings turned into
                // null. A McShopID that does not parse as a long leaves voucher.McShopID at 0:
                // "123" gives 123, while "12a" gives 0.
                if (voucher.Verification == 3)
                {
                    voucher.CrmShopID = CrmShopID == "" ? null : CrmShopID;
                    voucher.DevShopID = DevShopID == "" ? null : DevShopID;
                    long.TryParse(McShopID, out voucher.McShopID);
                }

                // Blank optional fields become null, so the request carries null instead of an
                // empty string for each of them.
                voucher.OrderNo = OrderNo == "" ? null : OrderNo;
                voucher.POSID = POSID == "" ? null : POSID;
                voucher.ThirdOperator = ThirdOperator == "" ? null : ThirdOperator;
                voucher.TradeSerialNo = TradeSerialNo == "" ? null : TradeSerialNo;
                //验证券
                VoucherInfo voucherInfo = new VoucherInfo();
                // The check request copies the same shop identity, so the coupon is checked in the
                // same shop context that the use call will name.
                voucherInfo.VCode = voucher.VCode;
                voucherInfo.CrmShopID = voucher.CrmShopID;
                voucherInfo.DevShopID = voucher.DevShopID;
                // McShopID is sent as text here. With Verification 2 or an unparsable value it
                // becomes "0".
                voucherInfo.McShopID = voucher.McShopID.ToString();
                LogHelper.Info("maoku", "ProcessVoucher", "voucher.Verification的值是：=" + voucher.Verification.ToString()
                    + "CrmShopID的值是：=" + voucherInfo.CrmShopID + "DevShopID的值是：=" + voucherInfo.DevShopID + "McShopID的值是：=" + voucherInfo.McShopID, "");
                CouponInfo couponInfo = new CouponInfo();
                // QueryVoucher runs InitClient again and puts its own failure text into msg, which
                // is returned unchanged.
                if (!QueryVoucher(voucherInfo, ref couponInfo, ref msg))
                {
                    return false;
                }
                // A coupon already marked used (UseState 1) is refused here, without calling the
                // use endpoint.
                if (couponInfo.UseState == 1)
                {
                    msg = "该优惠券已使用";
                    return false;
                }
                // Posts the Voucher body to the V1 use endpoint through the APIClient configured
                // above.
                string data = APIClient.GetInstance.Post("Coupon/Code/v1/Use/ByVCode/", JsonHelper.ToJson(voucher));
                LogHelper.Info("maoku", "ProcessVoucher", "json=" + data, "");
                Response<ProcessCouponInfo> respone = JsonHelper.FromJson<Response<ProcessCouponInfo>>(data);
                // Code 1 is the only success value. The amount reported is ReduceMoney from the
                // earlier check, not a value from the use reply: a coupon checked with ReduceMoney
                // 20.0 yields amount 20.0 once the use call returns Code 1.
                if (respone.Code == 1)
                {
                    amount = couponInfo.ReduceMoney;
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ProcessVoucher", "msg=" + msg, "");
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Any exception ends as a false return carrying the exception message, including
                // one raised while parsing an unexpected reply.
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "ProcessVoucher", "msgex=" + msg, "");
                return false;
            }

        }
        #endregion

        #region -- 退券 --

        /// <summary>
        /// Returns coupons on the V1 path. Every entry of req.ReturnCouponList is copied into one
        /// CancelCoupon body and sent in a single request, and this method reports one outcome for
        /// the whole batch.
        /// </summary>
        public static bool CancelVoucher(P_MAOKU_CancelVoucher req, ref string msg)
        {
            try
            {
                msg = "";
                CancelCoupon cancelCoupon = new CancelCoupon();
                // A null ReturnCouponList throws here, and the catch turns it into a false return.
                for (int i = 0; i < req.ReturnCouponList.Count; i++)
                {
                    cancelCoupon.CouponInfoList.Add(req.ReturnCouponList[i]);
                }
                MsgInfo msgInfo = null;
                // InitClient runs after the body is built but before anything is sent, so a
                // configuration failure sends nothing.
                if (!InitClient(out msgInfo))
                {
                    msg = "初始化失败" + msgInfo.msg;
                    return false;
                }
                string json = JsonHelper.ToJson(cancelCoupon);
                string data = APIClient.GetInstance.Post("Coupon/Code/v2/CancelUse/", json);
                LogHelper.Info("maoku", "CancelVoucher", "json=" + data, "");
                Response<R_CancelCoupon> respone = JsonHelper.FromJson<Response<R_CancelCoupon>>(data);
                // Success is judged only by the outer Code; the per-coupon entries in respone.Data
                // are not examined.
                if (respone.Code == 1)
                {
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Here msg receives the full exception text, stack trace included, not just the
                // message as on the use path.
                msg = ex.ToString();
                return false;
            }

        }
        #endregion

        #region -- 查券 --

        //查询优惠券
        public static bool QueryVoucher(VoucherInfo voucher, ref CouponInfo couponInfo, ref string msg)
        {
            try
            {
                msg = "";
                // couponInfo is replaced with a fresh empty object up front. On any later failure
                // the caller therefore holds an empty CouponInfo, not its old value.
                couponInfo = new CouponInfo();
                MsgInfo msgInfo = null;
                // Each check configures APIClient again, so ProcessVoucher configures it twice per
                // voucher: once itself and once through this call.
                if (!InitClient(out msgInfo))
                {
                    msg = "初始化失败" + msgInfo.msg;
                    return false;
                }
                string data = APIClient.GetInstance.Post("Coupon/Code/v1/Check/ByVCode/", JsonHelper.ToJson(voucher));
                LogHelper.Info("maoku", "QueryVoucher", "json=" + data, "");
                Response<CouponInfo> respone = JsonHelper.FromJson<Response<CouponInfo>>(data);
                if (respone.Code == 1)
                {
                    couponInfo = respone.Data;
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    return false;
                }

            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        #endregion

        #region -- 核销前保存单头 --
        /// <summary>
        /// 核销前保存单头
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool PreSave(P_MAOKU_ProcessVoucher req, out MsgInfo msgInfo)
        {
            // Writes the pending row that Update later completes. The row is keyed by SKTNO
            // (POSID), JLBH (TradeSerialNo), LX 14 and GUID, the same columns Update matches on,
            // so both calls must receive the same request values.
            int result = -1;
            bool ret = false;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            try
            {
                // Amounts start at 0 and STATUS at 0. KH holds the coupon code, PZH the BMDM value
                // and PARAM2 the CRM shop ID.
                object dbParms = new
                {
                    ORDERNO = req.OrderNo,
                    INX = 0,
                    SKFS = -1,
                    SKTNO = req.POSID,
                    JLBH = req.TradeSerialNo,
                    JYSJ = DateTime.Now,
                    LX = 14,
                    JYTYPE = 0,
                    SKJE = 0,
                    YHJE = 0,
                    YHJE_SHOP = 0,
                    YHID = 0,
                    KH = req.VCode,
                    CKH = 0,
                    PZH = req.BMDM,
                    LSH = 0,
                    STATUS = 0,
                    GUID = req.guid,
                    param2 = req.CrmShopID
                };
                dbCmdText.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID,PARAM2)");
                dbCmdText.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID,:PARAM2)");
                // Exactly one inserted row counts as success. Any other count, including 0, is
                // reported as a save failure.
                result = DbHelper.InsertOrUpdateSqlWithTran(dbCmdText.ToString(), dbParms);
                if (result != 1)
                {
                    msgInfo = ErrorMsg.E2001("maoku", "maoku.PreSave保存失败！！！", "");
                    return ret;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("maoku.PreSave", "", ex, "");
                return ret;

            }

            return true;
        }
        #endregion

        #region -- 核销成功后保存金额 --
        /// <summary>
        /// Completes the row written by PreSave once the coupon has been used. STATUS becomes 1,
        /// SKJE receives the amount as passed in (text) and PARAM1 the coupon name.
        /// </summary>
        public static bool Update(P_MAOKU_ProcessVoucher req, string amount, string voucherName, out MsgInfo msgInfo)
        {
            int result = -1;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            try
            {
                object dbParms = null;
                dbCmdText.Length = 0;
                // When both SingleCosts and Subsidy are empty, YHQCB_BJ is left untouched.
                // Otherwise a second statement sets it to a flag derived from the two values.
                if (string.IsNullOrEmpty(req.SingleCosts) && string.IsNullOrEmpty(req.Subsidy))
                {

                    dbCmdText.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=1,SKJE=:SKJE,PARAM1 =:PARAM1 WHERE SKTNO=:SKTNO AND JLBH=:JLBH  AND LX=:LX AND GUID=:GUID ");
                    dbParms = new
                    {
                        SKJE = amount,
                        SKTNO = req.POSID,
                        JLBH = req.TradeSerialNo,
                        PARAM1 = voucherName,
                        LX = 14
                        ,
                        GUID = req.guid
                    };
                }
                else
                {
                    // The flag starts at -1. It becomes 1 when SingleCosts parses to a positive
                    // number and 0 when Subsidy does; Subsidy is tested last, so it wins when both
                    // are positive. SingleCosts "5" with Subsidy "" gives 1, and with Subsidy "2"
                    // gives 0. SingleCosts "abc" gives -1, because a failed parse leaves 0.
                    int cbBJ = -1;
                    if (!string.IsNullOrEmpty(req.SingleCosts))
                    {
                        double SingleCost = 0;
                        double.TryParse(req.SingleCosts, out SingleCost);
                        if (SingleCost > 0)
                        {
                            cbBJ = 1;
                        }
                    }
                    if (!string.IsNullOrEmpty(req.Subsidy))
                    {
                        double Subsidy = 0;
                        double.TryParse(req.Subsidy, out Subsidy);
                        if (Subsidy > 0)
                        {
                            cbBJ = 0;
                        }
                    }
                    dbCmdText.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=1,SKJE=:SKJE,PARAM1 =:PARAM1,YHQCB_BJ = :YHQCB_BJ WHERE SKTNO=:SKTNO AND JLBH=:JLBH  AND LX=:LX AND GUID=:GUID ");
                    dbParms = new
                    {
                        SKJE = amount,
                        SKTNO = req.POSID,
                        JLBH = req.TradeSerialNo,
                        PARAM1 = voucherName,
                        LX = 14
                        ,
                        GUID = req.guid,
                        YHQCB_BJ = cbBJ
                    };
                }
                result = DbHelper.InsertOrUpdateSqlWithTran(dbCmdText.ToString(), dbParms);
                // Any positive row count is accepted here, unlike PreSave's exact 1. If several
                // rows share these keys, all of them are updated.
                if (result <= 0)
                {
                    msgInfo = ErrorMsg.E2001("maoku.Update", "maoku.Update 保存失败！！！", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("maoku.Update", "", ex, "");
                return false;
            }
            return true;
        }
        #endregion

        #region -- 退券前保存单头（退货支付） --
        /// <summary>
        /// Records a pending return. Inside one transaction on the POS provider, it inserts one row
        /// per returned coupon with STATUS 2 and JYTYPE -1, using the coupon's TraceID as GUID.
        /// Update_Cancel later moves the same rows to STATUS 3 by matching POSID, TradeSerialNo, LX
        /// 14 and TraceID.
        /// </summary>
        public static bool PreSave_Cancel(P_MAOKU_CancelVoucher req, out MsgInfo msgInfo)
        {
            int result = -1;
            bool ret = false;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                // One transaction spans all coupons, so an exception in any insert rolls back the
                // rows already written for this request.
                DbHelper.BeginTransaction(provider);
                for (int i = 0; i <= req.ReturnCouponList.Count - 1; i++)
                {
                    object dbParms = new
                    {
                        ORDERNO = "0",
                        INX = 0,
                        SKFS = -1,
                        SKTNO = req.POSID,
                        JLBH = req.TradeSerialNo,
                        JYSJ = DateTime.Now,
                        LX = 14,
                        JYTYPE = -1,
                        SKJE = 0,
                        YHJE = 0,
                        YHJE_SHOP = 0,
                        YHID = 0,
                        KH = req.ReturnCouponList[i].VCode,
                        CKH = 0,
                        PZH = 0,
                        LSH = 0,
                        STATUS = 2,//0表示核销还没提交，1表示已经核销，2表示核销需要回退，3表示回退完成
                        GUID = req.ReturnCouponList[i].TraceID
                    };
                    // The builder is reused across iterations. Without clearing it, each statement
                    // would be appended to the previous coupon's SQL.
                    dbCmdText.Length = 0;
                    dbCmdText.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID)");
                    dbCmdText.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID)");

                    // The provider overload runs the insert inside the transaction opened above.
                    result = DbHelper.InsertOrUpdateSql(provider, dbCmdText.ToString(), dbParms, 0);
                    // A count other than 1 stops the loop and returns false before the commit.
                    if (result != 1)
                    {
                        msgInfo = ErrorMsg.E2001("maoku", "maoku.PreSave保存失败！！！", "");
                        return ret;
                    }
                }
                // The commit runs only after every coupon row has been inserted. An empty
                // ReturnCouponList commits no rows and returns true.
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("maoku.PreSave", "", ex, "");
                return ret;

            }

            return true;
        }
        #endregion

        #region -- 核销成功后保存金额（退货支付） --
        /// <summary>
        /// 退券后保存金额
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Update_Cancel(P_MAOKU_CancelVoucher req, out MsgInfo msgInfo)
        {
            // Marks each coupon row recorded by PreSave_Cancel as returned (STATUS 3). All updates
            // run in one transaction, so a missing row undoes the updates already made for earlier
            // coupons.
            int result = -1;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                for (int i = 0; i <= req.ReturnCouponList.Count - 1; i++)
                {
                    object dbParms = null;
                    dbCmdText.Length = 0;

                    dbCmdText.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=3 WHERE SKTNO=:SKTNO AND JLBH=:JLBH  AND LX=:LX AND GUID=:GUID ");
                    dbParms = new
                    {
                        SKTNO = req.POSID,
                        JLBH = req.TradeSerialNo,
                        LX = 14
                        ,
                        GUID = req.ReturnCouponList[i].TraceID
                    };
                    result = DbHelper.InsertOrUpdateSql(provider, dbCmdText.ToString(), dbParms, 0);
                    // A zero count means no pending row matched this coupon's TraceID under this
                    // POSID and serial number, so the whole batch is rolled back.
                    if (result <= 0)
                    {
                        DbHelper.RollBackTransaction(provider);
                        msgInfo = ErrorMsg.E2001("maoku.Update_Cancel", "maoku.Update_Cancel 保存失败！！！", "");
                        return false;
                    }
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("maoku.Update_Cancel", "", ex, "");
                return false;
            }
            return true;
        }
        #endregion

        #region -- 退券前保存单头 --
        /// <summary>
        /// Works like PreSave_Cancel for the P_MAOKU_CancelVoucher2 request, which names the
        /// terminal and serial number posId and jlbh. The rows differ only in carrying JYTYPE 1
        /// instead of -1.
        /// </summary>
        public static bool PreSave_Cancel2(P_MAOKU_CancelVoucher2 req, out MsgInfo msgInfo)
        {
            int result = -1;
            bool ret = false;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            IDataProvider provider = DbHelper.PosProvider();
            try
            {
                DbHelper.BeginTransaction(provider);
                // Each coupon gets its own row, with the coupon's TraceID as GUID, so
                // Update_Cancel2 can later address each row separately.
                for (int i = 0; i <= req.ReturnCouponList.Count - 1; i++)
                {
                    object dbParms = new
                    {
                        ORDERNO = "0",
                        INX = 0,
                        SKFS = -1,
                        SKTNO = req.posId,
                        JLBH = req.jlbh,
                        JYSJ = DateTime.Now,
                        LX = 14,
                        JYTYPE = 1,
                        SKJE = 0,
                        YHJE = 0,
                        YHJE_SHOP = 0,
                        YHID = 0,
                        KH = req.ReturnCouponList[i].VCode,
                        CKH = 0,
                        PZH = 0,
                        LSH = 0,
                        STATUS = 2,//0表示核销还没提交，1表示已经核销，2表示核销需要回退，3表示回退完成
                        GUID = req.ReturnCouponList[i].TraceID
                    };
                    dbCmdText.Length = 0;
                    dbCmdText.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID)");
                    dbCmdText.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID)");

                    result = DbHelper.InsertOrUpdateSql(provider, dbCmdText.ToString(), dbParms, 0);
                    if (result != 1)
                    {
                        msgInfo = ErrorMsg.E2001("maoku", "maoku.PreSave保存失败！！！", "");
                        return ret;
                    }
                }
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("maoku.PreSave", "", ex, "");
                return ret;

            }

            return true;
        }
        #endregion

        #region -- 核销成功后保存金额 --
        /// <summary>
        /// 退券后保存金额
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Update_Cancel2(P_MAOKU_CancelVoucher2 req, out int money, out MsgInfo msgInfo)
        {
            // Completes the rows written by PreSave_Cancel2. For each returned coupon it finds the
            // original use record by coupon code, copies that record's coupon amount and
            // PARAM1/PARAM2 onto the return row, and sets STATUS 3. money receives M.SKJE, the
            // sale header amount, for the last coupon that matched.
            int result = -1;
            msgInfo = null;
            StringBuilder dbCmdText = new StringBuilder();
            IDataProvider provider = DbHelper.PosProvider();
            string projectCode = "";
            try
            {
                // A missing PROJECTCODE key yields null, which the IsNullOrEmpty test below treats
                // like an empty code.
                projectCode = System.Configuration.ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                projectCode = "";
            }
            money = 0;
            // These values are declared outside the loop. A coupon with no match in either table
            // therefore reuses the previous coupon's amount, params and flag, or these initial
            // values if it is the first coupon.
            int SingleCost = 0;
            string param1 = "";
            string param2 = "";
            int YHQCB_BJ = -1;
            try
            {
                DbHelper.BeginTransaction(provider);
                // Project code JLGM also copies the YHQCB_BJ flag from the original row. Every
                // other project code copies only the amount and the params.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("JLGM"))
                {
                    for (int i = 0; i <= req.ReturnCouponList.Count - 1; i++)
                    {
                        object dbParms = null;
                        dbCmdText.Length = 0;
                        // Joins the coupon's ORDER_PAYMENT_DETAIL rows (X) to sale headers in
                        // XSJLM (M) on terminal and serial number, keeping only headers with a
                        // positive SKJE. SKJE is the header amount and QSKJE the coupon row's own
                        // amount; only the first returned row is used.
                        dbCmdText.Append(" SELECT M.SKJE SKJE, X.SKJE QSKJE,X.PARAM1 PARAM1,X.PARAM2 PARAM2,X.YHQCB_BJ YHQCB_BJ FROM ORDER_PAYMENT_DETAIL X,XSJLM M ");
                        dbCmdText.Append(" WHERE X.KH = :KH AND X.SKTNO = M.SKTNO AND X.JLBH = M.JLBH and  M.SKJE > 0");
                        dbParms = new
                        {
                            KH = req.ReturnCouponList[i].VCode
                        };
                        DataTable dt = DbHelper.SelectAll(dbCmdText.ToString(), dbParms);
                        LogHelper.Info("maoku", "Update_Cancel2", "数据库取到的用券数量=" + dt.Rows.Count, "");
                        //需求所有支付方式对冲（修改过需求为支付金额大于0的做对冲）
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // GetMoney results are held as int, and CommonUtils.MoneyToString
                            // converts them back to text when the row is written.
                            money = DbUtils.GetMoney(dt.Rows[0]["SKJE"]);
                            SingleCost = DbUtils.GetMoney(dt.Rows[0]["QSKJE"]);
                            param1 = DbUtils.GetString(dt.Rows[0]["PARAM1"]);
                            param2 = DbUtils.GetString(dt.Rows[0]["PARAM2"]);
                            YHQCB_BJ = DbUtils.GetInt(dt.Rows[0]["YHQCB_BJ"]);
                        }
                        else
                        {
                            // When XSJLM has no matching header with a positive amount, the same
                            // query is tried against SKTXSJLM.
                            object dbParms3 = null;
                            dbCmdText.Length = 0;
                            dbCmdText.Append(" SELECT M.SKJE SKJE, X.SKJE QSKJE,X.PARAM1 PARAM1,X.PARAM2 PARAM2,X.YHQCB_BJ YHQCB_BJ  FROM ORDER_PAYMENT_DETAIL X,SKTXSJLM M ");
                            dbCmdText.Append(" WHERE X.KH = :KH AND X.SKTNO = M.SKTNO AND X.JLBH = M.JLBH and M.SKJE>0 ");
                            dbParms3 = new
                            {
                                KH = req.ReturnCouponList[i].VCode
                            };
                            //需求所有支付方式对冲（修改过需求为支付金额大于0的做对冲）
                            DataTable dt1 = DbHelper.SelectAll(dbCmdText.ToString(), dbParms3);
                            if (dt1 != null && dt1.Rows.Count > 0)
                            {
                                money = DbUtils.GetMoney(dt1.Rows[0]["SKJE"]);
                                SingleCost = DbUtils.GetMoney(dt1.Rows[0]["QSKJE"]);
                                param1 = DbUtils.GetString(dt1.Rows[0]["PARAM1"]);
                                param2 = DbUtils.GetString(dt1.Rows[0]["PARAM2"]);
                                YHQCB_BJ = DbUtils.GetInt(dt1.Rows[0]["YHQCB_BJ"]);
                            }
                        }
                        dbCmdText.Length = 0;
                        object dbParms1 = null;
                        // The return row is matched by posId, jlbh, LX 14 and the coupon's
                        // TraceID, the keys PreSave_Cancel2 inserted. Its SKJE becomes the
                        // original coupon amount.
                        dbCmdText.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=3,PARAM1 =:PARAM1,PARAM2 =:PARAM2,SKJE =:SKJE, YHQCB_BJ = :YHQCB_BJ WHERE SKTNO=:SKTNO AND JLBH=:JLBH  AND LX=:LX AND GUID=:GUID ");
                        dbParms1 = new
                        {
                            SKTNO = req.posId,
                            JLBH = req.jlbh,
                            LX = 14
                            ,
                            GUID = req.ReturnCouponList[i].TraceID,
                            PARAM1 = param1,
                            PARAM2 = param2,
                            SKJE = CommonUtils.MoneyToString(SingleCost),
                            YHQCB_BJ = YHQCB_BJ
                        };
                        result = DbHelper.InsertOrUpdateSql(provider, dbCmdText.ToString(), dbParms1, 0);
                        // A row count of 0 rolls back every update already made for earlier
                        // coupons in this call, then returns false.
                        if (result <= 0)
                        {
                            DbHelper.RollBackTransaction(provider);
                            msgInfo = ErrorMsg.E2001("maoku.Update_Cancel2", "maoku.Update_Cancel2 保存失败！！！", "");
                            return false;
                        }
                    }
                }
                else
                {
                    // Runs the same lookup and update as the JLGM branch but leaves out YHQCB_BJ,
                    // so the return row keeps whatever flag it already holds.
                    for (int i = 0; i <= req.ReturnCouponList.Count - 1; i++)
                    {
                        object dbParms = null;
                        dbCmdText.Length = 0;
                        dbCmdText.Append(" SELECT M.SKJE SKJE, X.SKJE QSKJE,X.PARAM1 PARAM1,X.PARAM2 PARAM2 FROM ORDER_PAYMENT_DETAIL X,XSJLM M ");
                        dbCmdText.Append(" WHERE X.KH = :KH AND X.SKTNO = M.SKTNO AND X.JLBH = M.JLBH and  M.SKJE > 0");
                        dbParms = new
                        {
                            KH = req.ReturnCouponList[i].VCode
                        };
                        DataTable dt = DbHelper.SelectAll(dbCmdText.ToString(), dbParms);
                        LogHelper.Info("maoku", "Update_Cancel2", "数据库取到的用券数量=" + dt.Rows.Count, "");
                        //需求所有支付方式对冲（修改过需求为支付金额大于0的做对冲）
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            money = DbUtils.GetMoney(dt.Rows[0]["SKJE"]);
                            SingleCost = DbUtils.GetMoney(dt.Rows[0]["QSKJE"]);
                            param1 = DbUtils.GetString(dt.Rows[0]["PARAM1"]);
                            param2 = DbUtils.GetString(dt.Rows[0]["PARAM2"]);
                        }
                        else
                        {
                            object dbParms3 = null;
                            dbCmdText.Length = 0;
                            dbCmdText.Append(" SELECT M.SKJE SKJE, X.SKJE QSKJE,X.PARAM1 PARAM1,X.PARAM2 PARAM2 FROM ORDER_PAYMENT_DETAIL X,SKTXSJLM M ");
                            dbCmdText.Append(" WHERE X.KH = :KH AND X.SKTNO = M.SKTNO AND X.JLBH = M.JLBH and M.SKJE>0 ");
                            dbParms3 = new
                            {
                                KH = req.ReturnCouponList[i].VCode
                            };
                            //需求所有支付方式对冲（修改过需求为支付金额大于0的做对冲）
                            DataTable dt1 = DbHelper.SelectAll(dbCmdText.ToString(), dbParms3);
                            if (dt1 != null && dt1.Rows.Count > 0)
                            {
                                money = DbUtils.GetMoney(dt1.Rows[0]["SKJE"]);
                                SingleCost = DbUtils.GetMoney(dt1.Rows[0]["QSKJE"]);
                                param1 = DbUtils.GetString(dt1.Rows[0]["PARAM1"]);
                                param2 = DbUtils.GetString(dt1.Rows[0]["PARAM2"]);
                            }
                        }
                        dbCmdText.Length = 0;
                        object dbParms1 = null;

                        dbCmdText.Append(" UPDATE ORDER_PAYMENT_DETAIL SET STATUS=3,PARAM1 =:PARAM1,PARAM2 =:PARAM2,SKJE =:SKJE WHERE SKTNO=:SKTNO AND JLBH=:JLBH  AND LX=:LX AND GUID=:GUID ");
                        dbParms1 = new
                        {
                            SKTNO = req.posId,
                            JLBH = req.jlbh,
                            LX = 14
                            ,
                            GUID = req.ReturnCouponList[i].TraceID,
                            PARAM1 = param1,
                            PARAM2 = param2,
                            SKJE = CommonUtils.MoneyToString(SingleCost),
                        };
                        result = DbHelper.InsertOrUpdateSql(provider, dbCmdText.ToString(), dbParms1, 0);
                        if (result <= 0)
                        {
                            DbHelper.RollBackTransaction(provider);
                            msgInfo = ErrorMsg.E2001("maoku.Update_Cancel2", "maoku.Update_Cancel2 保存失败！！！", "");
                            return false;
                        }
                    }
                }
                // A single commit covers all coupons in either branch.
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("maoku.Update_Cancel", "", ex, "");
                return false;
            }
            return true;
        }
        #endregion

        #endregion

        #region -- V2API版本优惠券对接 --

        #region -- 导入数据 --
        /// <summary>
        /// Sends a sale record to the remote import endpoint on the V2 path and returns the transID
        /// carried in the reply's Data.
        /// </summary>
        public static bool ImportData(P_MAOKU_ImportSaleData req, ref string transID, ref string msg)
        {
            transID = string.Empty;
            string sign = "";
            try
            {
                // The request is rejected only when dev_shop_id, shop_code and shop_id are all
                // blank; any one of them is enough.
                if (string.IsNullOrEmpty(req.dev_shop_id) && string.IsNullOrEmpty(req.shop_code) && string.IsNullOrEmpty(req.shop_id))
                {
                    msg = "商家标识数据缺失";
                    return false;
                }
                if (string.IsNullOrEmpty(req.unique_id))
                {
                    msg = "唯一ID数据缺失";
                    return false;
                }
                // A null payment_details list throws here, and the catch returns false with the
                // exception message.
                if (req.payment_details.Count == 0)
                {
                    msg = "支付明细列表缺失";
                    return false;
                }
                LogHelper.Info("maoku", "ImportData", "eventData：=" + JsonConvert.SerializeObject(req), "");

                ReqImportData reqData = new ReqImportData();
                // The event type is sent as the fixed number 401002, and the whole request goes
                // into EventData as a JSON string.
                reqData.EventType = 401002;
                reqData.EventData = JsonConvert.SerializeObject(req);
                LogHelper.Info("maoku", "ImportData", "发送数据：=" + JsonConvert.SerializeObject(reqData), "");
                //参数需要URLEncode
                reqData.EventData = HttpUtility.UrlEncode(reqData.EventData, Encoding.UTF8);
                LogHelper.Info("maoku", "ImportData", "reqData.EventData=" + reqData.EventData, "");
                string data = "";
                // Sign and Trans receive the same serialization of reqData. The signature is an
                // MD5 over that exact text, so the body must not be serialized differently between
                // the two calls.
                sign = Sign(JsonConvert.SerializeObject(reqData));
                // The bool from Trans is not tested. On a failed request, data holds error text
                // instead of JSON, and the parse or the Data check below turns it into a false
                // return.
                Trans(apiUrl + "BI/Event/v1/Data/Import/", JsonConvert.SerializeObject(reqData), sign, ref data);
                LogHelper.Info("maoku", "ImportData", "json=" + data, "");
                Response<RespImportData> respone = JsonHelper.FromJson<Response<RespImportData>>(data);
                // A reply with no Data payload is treated as failure before Code is checked, and
                // the service's Message is passed back.
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                if (respone.Code == 1)
                {
                    transID = respone.Data.transID;
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ImportData", "msg=" + msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "ImportData", "msgex=" + msg, "");
                return false;
            }
        }
        #endregion

        #region -- 通知消费 --
        /// <summary>
        /// Sends the consumption notice for a transID on the V2 path. The request is signed and
        /// posted as it stands, and the reply is read as a plain Code/Message RespInform with no
        /// Data payload.
        /// </summary>
        public static bool Inform(P_MAOKU_Inform req, ref string msg)
        {
            string sign = "";
            try
            {
                // transID is the only field checked here. ImportData is the method in this class
                // that returns one.
                if (string.IsNullOrEmpty(req.transID))
                {
                    msg = "唯一订单ID数据缺失";
                    return false;
                }
                LogHelper.Info("maoku", "Inform", "req：=" + JsonConvert.SerializeObject(req), "");
                string data = "";
                sign = Sign(JsonConvert.SerializeObject(req));
                LogHelper.Info("maoku", "Inform", "签名1：" + sign, "");
                Trans(apiUrl + "Consume/v2/Data/Inform/", JsonConvert.SerializeObject(req), sign, ref data);
                LogHelper.Info("maoku", "Inform", "json=" + data, "");
                RespInform respone = JsonHelper.FromJson<RespInform>(data);
                if (respone.Code == 1)
                {
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "Inform", "msg=" + msg, "");
                    return false;
                }


            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "Inform", "msgex=" + msg, "");
                return false;
            }

        }
        #endregion

        #region -- 通知储值卡消费 --

        /// <summary>
        /// Notifies the service of a stored-value card consumption or refund. All four identifying
        /// fields must be non-empty. The request is then rewritten in place before signing, so the
        /// caller's object holds the converted values afterwards.
        /// </summary>
        public static bool ChangeInform(P_MAOKU_ChangeInform req, ref string msg)
        {
            string sign = "";
            try
            {
                if (string.IsNullOrEmpty(req.transID))
                {
                    msg = "唯一订单ID数据缺失";
                    return false;
                }
                if (string.IsNullOrEmpty(req.ThirdPartyCardID))
                {
                    msg = "会员ID数据缺失";
                    return false;
                }
                if (string.IsNullOrEmpty(req.ScoreEvent))
                {
                    msg = "消费类型数据缺失";
                    return false;
                }
                if (string.IsNullOrEmpty(req.CrmShopID))
                {
                    msg = "消费商户数据缺失";
                    return false;
                }
                // ScoreEvent "0" is sent as "1". Any other value, such as "5", is sent as "2101".
                if (!string.IsNullOrEmpty(req.ScoreEvent))
                {
                    if (req.ScoreEvent.Equals("0"))//消费
                    {
                        req.ScoreEvent = "1";
                    }
                    else//退货
                    {
                        req.ScoreEvent = "2101";
                    }
                }
                // Amounts are sent as absolute values, so a refund passed with -50 goes out as 50.
                req.payAmount = Math.Abs(req.payAmount);
                req.TotalAmount = Math.Abs(req.TotalAmount);
                // For "2101" the total and time move to the return fields. TotalAmount 50 becomes
                // ReturnAmount 50 with TotalAmount 0, and TradeTime becomes ReturnTime with
                // TradeTime set to DateTime.MinValue.
                if (req.ScoreEvent == "2101")
                {
                    req.ReturnAmount = req.TotalAmount;
                    req.ReturnTime = req.TradeTime;
                    req.TotalAmount = 0;
                    req.TradeTime = DateTime.MinValue;                   
                }
                LogHelper.Info("maoku", "ChangeInform", "req：=" + JsonConvert.SerializeObject(req), "");
                string data = "";
                // The signature covers the rewritten request, which is also the text that is
                // posted.
                sign = Sign(JsonConvert.SerializeObject(req));
                Trans(apiUrl + "Score/v2/Change/Inform/", JsonConvert.SerializeObject(req), sign, ref data);
                LogHelper.Info("maoku", "ChangeInform", "json=" + data, "");
                RespInform respone = JsonHelper.FromJson<RespInform>(data);
                if (respone.Code == 1)
                {
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ChangeInform", "msg=" + msg, "");
                    return false;
                }


            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "ChangeInform", "msgex=" + msg, "");
                return false;
            }
        }
        #endregion

        #region -- 查券 --
        /// <summary>
        /// V2 counterpart of QueryVoucher. It posts the VoucherInfo to the same check endpoint,
        /// signed with Sign and sent by Trans using the static credentials, without calling
        /// InitClient.
        /// </summary>
        public static bool QueryVoucher_V2(VoucherInfo voucher, ref CouponInfo couponInfo, ref string msg)
        {
            string sign = "";
            try
            {
                msg = "";
                couponInfo = new CouponInfo();
                LogHelper.Info("maoku", "QueryVoucher_V2", "发送数据：=" + JsonConvert.SerializeObject(voucher), "");
                string data = "";
                sign = Sign(JsonConvert.SerializeObject(voucher));
                Trans(apiUrl + "Coupon/Code/v1/Check/ByVCode/", JsonConvert.SerializeObject(voucher), sign, ref data);
                Response<CouponInfo> respone = JsonHelper.FromJson<Response<CouponInfo>>(data);
                // A reply without Data fails even when Code is 1. On success, couponInfo takes the
                // remote data.
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                if (respone.Code == 1)
                {
                    couponInfo = respone.Data;
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ImportData", "msg=" + msg, "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        #endregion

        #region -- 核券 --
        /// <summary>
        /// Uses one coupon on the V2 path. It checks the coupon with QueryVoucher_V2, refuses one
        /// already used, then posts a single-entry batch use request. On success, amount is the
        /// ReduceMoney from the check and voucherName is the coupon name; these match the amount
        /// and voucherName inputs that Update takes.
        /// </summary>
        public static bool ProcessVoucher_V2(P_MAOKU_ProcessVoucher param, ref string msg, ref double amount, ref string voucherName)
        {
            string sign = "";
            try
            {
                // Same required-field rules as ProcessVoucher: null strings and a zero
                // Verification are rejected, while blank strings pass.
                if (param.VCode == null)
                {
                    msg = "VCode数据缺失";
                    return false;
                }
                if (param.Verification == 0)
                {
                    msg = "Verification数据缺失";
                    return false;
                }
                if (param.POSID == null)
                {
                    msg = "POSID 数据缺失";
                    return false;
                }
                if (param.TradeSerialNo == null)
                {
                    msg = "TradeSerialNo数据缺失";
                    return false;
                }
                if (param.guid == null)
                {
                    msg = "guid数据缺失";
                    return false;
                }
                Voucher2 voucher = new Voucher2();
                voucher.VCode = param.VCode;
                voucher.Verification = param.Verification;
                // IsAllSuccess is set, and UseInfoList holds one entry with the same VCode, so the
                // batch request names exactly this coupon.
                voucher.IsAllSuccess = true;
                BatchUseByVCodes_In useInfo = new BatchUseByVCodes_In();
                useInfo.VCode = param.VCode;
                voucher.UseInfoList.Add(useInfo);
                // Only Verification 3 carries shop identity. For any other value, including 2, the
                // shop IDs stay null and McShopID stays 0.
                if (voucher.Verification == 3)
                {
                    voucher.CrmShopID = param.CrmShopID == "" ? null : param.CrmShopID;
                    voucher.DevShopID = param.DevShopID == "" ? null : param.DevShopID;
                    long.TryParse(param.McShopID, out voucher.McShopID);
                }
                voucher.OrderNo = param.OrderNo == "" ? null : param.OrderNo;
                voucher.POSID = param.POSID == "" ? null : param.POSID;
                voucher.ThirdOperator = param.ThirdOperator == "" ? null : param.ThirdOperator;
                voucher.TradeSerialNo = param.TradeSerialNo == "" ? null : param.TradeSerialNo;

                //验证券
                VoucherInfo voucherInfo = new VoucherInfo();
                // The check request carries only the coupon code, with no shop identity.
                voucherInfo.VCode = voucher.VCode;
                LogHelper.Info("maoku", "ProcessVoucher_V2", "voucher.Verification的值是：=" + voucher.Verification.ToString()
                    + "CrmShopID的值是：=" + voucherInfo.CrmShopID + "DevShopID的值是：=" + voucherInfo.DevShopID + "McShopID的值是：=" + voucherInfo.McShopID, "");
                CouponInfo couponInfo = new CouponInfo();
                if (!QueryVoucher_V2(voucherInfo, ref couponInfo, ref msg))
                {
                    // The check's failure text is prefixed, so the caller can tell a failed check
                    // from a failed use.
                    msg = "查询券失败，猫酷返回：" + msg;
                    return false;
                }
                if (couponInfo.UseState == 1)
                {
                    msg = "该优惠券已使用";
                    return false;
                }
                // voucherName is set from the check before the use call, so it is filled in even
                // when the use call then fails.
                voucherName = "";
                voucherName = couponInfo.CouponName;
                LogHelper.Info("maoku", "ProcessVoucher_V2", "发送数据：=" + JsonConvert.SerializeObject(voucher), "");
                string data = "";
                sign = Sign(JsonConvert.SerializeObject(voucher));
                Trans(apiUrl + "Coupon/Code/v2/BatchUse/ByVCodes/Standard/", JsonConvert.SerializeObject(voucher), sign, ref data);
                Response<ProcessCouponInfo> respone = JsonHelper.FromJson<Response<ProcessCouponInfo>>(data);
                // A use reply without Data fails even when Code is 1.
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                if (respone.Code == 1)
                {
                    // amount is written only on success; on failure the caller's value is left
                    // unchanged.
                    amount = couponInfo.ReduceMoney;
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ProcessVoucher", "msg=" + msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "ProcessVoucher", "msgex=" + msg, "");
                return false;
            }
        }
        #endregion

        #region --退券 --
        /// <summary>
        /// Returns coupons on the V2 path. All entries of req.ReturnCouponList go into one signed
        /// CancelUse request, and the first per-coupon result in the reply is handed back through
        /// cancelCoupon.
        /// </summary>
        public static bool CancelVoucher_V2(P_MAOKU_CancelVoucher2 req, ref CancelUseCoupon cancelCoupon, ref string msg)
        {
            try
            {
                string sign = "";
                msg = "";
                CancelCoupon cancel = new CancelCoupon();
                for (int i = 0; i < req.ReturnCouponList.Count; i++)
                {
                    cancel.CouponInfoList.Add(req.ReturnCouponList[i]);
                }
                LogHelper.Info("maoku", "CancelVoucher_V2", "发送数据：=" + JsonConvert.SerializeObject(cancel), "");
                string data = "";
                sign = Sign(JsonConvert.SerializeObject(cancel));
                Trans(apiUrl + "Coupon/Code/v2/CancelUse/", JsonConvert.SerializeObject(cancel), sign, ref data);
                Response<CancelUseCouponList> respone = JsonHelper.FromJson<Response<CancelUseCouponList>>(data);
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                // Only the first entry is copied out. If the list is empty, cancelCoupon keeps the
                // object the caller passed in, and that object's Code decides the result.
                if (respone.Data.CouponInfoList.Count > 0)
                {
                    cancelCoupon = respone.Data.CouponInfoList[0];
                }
                // Success needs both the outer Code and the first coupon's Code to be 1. When the
                // outer Code is 1, msg carries that coupon's Msg whether it succeeded or not.
                if (respone.Code == 1)
                {
                    if (cancelCoupon.Code == 1)
                    {
                        msg = cancelCoupon.Msg;
                        return true;
                    }
                    else
                    {
                        msg = cancelCoupon.Msg;
                        return false;
                    }
                }
                else
                {
                    msg = respone.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        #endregion

        #region -- 查询顾客可用券 --
        /// <summary>
        /// 根据会员查询可用优惠券
        /// </summary>
        /// <returns></returns>
        public static bool GetCanUseCouponByMallCardNo(P_MAOKU_CanUseCoupon req, ref R_MAOKU_CanUseCoupon data, ref string msg)
        {
            // Lists the coupons a member card can use, on the V2 path with the current static
            // credentials. The reply's Data is passed back unchanged.
            string sign = "";
            try
            {
                msg = "";
                LogHelper.Info("maoku", "GetCanUseCouponByMallCardNo", "发送数据：=" + JsonConvert.SerializeObject(req), "");
                string rspData = "";
                sign = Sign(JsonConvert.SerializeObject(req));
                Trans(apiUrl + "Coupon/v1/GetCanUse/ByMallCardNo/", JsonConvert.SerializeObject(req), sign, ref rspData);
                // An empty reply is its own failure case. A failed Trans leaves error text, not an
                // empty string, so that case reaches the parse below.
                if (string.IsNullOrEmpty(rspData))
                {
                    msg = "查可用猫酷券失败";
                    return false;
                }
                Response<R_MAOKU_CanUseCoupon> respone = JsonHelper.FromJson<Response<R_MAOKU_CanUseCoupon>>(rspData); ;
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                // data is assigned only on success; on failure the caller's object is left as
                // passed.
                if (respone.Code == 1)
                {
                    msg = "成功";
                    data = respone.Data;
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "GetCanUseCouponByMallCardNo", "msg=" + msg, "");
                    return false;
                }


            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }

        }
        #endregion

        #region -- 查询顾客可用券 --
        /// <summary>
        /// 根据会员查询可用优惠券(V2)
        /// </summary>
        /// <returns></returns>
        public static bool GetCanUseVouchersByUser(P_MAOKU_CanUseVouchers req, ref R_MAOKU_CanUseCoupon_trans data, ref string msg)
        {
            string sign = "";
            try
            {
                // Lists the vouchers a user can use and converts them to
                // R_MAOKU_CanUseCoupon_trans, whose amount fields are text. Unlike the other V2
                // methods here, it reloads the static credentials through InitClient2 first, so
                // outside test mode this call and every V2 call after it use the POSMAOKUCFG
                // values.
                MsgInfo msgInfo = null;
                if (!InitClient2(out msgInfo))
                {
                    msg = "初始化失败" + msgInfo.msg;
                    return false;
                }
                LogHelper.Info("maoku", "查询", "查到的数据22：=" + appID, "");
                msg = "";
                // A shop ID of "0" is sent as null. A null CrmShopID or McShopID throws on Equals
                // and ends in the catch.
                if (req.CrmShopID.Equals("0"))
                {
                    req.CrmShopID = null;
                }
                if (req.McShopID.Equals("0"))
                {
                    req.McShopID = null;
                }
                LogHelper.Info("maoku", "GetCanUseVouchersByUser", "发送数据：=" + JsonConvert.SerializeObject(req), "");
                string rspData = "";
                sign = Sign(JsonConvert.SerializeObject(req));
                Trans(apiUrl + "Custom/Coupon/v1/GetCanUseVouchers/ByUser", JsonConvert.SerializeObject(req), sign, ref rspData);
                if (string.IsNullOrEmpty(rspData))
                {
                    msg = "查可用猫酷券失败";
                    return false;
                }
                Response<R_MAOKU_CanUseCoupon> respone = JsonHelper.FromJson<Response<R_MAOKU_CanUseCoupon>>(rspData);
                // The converted result is built in a separate response object, and only its Data
                // is handed back.
                Response<R_MAOKU_CanUseCoupon_trans> response_data = new Response<R_MAOKU_CanUseCoupon_trans>();
                response_data.Data = new R_MAOKU_CanUseCoupon_trans();
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                // Conversion runs only when the reply's Count is positive, and then walks
                // CouponInfoList itself; the result's Count is recomputed from the converted list.
                // A reply with Count 3 and three list entries yields three converted coupons and
                // Count 3, while Count 0 yields an empty list with Count left at its default.
                if (respone.Data.Count > 0)
                {
                    for (int i = 0; i < respone.Data.CouponInfoList.Count; i++)
                    {
                        CanUseCouponInfo_resp canUseCouponInfo = new CanUseCouponInfo_resp();
                        // The four amount fields are turned into text with ToString; the other
                        // fields are copied as they are.
                        canUseCouponInfo.Deductible = respone.Data.CouponInfoList[i].Deductible.ToString();
                        canUseCouponInfo.SingleCosts = respone.Data.CouponInfoList[i].SingleCosts.ToString();
                        canUseCouponInfo.Subsidy = respone.Data.CouponInfoList[i].Subsidy.ToString();
                        canUseCouponInfo.ReduceMoney = respone.Data.CouponInfoList[i].ReduceMoney.ToString();
                        canUseCouponInfo.CouponID = respone.Data.CouponInfoList[i].CouponID;
                        canUseCouponInfo.CouponName = respone.Data.CouponInfoList[i].CouponName;
                        canUseCouponInfo.CouponRuleNo = respone.Data.CouponInfoList[i].CouponRuleNo;
                        canUseCouponInfo.CouponSubtitle = respone.Data.CouponInfoList[i].CouponSubtitle;
                        canUseCouponInfo.CouponType = respone.Data.CouponInfoList[i].CouponType;
                        canUseCouponInfo.EnableTime = respone.Data.CouponInfoList[i].EnableTime;
                        canUseCouponInfo.OverdueTime = respone.Data.CouponInfoList[i].OverdueTime;
                        canUseCouponInfo.VCode = respone.Data.CouponInfoList[i].VCode;
                        response_data.Data.CouponInfoList.Add(canUseCouponInfo);
                    }
                    response_data.Data.Count = response_data.Data.CouponInfoList.Count;
                }
                // The conversion above runs even when Code is not 1, but data is assigned only on
                // success.
                if (respone.Code == 1)
                {
                    msg = "成功";
                    data = response_data.Data;
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "GetCanUseVouchersByUser", "msg=" + msg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        #endregion

        #region -- 核券V2 --
        /// <summary>
        /// 核销优惠券
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool ProcessVoucher_V3(string VCode, int Verification, string McShopID, string CrmShopID, string DevShopID
            , string POSID, string TradeSerialNo, string OrderNo, string ThirdOperator, string guid, ref string msg, ref double amount)
        {
            // Uses a coupon through the V2 batch endpoint with the same parameter list as
            // ProcessVoucher, but runs no coupon check first. Refusing a used coupon is left to
            // the remote service, and amount is never written.
            string sign = "";
            try
            {
                if (VCode == null)
                {
                    msg = "VCode数据缺失";
                    return false;
                }
                if (Verification == 0)
                {
                    msg = "Verification数据缺失";
                    return false;
                }
                if (POSID == null)
                {
                    msg = "POSID 数据缺失";
                    return false;
                }
                if (TradeSerialNo == null)
                {
                    msg = "TradeSerialNo数据缺失";
                    return false;
                }
                if (guid == null)
                {
                    msg = "guid数据缺失";
                    return false;
                }
                Voucher2 voucher = new Voucher2();
                voucher.VCode = VCode;
                voucher.Verification = Verification;
                voucher.IsAllSuccess = true;
                BatchUseByVCodes_In useInfo = new BatchUseByVCodes_In();
                useInfo.VCode = VCode;
                voucher.UseInfoList.Add(useInfo);
                // As in ProcessVoucher_V2, only Verification 3 sends shop identity.
                if (voucher.Verification == 3)
                {
                    voucher.CrmShopID = CrmShopID == "" ? null : CrmShopID;
                    voucher.DevShopID = DevShopID == "" ? null : DevShopID;
                    long.TryParse(McShopID, out voucher.McShopID);
                }

                voucher.OrderNo = OrderNo == "" ? null : OrderNo;
                voucher.POSID = POSID == "" ? null : POSID;
                voucher.ThirdOperator = ThirdOperator == "" ? null : ThirdOperator;
                voucher.TradeSerialNo = TradeSerialNo == "" ? null : TradeSerialNo;
                LogHelper.Info("maoku", "ProcessVoucher_V2", "发送数据：=" + JsonConvert.SerializeObject(voucher), "");
                string data = "";
                sign = Sign(JsonConvert.SerializeObject(voucher));
                Trans(apiUrl + "Coupon/Code/v2/BatchUse/ByVCodes/Standard/", JsonConvert.SerializeObject(voucher), sign, ref data);
                Response<ProcessCouponInfo> respone = JsonHelper.FromJson<Response<ProcessCouponInfo>>(data);
                if (respone.Data == null)
                {
                    msg = respone.Message; return false;
                }
                // Success means Code 1 with a Data payload present; no amount is read from the
                // reply.
                if (respone.Code == 1)
                {
                    msg = "成功";
                    return true;
                }
                else
                {
                    msg = respone.Message;
                    LogHelper.Info("maoku", "ProcessVoucher", "msg=" + msg, "");
                    return false;
                }


            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
                LogHelper.Info("maoku", "ProcessVoucher", "msgex=" + msg, "");
                return false;
            }

        }
        #endregion

        #region -- 公共方法 --
        //证书校验
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the platform reported no SSL policy errors,
            // which is the same outcome as default validation.
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Posts a JSON body with the AppID, PublicKey, TimeStamp and Sign headers, and returns the
        /// trimmed response text through response. TimeStamp is read from the static field, so the
        /// caller must call Sign for this body first; the signed text and the header then share one
        /// timestamp.
        /// </summary>
        public static bool Trans(string url, string data, string sign, ref string response)
        {
            try
            {
                byte[] byteData = Encoding.UTF8.GetBytes(data);
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // ServerCertificateValidationCallback is process-wide, so this assignment
                    // applies to every later HTTPS request made through ServicePointManager, not
                    // only to this one.
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                WebRequest request = WebRequest.Create(new Uri(url));
                request.Headers.Add("AppID", appID);
                request.Headers.Add("PublicKey", publicKey);
                request.Headers.Add("TimeStamp", TimeStamp);
                request.Headers.Add("Sign", sign);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = byteData.Length;
                // Timeout is in milliseconds, so 100000 gives the request 100 seconds.
                request.Timeout = 100000;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }
                // An HTTP error status makes GetResponse throw a WebException, so error replies
                // come out through the catch as failure text, not as a returned body.
                StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream());

                string ret = sr.ReadToEnd().Trim();
                LogHelper.Info("maoku", "", "接收猫酷消息=" + ret, "");
                response = ret;
                return true;
            }
            catch (Exception ex)
            {
                // On failure, response holds a plain-text message rather than JSON, and the method
                // returns false.
                response = "访问失败：" + ex.Message;
                LogHelper.Info("maoku", "", "接收猫酷消息异常：" + response, "");
                return false;
            }
        }
        //签名规则：原文本拼接组成规则："{publicKey:XXXXXX,timeStamp:yyyyMMddHHmmss,data:" + data + ",privateKey:XXXXXX}"
        public static string Sign(string data)
        {
            // Stores the timestamp that Trans will send, as 14 digits running from year down to
            // second. It is the same value embedded in the signed text below.
            TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The body text is inserted verbatim between the key fields, so any change to how data
            // is serialized, even whitespace, changes the signature.
            string sign = "{publicKey:" + publicKey + ",timeStamp:" + TimeStamp + ",data:" + data + ",privateKey:" + privateKey + "}";
            // The signature is the middle 16 hex characters of the MD5 of the whole braced text.
            return MD5EncryptTo16(sign);
        }
        #endregion

        #region -- modular common --

        /// <summary>
        /// Request body for the V1 use call built by ProcessVoucher. McShopID is a long and stays 0
        /// unless Verification 3 supplies a parsable value.
        /// </summary>
        public class Voucher
        {
            //必传字段
            public string VCode;
            public int Verification;
            //非必传字段
            public long McShopID;
            public string CrmShopID;
            public string DevShopID;
            public string POSID;
            public string TradeSerialNo;
            public string OrderNo;
            public string ThirdOperator;
        }
        /// <summary>
        /// Request body for the V2 batch use call. UseInfoList is created with the object, so
        /// callers add entries without a null check.
        /// </summary>
        public class Voucher2
        {
            //必传字段
            public string VCode;
            public int Verification;
            //非必传字段
            public long McShopID;
            public string CrmShopID;
            public string DevShopID;
            public string POSID;
            public string TradeSerialNo;
            public string OrderNo;
            public string ThirdOperator;
            public bool IsAllSuccess;
            public List<BatchUseByVCodes_In> UseInfoList = new List<BatchUseByVCodes_In>();
        }

        /// <summary>
        /// One entry of the batch use list, naming a coupon code.
        /// </summary>
        public class BatchUseByVCodes_In
        {
            public string VCode;
        }


        /// <summary>
        /// Request body for the coupon check. McShopID is text here, unlike the long used in
        /// Voucher.
        /// </summary>
        public class VoucherInfo
        {
            //必传字段
            public string VCode;
            //非必传字段
            public string McShopID;
            public string CrmShopID;
            public string DevShopID;
        }

        /// <summary>
        /// Coupon data returned by the check endpoints. ProcessVoucher and ProcessVoucher_V2 read
        /// UseState to refuse used coupons and ReduceMoney for the amount they report.
        /// </summary>
        public class CouponInfo
        {
            //优惠券自动ID
            public Int64 CouponID;
            //优惠券名称
            public string CouponName;
            //优惠券规则编号
            public string CouponRuleNo;
            //优惠券副标题
            public string CouponSubtitle;
            //优惠券类型
            public int CouponType;
            //优惠券介绍
            public string CouponDesc;
            //优惠券规则说明
            public string PromotionInfo;
            //优惠券使用状态（1=已使用）
            public int UseState;
            //优惠券减免金额
            public double ReduceMoney;
        }

        /// <summary>
        /// Data type used to parse the use replies. The V2 use methods test only whether this Data
        /// is present, not its fields.
        /// </summary>
        public class ProcessCouponInfo
        {
            public int Verification;
            public string McShopID;
            public string CrmShopID;
            public string DevShopID;
            public string POSID;
            public string TradeSerialNo;
            public string OrderNo;
            public string ThirdOperator;
        }


        /// <summary>
        /// Envelope shared by the replies of the coupon and import calls. Every caller here treats
        /// Code 1 as success and passes Message back otherwise.
        /// </summary>
        public class Response<T>
        {
            /// <summary>
            /// 状态码
            /// </summary>
            public int Code;
            /// <summary>
            ///  消息体
            /// </summary>
            public string Message;

            /// <summary>
            /// 数据
            /// </summary>
            public T Data;
        }

        /// <summary>
        /// Request body for CancelUse. The list is created with the object and filled from
        /// ReturnCouponList.
        /// </summary>
        public class CancelCoupon
        {
            public List<ReturnCoupon> CouponInfoList = new List<ReturnCoupon>();
        }

        /// <summary>
        /// Reply data for the V1 CancelUse call; CancelVoucher does not read its entries.
        /// </summary>
        public class R_CancelCoupon
        {
            public List<RespReturnCoupon> CouponInfoList = new List<RespReturnCoupon>();
        }

        /// <summary>
        /// Per-coupon result in the V1 cancel reply. Its Code is text here, unlike the int Code in
        /// CancelUseCoupon.
        /// </summary>
        public class RespReturnCoupon
        {
            public string VCode;
            public bool IsSuccess;
            public string Code;
            public string Msg;
            public string TraceID;
        }

        /// <summary>
        /// Body of the import request. EventData holds the URL-encoded JSON of the sale data.
        /// </summary>
        public class ReqImportData
        {
            public int EventType;
            public string EventData;
        }

        public class SaleData
        {
            public DateTime time;
        }
        /// <summary>
        /// Reply data of the import call, carrying the transID that ImportData returns.
        /// </summary>
        public class RespImportData
        {
            public string transID;
        }
        /// <summary>
        /// Per-coupon result of the V2 CancelUse call. In CancelVoucher_V2, Code 1 here marks this
        /// coupon's return as successful.
        /// </summary>
        public class CancelUseCoupon
        {
            public string VCode;
            public bool IsSuccess;
            public int Code;
            public string Msg;
            public string TraceID;
            public string usedMoney;
        }
        public class CancelUseCouponList
        {
            public List<CancelUseCoupon> CouponInfoList = new List<CancelUseCoupon>();
        }

        /// <summary>
        /// Reply of the Inform endpoints, read without a Data payload.
        /// </summary>
        public class RespInform
        {
            public int Code;
            public string Message;
        }
        #endregion

        #endregion

    }
}
