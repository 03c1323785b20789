/*
 * Static data-access helpers for an order: they save and delete returned-coupon, pending-coupon
 * and lottery rows, update member points, the offline-upload queue, the pre-sale settlement date
 * and the CRM flag, and they read card discounts, parking text, member details and a whole order
 * for reopening. Each method builds parameterized SQL in a StringBuilder, runs it through DbHelper
 * and checks the affected-row or result count. A count mismatch is reported through msgInfo with
 * ErrorMsg.E2001, and a thrown exception with ErrorMsg.E1002, so callers test the bool or null
 * result and then read msgInfo. Methods that take an IDataProvider run on that provider. The
 * others call the DbHelper overloads without one, such as the WithTran variants. Failures return
 * at once, and rows already written by the same call are not removed here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using DataProvider;
using OrderService.Data;
using PlatformService.Data;
using PlatformService.Proc;
using static OrderService.Data.OrderCommReqAndRes;

namespace OrderService.Order {
    public partial class OrderDB {
        /// <summary>
        /// Inserts one ORDER_OFFERCOUPON row per returned coupon, plus one ORDER_OFFERCOUPON_BMQ
        /// row per code coupon it carries. An empty list writes nothing and returns true. A null
        /// list makes the foreach throw, which the catch turns into an E1002 result.
        /// </summary>
        public static bool SaveORDER_OfferBackCoupon(IDataProvider _dataProvider, int storeId, string orderNo, List<OfferBackCoupon> OfferBackCouponList, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                // inx is the row index within this order. Each code coupon is written with its
                // parent coupon's inx, which is how BMQ rows tie back to their ORDER_OFFERCOUPON
                // row. For example, the third coupon's row and all of its code coupons get INX 2.
                int inx = 0;
                foreach (OfferBackCoupon info in OfferBackCouponList) {
                    #region 退返券明细

                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,special_type,NOTE1,NOTE2)");
                    strSql.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2)");

                    // Money values are written as their ToString text. SPECIAL_TYPE, NOTE1 and
                    // NOTE2 are always empty strings on this path.
                    objInsert = new {
                        ORDERNO = orderNo,
                        INX = inx,
                        YE = info.balance.ToString(),
                        JE = info.offerMoney.ToString(),
                        TYPE = info.couponType,
                        NAME = info.couponTypeName,
                        VALIDDATE = info.validDate,
                        SPECIAL_TYPE = "",
                        NOTE1 = "",
                        NOTE2 = ""
                    };

                    result = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), objInsert);
                    // Each insert must report exactly one affected row. On the first mismatch the
                    // method stops, and coupons inserted earlier in the loop stay in the table.
                    if (result != 1) {
                        //保存失败
                        LogHelper.Error("退返券明细保存失败！orderNo=" + orderNo);
                        msgInfo = ErrorMsg.E2001("退返券明细保存", "保存失败！", "");
                        return false;
                    }
                    #endregion

                    #region 退返券编码券明细

                    strSql.Length = 0;

                    // A coupon with a null codeCoupons list simply gets no BMQ rows.
                    if (info.codeCoupons != null)
                    {

                        foreach (CodeCouponPayback codeCouponPayback in info.codeCoupons)
                        {

                            strSql.Length = 0;
                            strSql.Append("insert into ORDER_OFFERCOUPON_BMQ(ID,NAME,CODE,YE,TYPE,YXQ,ORDERNO,INX,NOTE1,NOTE2)");
                            strSql.Append("values (:ID,:NAME,:CODE,:YE,:TYPE,:YXQ,:ORDERNO,:INX,:NOTE1,:NOTE2)");

                            objInsert = new
                            {
                                ID = codeCouponPayback.codeCouponId,
                                NAME = codeCouponPayback.codeCouponName,
                                CODE = codeCouponPayback.couponCode,
                                YE = codeCouponPayback.balance,
                                TYPE = codeCouponPayback.couponType,
                                YXQ = codeCouponPayback.dateValid,
                                NOTE1 = codeCouponPayback.note1,
                                NOTE2 = codeCouponPayback.note2,
                                ORDERNO = orderNo,
                                INX = inx
                            };

                            result = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), objInsert);
                            if (result != 1)
                            {
                                //保存失败
                                LogHelper.Error("退返券编码券明细保存失败！orderNo=" + orderNo);
                                msgInfo = ErrorMsg.E2001("退返券编码券明细保存", "保存失败！", "");
                                return false;
                            }
                        }

                    }
                    #endregion

                    // The index advances only after the coupon and all its code coupons were
                    // saved, so indexes stay consecutive from 0.
                    inx++;
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("退返券明细保存", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the pending coupons of a sale in ORDER_OFFERCOUPON with TYPE 777.
        /// DeleteORDER_OfferCoupon uses that same value to remove only these rows.
        /// </summary>
        public static bool SaveORDER_WaitOfferCoupon(IDataProvider _dataProvider, int storeId, string orderNo, List<SaleMoneyLeftWhenPromCalc> WaitOfferCouponList, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                int inx = 0;

                foreach (SaleMoneyLeftWhenPromCalc info in WaitOfferCouponList) {
                    #region 待返券明细

                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE)");
                    // The INX column is computed in SQL as the order's current maximum INX plus
                    // one, or 1 when the order has no rows. Pending rows therefore append after
                    // any coupons already saved, rather than taking the loop counter. Example:
                    // existing INX 0 and 1 give the next pending row INX 2.
                    strSql.Append("values (:ORDERNO,(select " + DbUtils.GetNvl("NVL(MAX(INX),0)+1") + " FROM ORDER_OFFERCOUPON WHERE ORDERNO=:ORDERNO),:YE,:JE,:TYPE,:NAME,:VALIDDATE)");
                    // YE and JE both carry the sale money. VALIDDATE holds the rule name rather
                    // than a date.
                    objInsert = new {
                        ORDERNO = orderNo,
                        INX = inx,
                        YE = info.saleMoney.ToString(),
                        JE = info.saleMoney.ToString(),
                        TYPE = 777,
                        NAME = info.couponTypeName,
                        VALIDDATE = info.ruleName
                    };

                    result = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), objInsert);
                    if (result != 1) {
                        //保存失败
                        msgInfo = ErrorMsg.E2001("待返券明细保存", "保存失败！", "");
                        return false;
                    }
                    #endregion
                    inx++;
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("待返券明细保存", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes an order's coupon rows. type 777 limits the delete to pending-coupon rows and
        /// skips the code-coupon table. Any other type deletes all ORDER_OFFERCOUPON rows and then
        /// all ORDER_OFFERCOUPON_BMQ rows.
        /// </summary>
        public static bool DeleteORDER_OfferCoupon(IDataProvider _dataProvider, int storeId, string orderNo, out MsgInfo msgInfo, int type = 0) {
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object obj = null;
            try {
                #region 返券明细DELETE
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_OFFERCOUPON");
                strSql.Append(" where ORDERNO =:ORDERNO");

                if (type == 777) {
                    strSql.Append(" AND TYPE=:TYPE");
                }

                // TYPE is bound in every case but appears in the SQL only when type is 777.
                obj = new {
                    ORDERNO = orderNo,
                    TYPE = 777
                };
                int num = DbHelper.DeleteSql(_dataProvider, strSql.ToString(), obj);
                // Deleting zero rows counts as failure, so calling this for an order with no
                // coupon rows returns false.
                if (num <= 0) {
                    msgInfo = ErrorMsg.E2001("返券明细删除", "返券明细删除失败！", "");
                    return false;
                }
                #endregion

                #region //删除退返券编码券明细
                // The second delete also requires at least one row. When an order has coupon rows
                // but no code coupons, the ORDER_OFFERCOUPON rows are already gone and the method
                // still returns false.
                if (type != 777) {

                    strSql.Length = 0;
                    strSql.Append(" delete from ORDER_OFFERCOUPON_BMQ");
                    strSql.Append(" where ORDERNO =:ORDERNO");

                    obj = new {
                        ORDERNO = orderNo
                    };

                    num = DbHelper.DeleteSql(_dataProvider, strSql.ToString(), obj);
                    if (num <= 0) {
                        msgInfo = ErrorMsg.E2001("返券明细删除", "返券明细删除失败！", "");
                        return false;
                    }
                }

                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("返券明细删除", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one ORDER_LOTTO row per lottery entry, with INX counting from 0 in list order.
        /// The method stops at the first insert that does not affect exactly one row.
        /// </summary>
        public static bool SaveORDER_Lotto(IDataProvider _dataProvider, int storeId, string orderNo, List<LottoItem> LottonList, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                int inx = 0;
                foreach (LottoItem info in LottonList) {
                    #region 抽奖明细
                    strSql.Length = 0;
                    strSql.Append("insert into ORDER_LOTTO(ORDERNO,INX,CJSJ,CODE,ID,NAME)");
                    strSql.Append("values (:ORDERNO,:INX,:CJSJ,:CODE,:ID,:NAME)");
                    objInsert = new {
                        ORDERNO = orderNo,
                        INX = inx,
                        CJSJ = info.cjsj,
                        CODE = info.code,
                        ID = info.id,
                        NAME=info.name
                    };

                    result = DbHelper.InsertOrUpdateSql(_dataProvider, strSql.ToString(), objInsert);
                    if (result != 1) {
                       
                        msgInfo = ErrorMsg.E2001("抽奖明细保存", "保存失败！", "");
                        return false;
                    }
                    #endregion
                    inx++;
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("抽奖明细保存", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes all lottery rows of the order. As with the coupon delete, an order with no
        /// ORDER_LOTTO rows returns false.
        /// </summary>
        public static bool DeleteORDER_Lotto(IDataProvider _dataProvider, int storeId, string orderNo, out MsgInfo msgInfo) {
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            object obj = null;
            try {
                #region 抽奖信息DELETE
                strSql.Length = 0;
                strSql.Append(" delete from ORDER_LOTTO");
                strSql.Append(" where ORDERNO =:ORDERNO");
                obj = new {
                    ORDERNO = orderNo
                };
                int num = DbHelper.DeleteSql(_dataProvider, strSql.ToString(), obj);
                if (num <= 0) {
                    msgInfo = ErrorMsg.E2001("抽奖明细删除", "抽奖明细删除失败！", "");
                    return false;
                }
                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("抽奖明细删除", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the points earned by this sale (bcjf) and the accumulated total (ljjf) into
        /// ORDER_MEM. When upDataPosOrder is set, it first writes bcjf into POS_ORDER.JYJF. Both
        /// updates use the WithTran helper and must each touch exactly one row. If POS_ORDER fails,
        /// ORDER_MEM is not updated.
        /// </summary>
        public static bool UpdateMember(string orderNo, double bcjf, double ljjf, out MsgInfo msgInfo, bool upDataPosOrder = false) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                #region POS_ORDER积分

                if (upDataPosOrder) {
                    strSql.Length = 0;
                    strSql.Append(" update POS_ORDER set JYJF=:JYJF");
                    strSql.Append(" where ORDERNO =:ORDERNO ");

                    objInsert = new {
                        ORDERNO = orderNo,
                        JYJF = bcjf.ToString()
                    };

                    result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                    if (result != 1) {
                        msgInfo = ErrorMsg.E2001("会员积分信息更新", "更新失败！", "");
                        return false;
                    }
                }
                #endregion

                #region ORDER_MEM积分

                // Points are bound as their double ToString text, so 12.5 is written as "12.5".
                strSql.Length = 0;
                strSql.Append(" update ORDER_MEM set BCJF=:BCJF,LJJF=:LJJF ");
                strSql.Append(" where ORDERNO =:ORDERNO ");

                objInsert = new {
                    ORDERNO = orderNo,
                    BCJF = bcjf.ToString(),
                    LJJF = ljjf.ToString()
                };

                result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("会员积分信息更新", "更新失败！", "");
                    return false;
                }
                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("会员积分信息更新", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queues an order in POS_TJSC for later upload, but only when the isOffline app setting is
        /// "Y" in any letter case. A missing or other value makes the method a no-op that returns
        /// true.
        /// </summary>
        public static bool SavePos_TJSC(TicketInfo ticketInfo, IDataProvider dataProvider, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                string isOffline = System.Configuration.ConfigurationManager.AppSettings["isOffline"];

                if (string.IsNullOrEmpty(isOffline) || isOffline.ToUpper() != "Y") {
                    return true;
                }

                strSql.Length = 0;
                strSql.Append("select 1 from POS_TJSC");
                strSql.Append(" where ORDERNO =:ORDERNO");
                objInsert = new {
                    ORDERNO = ticketInfo.OrderNo
                };
                // An order that is already queued is left alone and reported as success, so
                // calling this twice never inserts a second row.
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), objInsert);
                if (dt != null && dt.Rows.Count > 0) {
                    return true;
                }

                strSql.Length = 0;
                strSql.Append("insert into POS_TJSC (ORDERNO,FDBH,SKTNO,JLBH,BJ,FSCS)");
                strSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:BJ,:FSCS)");
                // New queue rows start with BJ 0 and FSCS 0. UpdatePos_TJSC later changes BJ and
                // counts attempts in FSCS.
                objInsert = new {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    BJ = 0,
                    FSCS = 0
                };
                result = DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), objInsert, 0);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("订单脱机上传表保存", "保存失败！", "");
                    return false;

                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("订单脱机上传表保存", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Records the outcome of an upload attempt in POS_TJSC. Like SavePos_TJSC, it does nothing
        /// unless isOffline is "Y".
        /// </summary>
        public static bool UpdatePos_TJSC(int storeId, string orderNo, int bj, string msg, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                string isOffline = System.Configuration.ConfigurationManager.AppSettings["isOffline"];

                if (string.IsNullOrEmpty(isOffline) || isOffline.ToUpper() != "Y") {
                    return true;
                }
                strSql.Length = 0;
                strSql.Length = 0;

                strSql.Append(" update POS_TJSC set BJ=:BJ,MSG=:MSG");

                // FSCS is increased by one for every bj except 2, so a call with bj 2 changes the
                // status and message without counting an attempt.
                if (bj != 2) {
                    strSql.Append(" ,FSCS=(FSCS+1)");
                }
                strSql.Append(" where ORDERNO=:ORDERNO");
                // Rows whose BJ is already 1 are not touched. An update for such an order matches
                // zero rows and therefore returns false below.
                strSql.Append(" and BJ<>1");
                objInsert = new {
                    ORDERNO = orderNo,
                    BJ = bj,
                    MSG = msg
                };

                result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("订单脱机上传表更新", "更新失败！", "");
                    return false;
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("订单脱机上传表更新", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the settlement date JZRQ of a pre-sale order in POS_ORDER and also sets DDGN. DDGN
        /// is 4 by default and 0 whenever bj is non-empty.
        /// </summary>
        public static bool UpdataORDER_JZRQ_ForPreSale(string orderNo, string jzrq, out MsgInfo msgInfo, string oldjzrq = "", string bj = "") {
            msgInfo = null;

            int ddgn = 4;
            if (!string.IsNullOrEmpty(bj)) {
                ddgn = 0;
            }
            
            try {
                // Convert.ToDateTime throws on text it cannot parse, which the catch reports with
                // jzrq in the message. Only the date part is stored, so "2024-05-01 13:20" is
                // written as midnight of that day.
                DateTime dateTime = Convert.ToDateTime(jzrq);
                // An empty oldjzrq becomes DateTime.MinValue. It is bound as OLDYSJZRQ in every
                // case, but that column is written only when oldjzrq is non-empty and
                // CheckVersionBig("1.12") is true.
                DateTime olddateTime = string.IsNullOrEmpty(oldjzrq) ? DateTime.MinValue : Convert.ToDateTime(oldjzrq);
                StringBuilder strSql = new StringBuilder();
                object objInsert = null;
                #region POSORDER表更新
                strSql.Length = 0;
                strSql.Append(" update POS_ORDER set JZRQ=:JZRQ");
                strSql.Append(",DDGN = :DDGN");
                if (CommonUtils.CheckVersionBig("1.12"))
                {
                    if (!string.IsNullOrEmpty(oldjzrq))
                    {
                        strSql.Append(",OLDYSJZRQ=:OLDYSJZRQ");
                    }
                }
                
                strSql.Append(" where ORDERNO =:ORDERNO ");

                objInsert = new {
                    DDGN = ddgn,
                    ORDERNO = orderNo,
                    JZRQ = dateTime.Date,
                    OLDYSJZRQ = olddateTime.Date
                };
                int result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("UpdataORDER_JZRQ_ForPreSale", "订单信息更新错误！", "");
                    return false;
                }
                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("UpdataORDER_JZRQ_ForPreSale", " jzrq=" + jzrq, ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the card linked to an order and its discount rates. It returns null when no
        /// linked card row is found.
        /// </summary>
        public static GLKData GetOrderGLK(int storeId, string sktno, string orderNo, out CommonService.PubData.MsgInfo msgInfo) {
            msgInfo = null;
            GLKData glkData = null;
            StringBuilder strSql = new StringBuilder();
            try {
                string ProjectCode = "";
                // ProjectCode stays empty when sktno is empty. In that case the LANSAZO-only HTH
                // handling below never applies.
                if (!string.IsNullOrEmpty(sktno)) {
                    ProjectCode = VELLAVANProc.GetProjectCode(sktno, "105");//客户代码
                }

                object objSelect = new object();
                #region CRM服务器 消费会员卡券关联表查询

                // Joins the card table with its usage records for this order, where STATUS is 1. A
                // card whose FDBH is -1 matches any store. Rows come sorted by inx descending and
                // only the first one is used.
                strSql.Length = 0;
                strSql.Append("select A.KH,A.NAME,A.ZKXE_DB,A.ZKXE_LJ,A.THXE_DB,A.THXE_LJ,A.LJZKJE,A.LJTHJE");

                strSql.Append(" from SKTGLK A,GLK_SYJL B");
                strSql.Append(" WHERE A.KH=B.KH");
                strSql.Append(" AND B.STATUS=1");
                strSql.Append(" AND B.ORDERNO=:ORDERNO");
                strSql.Append(" AND (A.FDBH =:FDBH OR A.FDBH = -1)");
                strSql.Append(" order by inx desc");
                objSelect = new {
                    ORDERNO = orderNo,
                    FDBH = storeId
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), objSelect);
                if (dt != null && dt.Rows.Count > 0) {
                    glkData = new GLKData {
                        KH = DbUtils.GetString(dt.Rows[0]["KH"]),
                        NAME = DbUtils.GetString(dt.Rows[0]["NAME"]),
                        ZKXE_DB = DbUtils.GetMoney(dt.Rows[0]["ZKXE_DB"]),
                        ZKXE_LJ = DbUtils.GetMoney(dt.Rows[0]["ZKXE_LJ"]),
                        THXE_DB = DbUtils.GetMoney(dt.Rows[0]["THXE_DB"]),
                        THXE_LJ = DbUtils.GetMoney(dt.Rows[0]["THXE_LJ"]),
                        LJZKJE = DbUtils.GetMoney(dt.Rows[0]["LJZKJE"]),
                        LJTHJE = DbUtils.GetMoney(dt.Rows[0]["LJTHJE"])
                    };
                } else {
                    return glkData;
                }
                #endregion

                #region CRM服务器 消费会员卡券折扣率查询
                if (glkData != null) {

                    if (!string.IsNullOrEmpty(glkData.KH)) {

                        strSql.Length = 0;
                        strSql.Append("select A.DEPTID,A.SPFL,A.ZKL,B.BMDM");
                        // The HTH column is selected and read only for the LANSAZO project code.
                        // The select and the read below must stay under the same condition, or the
                        // column lookup will throw.
                        if (ProjectCode == CommonService.PubData.ProjectCode.LANSAZO.ToString()) {
                            strSql.Append(",A.HTH ");
                        }
                        strSql.Append(" from SKTGLK_ZKL A");
                        strSql.Append(" left join BM B on A.DEPTID=B.DEPTID");
                        strSql.Append(" WHERE A.KH=:KH");
                        // Rates are sorted by the text length of ZKL, longest first, and
                        // GLKZKLList keeps that order.
                        strSql.Append(" order by length(A.ZKL) desc");

                        objSelect = new {
                            KH = glkData.KH
                        };
                        dt = DbHelper.SelectAll(strSql.ToString(), objSelect);
                        if (dt != null && dt.Rows.Count > 0) {
                            for (int j = 0; j < dt.Rows.Count; j++) {
                                GLKData_ZKL zklinfo = new GLKData_ZKL();
                                zklinfo.ZKL = DbUtils.GetFloat(dt.Rows[j]["ZKL"]);
                                zklinfo.DEPTID = DbUtils.GetInt(dt.Rows[j]["DEPTID"]);
                                zklinfo.BMDM = DbUtils.GetString(dt.Rows[j]["BMDM"]);
                                zklinfo.SPFL = DbUtils.GetString(dt.Rows[j]["SPFL"]);
                                if (ProjectCode == CommonService.PubData.ProjectCode.LANSAZO.ToString()) {
                                    zklinfo.HTH = DbUtils.GetInt(dt.Rows[j]["HTH"]);
                                }
                                // SPFL "-1" in the table is turned into an empty string in the
                                // result.
                                if (zklinfo.SPFL == "-1") {
                                    zklinfo.SPFL = "";
                                }
                                glkData.GLKZKLList.Add(zklinfo);
                            }
                        }
                    }

                }
                #endregion

            } catch (Exception ex) {
                // An exception in the second query still returns the card data read so far, with
                // msgInfo set. The caller must check msgInfo as well as the result.
                msgInfo = ErrorMsg.E1002("GetOrderGLK", "", ex, TipsMsg.GetTipInfo("20001"));
                return glkData;
            }

            return glkData;
        }

        /// <summary>
        /// Builds parking text for a sale amount. For example, a matching rule with MC "A" and TIME
        /// 2 gives "A可停车2小时". Returns "" when the till configuration is missing, when no rule
        /// matches, or on an exception.
        /// </summary>
        public static string GetPark(string sktno, string fdbh, int totalMoney, out CommonService.PubData.MsgInfo msgInfo) {
            int result = -1;
            msgInfo = null;
            string Park = "";
            string mc = "";
            double durationHour = 0;
            VELLAVAN info = null;
            VELLAVANProc.GetVELLAVANInfo(sktno, fdbh, out info, out msgInfo);
            if (info == null) {
                msgInfo = ErrorMsg.E2001("未找到此订单款台配置");
                return "";
            }

            StringBuilder strSql = new StringBuilder();
            try {
                #region 查询门店信息
                strSql.Length = 0;
                object obj = new object();
                // Both bounds are exclusive. A total equal to a rule's MINJE or MAXJE does not
                // match that rule, and when several rules match only the first row is used.
                strSql.Append("SELECT MC,TIME FROM SFGZDEF A,SFGZDEFITEM B where  A.ID=B.ID AND MINJE<:JE AND :JE<MAXJE  AND A.FDBH=:FDBH");
                // The till's groupId is bound in every case but is used as a filter only when
                // CheckVersionBig("1.09") is true.
                if (CommonUtils.CheckVersionBig("1.09")) {
                    strSql.Append(" AND A.GROUPID=:GROUPID");
                }
                obj = new {
                    JE = CommonUtils.MoneyToString(totalMoney),
                    FDBH = fdbh,
                    GROUPID = info.groupId,
                };
                
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0) {
                    mc = DbUtils.GetString(dt.Rows[0]["MC"]);
                    durationHour = DbUtils.GetDouble(dt.Rows[0]["TIME"]);
                    Park = mc + "可停车" + durationHour + "小时";
                }
                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("GetPark", "", ex, "");
                return "";
            }

            return Park;
        }

        /// <summary>
        /// Moves delivery records from the original order and store to a new order and store. It
        /// succeeds only if exactly one POS_ORDER_DELIVERY row matches. On failure msgInfo stays
        /// null, and exceptions are only logged.
        /// </summary>
        public static bool moveDelivery(IDataProvider dataProvider, int storeId, string orderNo, int storeId_original, string orderNo_original, out CommonService.PubData.MsgInfo msgInfo) {
            msgInfo = null;
            bool rst = false;

            try {
                StringBuilder strSql = new StringBuilder();
                object objSelect = new object();

                string orderNoMove = "";

                strSql.Length = 0;
                strSql.Append("update POS_ORDER_DELIVERY set ORDERNO=:ORDERNO,FDBH=:FDBH");
                strSql.Append(" WHERE ORDERNO_ORIGINAL = :ORDERNO_ORIGINAL AND FDBH_ORIGINAL = :FDBH_ORIGINAL");

                objSelect = new {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                    ORDERNO_ORIGINAL = orderNo_original,
                    FDBH_ORIGINAL = storeId_original
                };

                if (DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), objSelect) != 1) {
                    return false;
                }

                rst = true;
            } catch (Exception ex) {
                LogHelper.Error("moveDelivery异常！", ex);
                rst = false;
            }
            return rst;
        }

        /// <summary>
        /// Reads the card number, card type and card type name of a member by HYID. vipId is an int
        /// and is concatenated straight into the SQL. No match leaves the defaults "", -1 and ""
        /// and still returns true. Only an exception returns false.
        /// </summary>
        public static bool getHYXX_SZCP(int vipId, out string vipNo, out int vipType, out string hykName) {

            vipNo = "";
            vipType = -1;
            hykName = "";

            StringBuilder strSql = new StringBuilder();
            object objSelect = new object();
            try {
                #region 数字券判断

                strSql.Length = 0;
                strSql.Append(" SELECT X.HYKTYPE,X.HYK_NO,F.HYKNAME FROM HYKDEF F,HYK_HYXX X WHERE  " +
                              "F.HYKTYPE=X.HYKTYPE AND X.HYID = " + vipId);

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), objSelect);
                if (dt != null && dt.Rows.Count > 0) {
                    vipNo = DbUtils.GetString(dt.Rows[0]["HYK_NO"]);
                    vipType = DbUtils.GetInt(dt.Rows[0]["HYKTYPE"]);
                    hykName = DbUtils.GetString(dt.Rows[0]["HYKNAME"]);
                }
                #endregion
            } catch (Exception ex) {
                LogHelper.Error("查找会员信息异常！", ex);
                return false;
            }
            return true;
        }

        #region 非会员小票绑定会员


        /// <summary>
        /// 查询ORDER_MEM_ADDCENT
        /// </summary>
        public static P_OnlineTicketBindVipid Query_ORDER_MEM_ADDCENT(int storeId, string orderNo, string sktno, string jlbh, out MsgInfo msgInfo) {
            // The lookup uses the order number when one is given, and otherwise the receipt number
            // together with the till number. Of the selected columns, only HYID and ORDERNO are
            // copied into the result, which is null when nothing matches.
            msgInfo = null;
            P_OnlineTicketBindVipid returnInfo = null;
            StringBuilder strSql = new StringBuilder();
            try {
                object objSelect = new object();
                strSql.Length = 0;
                strSql.Append("select ORDERNO,HYID,FDBH,SKTNO,JLBH,BINDTIME,DDLY,DDLX");
                strSql.Append(" from ORDER_MEM_ADDCENT");

                if (!string.IsNullOrEmpty(orderNo)) {
                    strSql.Append(" WHERE ORDERNO =:ORDERNO");
                } else {
                    strSql.Append(" WHERE JLBH =:JLBH");
                    strSql.Append(" AND SKTNO =:SKTNO");
                }
                objSelect = new {
                    ORDERNO = orderNo,
                    JLBH = jlbh,
                    SKTNO = sktno,
                    FDBH = storeId
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), objSelect);
                if (dt != null && dt.Rows.Count > 0) {
                    returnInfo = new P_OnlineTicketBindVipid {
                        vipId = DbUtils.GetString(dt.Rows[0]["HYID"]),
                        orderNo = DbUtils.GetString(dt.Rows[0]["ORDERNO"])
                    };
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("非会员小票绑定会员", "查询绑定明细", ex, TipsMsg.GetTipInfo("20001"));
                return returnInfo;
            }
            return returnInfo;
        }

        /// <summary>
        /// 保存ORDER_MEM_ADDCENT
        /// </summary>
        public static bool Save_ORDER_MEM_ADDCENT(P_OnlineTicketBindVipid ticketInfo, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                strSql.Length = 0;
                strSql.Append("insert into ORDER_MEM_ADDCENT (ORDERNO,HYID,FDBH,SKTNO,JLBH,BINDTIME,DDLY,DDLX)");
                strSql.Append(" values (:ORDERNO,:HYID,:FDBH,:SKTNO,:JLBH,:BINDTIME,:DDLY,:DDLX)");

                // bindTime is converted with DbUtils.GetDateTime before binding. The insert must
                // affect exactly one row.
                objInsert = new {
                    ORDERNO = ticketInfo.orderNo,
                    HYID = ticketInfo.vipId,
                    FDBH = ticketInfo.storeCode,
                    SKTNO = ticketInfo.sktno,
                    JLBH = ticketInfo.jlbh,
                    BINDTIME = DbUtils.GetDateTime(ticketInfo.bindTime),
                    DDLY = ticketInfo.ddly,
                    DDLX = ticketInfo.ddlx
                };

                result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("非会员小票绑定会员", "保存失败！", "");
                    return false;
                }
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("非会员小票绑定会员", "", ex, "");
                return false;
            }

            return true;
        }
        #endregion

        #region   CRM在线脱机

        /// <summary>
        /// Writes BJ into POS_ORDER.CRMONLINE for the order. The update must change exactly one
        /// row, otherwise the method returns false.
        /// </summary>
        public static bool UpdateTicketCrmOnline(int BJ, int storeId, string orderNo, out MsgInfo msgInfo) {
            msgInfo = null;
            int result = -1;
            StringBuilder strSql = new StringBuilder();
            object objInsert = new object();
            try {
                #region 更新订单crm标记
                strSql.Length = 0;
                strSql.Append(" update POS_ORDER set CRMONLINE=:CRMONLINE");
                strSql.Append(" where ORDERNO=:ORDERNO");
                objInsert = new {
                    ORDERNO = orderNo,
                    CRMONLINE = BJ
                };

                result = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objInsert);
                if (result != 1) {
                    msgInfo = ErrorMsg.E2001("更新订单crm标记", "更新失败！", "");
                    return false;
                }
                #endregion
            } catch (Exception ex) {
                msgInfo = ErrorMsg.E1002("订单脱机上传表更新", "", ex, "");
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Loads an order header with GetOrderInfo and then fills in its related data for
        /// reopening. It returns null when the header is missing or the till type does not fit.
        /// msgInfo is reassigned by every sub-query, so after a normal run it holds the last one's
        /// result.
        /// </summary>
        public static TicketInfo GetOrderInfoAllToOpenOrder(int storeId, string orderNo, string ddly, out CommonService.PubData.MsgInfo msgInfo, string status = "", int flag = 0, bool notQueryDetail = false, bool checkPlatformOrderStatus = false, int shopType = -1) {
            TicketInfo info = null;
            msgInfo = null;
            try {
                bool ifpickupOut = false;

                info = GetOrderInfo(storeId, orderNo, out msgInfo, status, ddly, flag);
                if (info == null) {
                    return info;
                }
                // shopType 1 accepts only duty-free orders (FreeTax_BJ 1) and shopType 2 only
                // non-duty-free ones. Any other shopType skips this check.
                if (shopType == 1 || shopType == 2) {
                    if (shopType == 1 && info.FreeTax_BJ != 1) {
                        msgInfo = ErrorMsg.E2001("此订单不是免税款台订单");
                        return null;
                    } else if (shopType == 2 && info.FreeTax_BJ == 1) {
                        msgInfo = ErrorMsg.E2001("此订单不是有税款台订单");
                        return null;
                    }


                }
                // For duty-free orders with Jylx 0, when the caller asks for it, the platform is
                // queried for this order number with status 50. A zero or negative totalNum sets
                // ReturnTax, any other count sets PickUpStatus, and a null response sets neither.
                if (info.FreeTax_BJ == 1 & checkPlatformOrderStatus && info.Jylx==0) {
                    PlatformOrderData.OrderPassenderStatusQueryReq request = new PlatformOrderData.OrderPassenderStatusQueryReq();
                    request.pickupnoList.Add(info.OrderNo);
                    request.status.Add(50);
                    string queryMsg;
                    PlatformOrderData.OrderPassenderStatusQueryRes response = PlatformProc.OrderPassengerStatusQuery(request, out queryMsg);
                    if (response != null) {
                        if (response.totalNum <= 0) {
                            int totalNum = response.totalNum;
                            ifpickupOut = true;
                            info.ReturnTax = true;
                        } else {
                            info.PickUpStatus = true;
                        }

                    }

                }
                if (!notQueryDetail) {
                    #region 原订单SKY信息
                    // SKYInfo must be loaded first, because its ShopID is passed to the goods
                    // query on the next step.
                    info.SKYInfo = GetOrderSKY(storeId, orderNo, out msgInfo, flag);
                    #endregion

                    #region 原订单商品信息
                    info.GoodsList = GetOrderGoodsList(storeId, orderNo, out msgInfo, flag, 1, false, info.SKYInfo.ShopID);
                    #endregion

                    #region 原订单付款信息
                    info.PayList = GetOrderPayList(storeId, orderNo, info.VellavanNo, out msgInfo, flag);
                    #endregion

                    #region 原订单营业员信息
                    info.SalerInfoList = GetOrderSalerList(storeId, orderNo, out msgInfo, flag, 0);
                    #endregion

                    #region 原订单会员信息
                    info.Vip = GetOrderMember(storeId, orderNo, flag);
                    #endregion

                    #region 原订单返券明细
                    info.OfferCouponList = GetOrderOfferCouponList(storeId, orderNo, info.VellavanNo, out msgInfo, flag);
                    #endregion

                    #region 原订单待返券明细
                    info.WaitOfferCouponList = GetOrderWaitOfferCouponList(storeId, orderNo, out msgInfo, flag);
                    #endregion

                    #region 原订单抽奖信息
                    info.LottosList = GetOrderLottosList(storeId, orderNo, out msgInfo, flag);
                    #endregion 

                    #region 原订单配送信息
                    // Delivery details are read only for DeliveryType 0, 1 or 2. The delivery list
                    // below is read in every case.
                    if (info.DeliveryType == 2 || info.DeliveryType == 0 || info.DeliveryType == 1) {
                        info.DeliveryInfo = GetOrderDelivery(storeId, orderNo, out msgInfo, flag);
                    }
                    #endregion

                    #region 原订单详细配送列表信息
                    info.DeliveryList = GetDELIVERYList(storeId, orderNo, out msgInfo, flag);
                    #endregion

                    #region 原订单商品票券信息
                    // StoreCode is parsed as an int here. A non-numeric code throws, and the catch
                    // turns that into a returned header with msgInfo set.
                    info.GoodsPamentDataList = GetGoodsPamentDataList(Int32.Parse(info.StoreCode), info.OrderNo, out msgInfo, -1);
                    #endregion

                   
                }
                
                //如果是免税订单 查询退税订单旅客信息
                if (info.FreeTax_BJ == 1) {
                    // Passenger data of duty-free orders is loaded even when notQueryDetail skips
                    // the other details.
                    info.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(storeId, orderNo, out msgInfo, flag);
                }
                
            } catch (Exception ex) {
                // On an exception the partly filled info is returned rather than null, and the
                // exception message is passed back in msgInfo.
                LogHelper.Error("订单" + orderNo + "订单查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单查询异常", ex.Message ?? "", "");
                return info;
            }

            return info;
        }
    }
}
