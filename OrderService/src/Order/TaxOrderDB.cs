/*
 * Reads and writes the passenger identity rows, duty-free allowance totals and several per-order
 * queue tables used in a tax-free sale. Every method is static and follows the same pattern: it
 * builds parameterised SQL in a StringBuilder and runs it through DbHelper. Identity rows sit in
 * POS_CERTIFICATEINFO, and several lookups fall back to SKTPOS_CERTIFICATEINFO when the first
 * table has no match. Writers either take the caller's IDataProvider and so join its transaction,
 * or call the WithTran helpers on their own. Every method catches any exception and reports
 * failure through its return value, and most also set an out MsgInfo built by ErrorMsg.
 */
using BaseService.Common;
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using OrderService.Common;
using OrderService.Data;
using static OrderService.Data.Tax_Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using DbType = CommonService.Utils.Db.DbType;
using OrderCommReqAndRes = OrderService.Data.OrderCommReqAndRes;
using R_IdentityBuyGoodsInfo = OrderService.Data.OrderCommReqAndRes.R_IdentityBuyGoodsInfo;

namespace OrderService.Order
{
    /// <summary>
    /// Holds no fields. Every method creates its own StringBuilder and anonymous parameter object,
    /// so calls share state only through the database tables named in the SQL.
    /// </summary>
    public class TaxOrderDB
    {
        /// <summary>
        /// 查找订单的客户身份明细数据(就地结补获取)
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static OrderIdentityInfo GetOrderCertificateInfo(int storeId, string orderNo, out MsgInfo msgInfo, int flag = 0)
        {
            // The result stays null unless a row is found. A miss and an exception both return
            // null with an E2001 message, and only the message text tells them apart.
            OrderIdentityInfo taxOrderIdentityInfo = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                // The SELECT list limits which columns the mapping below can read. If the mapping
                // reads a column that is not in this list, the DataTable indexer throws, the catch
                // runs, and the method returns null with the lookup-failure message.
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,THDD,PSFS,CFD,MDD,LDKAID,KSED");
                // The face-confirmation columns are only selected above version 1.12. Below that,
                // RZDBBJ and RZDBJT are not read, and the two fields keep empty defaults.
                if (CommonUtils.CheckVersionBig("1.12"))
                {
                    sbSql.Append(",RZDBBJ,RZDBJT");
                }
                // A flag of 1 reads SKTPOS_CERTIFICATEINFO. Any other value, including the default
                // 0, reads POS_CERTIFICATEINFO. Both tables must carry every column selected
                // above.
                if (flag == 1)
                {
                    sbSql.Append(" from SKTPOS_CERTIFICATEINFO");
                }
                else
                {
                    sbSql.Append(" from POS_CERTIFICATEINFO");
                }

                sbSql.Append(" where ORDERNO =:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                // Only the first row is mapped. The query has no ORDER BY, so if an order has
                // several identity rows, the database decides which one is first.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // CSRQ is read as a date and reformatted to yyyy-MM-dd. pickupType is set to 0
                    // whatever is stored. KSED goes through DbUtils.GetMoney, while the other
                    // numeric columns use GetInt.
                    taxOrderIdentityInfo = new OrderIdentityInfo
                    {
                        passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]),
                        nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]),
                        birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd"),
                        idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]),
                        idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]),
                        local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]),
                        flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]),
                        departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]),
                        departureCustomsId =  DbUtils.GetString(dtResult.Rows[0]["LDKAID"]),
                        leaveDate = DbUtils.GetString(dtResult.Rows[0]["LDSJ"]),
                        leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]),
                        boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]),
                        phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]),
                        permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]),
                        pickupType = 0,
                        pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]),
                        sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]),
                        xsxph = DbUtils.GetString(dtResult.Rows[0]["XSXPH"]),
                        isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]),
                        thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]),
                        deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]),
                        depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]),
                        arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]),
                        ksed = DbUtils.GetMoney(dtResult.Rows[0]["KSED"]),
                        idFaceConfirm = dtResult.Columns.Contains("RZDBBJ") ? DbUtils.GetInt(dtResult.Rows[0]["RZDBBJ"]) : 0,
                        idFaceConfirmid = dtResult.Columns.Contains("RZDBJT") ? DbUtils.GetString(dtResult.Rows[0]["RZDBJT"]) : "",
                    };
                }
                else
                {
                    // A missing row is reported as an error, not as an empty result, so callers
                    // that test only for null still get a message.
                    msgInfo = ErrorMsg.E2001("客户身份明细查询", "客户身份明细不存在!");
                    return taxOrderIdentityInfo;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the order number and then return the same null as a
                // miss. Only the message text differs.
                LogHelper.Error("订单" + orderNo + "客户身份明细查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单客户身份明细查找", "客户身份明细查找异常!");
                return taxOrderIdentityInfo;
            }
            return taxOrderIdentityInfo;
        }

        /// <summary>
        /// 查找订单的客户身份明细数据(免税小票查询获取)
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="idType">身份类型</param>
        /// <param name="idNo">身份证号</param>
        /// <param name="leaveDate">航班离岛时间</param>
        /// <param name="flightNo">航班号</param>
        /// <returns></returns>
        public static OrderIdentityInfo GetOrderCertificateInfo(int storeId, int idType, string idNo,
            string leaveDate, string flightNo, out MsgInfo msgInfo)
        {
            // Looks up identity by the exact trip key: ZJLX, ZJHM, LDSJ and HBH must all match.
            // Unlike the order-number overload, this one does not select CFD, MDD or KSED, so
            // depPort, arrPort and ksed keep their defaults in the result.
            OrderIdentityInfo taxOrderIdentityInfo = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,AIRCREW,THDD,PSFS,XSXPH,LDKAID");
                sbSql.Append(" from POS_CERTIFICATEINFO");
                // POS_CERTIFICATEINFO is searched first. The SKTPOS_CERTIFICATEINFO query below
                // runs only when this one returns no row.
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:LDSJ AND HBH=:HBH");

                param = new
                {
                    ZJLX = idType,
                    ZJHM = idNo,
                    LDSJ = leaveDate,
                    HBH = flightNo
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // Uses the same mapping as the order-number overload, minus the port and
                    // amount columns. departureCustomsId is read from LDKAID.
                    taxOrderIdentityInfo = new OrderIdentityInfo
                    {
                        passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]),
                        nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]),
                        birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd"),
                        idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]),
                        idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]),
                        local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]),
                        flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]),
                        departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]),
                        leaveDate = DbUtils.GetString(dtResult.Rows[0]["LDSJ"]),
                        leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]),
                        boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]),
                        phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]),
                        permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]),
                        pickupType = 0,
                        pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]),
                        sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]),
                        xsxph = DbUtils.GetString(dtResult.Rows[0]["XSXPH"]),
                        isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]),
                        thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]),
                        deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]),
                        departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]),
                    };
                }
                else
                {
                    // Falls back to SKTPOS_CERTIFICATEINFO with the same columns and parameters. A
                    // hit here returns exactly like a hit in the first table, so the caller cannot
                    // tell which table answered.
                    sbSql.Length = 0;
                    sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,AIRCREW,THDD,PSFS,XSXPH,LDKAID");
                    sbSql.Append(" from SKTPOS_CERTIFICATEINFO");
                    sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:LDSJ AND HBH=:HBH");

                    param = new
                    {
                        ZJLX = idType,
                        ZJHM = idNo,
                        LDSJ = leaveDate,
                        HBH = flightNo
                    };

                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        taxOrderIdentityInfo = new OrderIdentityInfo
                        {
                            passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]),
                            nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]),
                            birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd"),
                            idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]),
                            idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]),
                            local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]),
                            flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]),
                            departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]),
                            leaveDate = DbUtils.GetString(dtResult.Rows[0]["LDSJ"]),
                            leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]),
                            boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]),
                            phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]),
                            permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]),
                            pickupType = 0,
                            pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]),
                            sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]),
                            xsxph = DbUtils.GetString(dtResult.Rows[0]["XSXPH"]),
                            isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]),
                            thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]),
                            deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]),
                            departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]),
                        };
                    }
                    else
                    {
                        // The not-found message is set only when both tables miss.
                        msgInfo = ErrorMsg.E2001("客户身份明细查询", "客户身份明细不存在!");
                        return taxOrderIdentityInfo;
                    }
                }

            }
            catch (Exception ex)
            {
                // The log text has no order number because this lookup is keyed by the passenger's
                // trip, not by an order.
                LogHelper.Error("客户身份明细查找异常！", ex);
                msgInfo = ErrorMsg.E2001("订单客户身份明细查找", "客户身份明细查找异常!");
                return taxOrderIdentityInfo;
            }
            return taxOrderIdentityInfo;
        }

        /// <summary>
        /// 查找订单的客户最近的身份明细数据
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="info">客户身份明细</param>
        /// <returns></returns>
        public static bool GetOrderCertificateInfo(int storeId, OrderCommReqAndRes.R_OrderIdentityInfo info)
        {
            // Fills the caller's info object in place with the passenger's nearest upcoming trip
            // and returns whether one was found. No MsgInfo is produced, so failures show only as
            // false and in the log.
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                // A null info returns false before any SQL is built.
                if (info == null)
                {
                    return false;
                }
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                // This parse must succeed. A leaveDate that Convert.ToDateTime cannot read with
                // this format info throws, and the catch returns false.
                DateTime leaveDate = Convert.ToDateTime(info.leaveDate, dtFormat);

                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,THDD,PSFS,CFD,MDD,LDKAID");
                sbSql.Append(" from POS_CERTIFICATEINFO");
                // Matches ZJLX, ZJHM and LDTYPE with LDSJ at or after the current time, sorted
                // ascending, so row 0 is the soonest trip still ahead. Example: with trips stored
                // for tomorrow and next week, tomorrow's row is used.
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDTYPE=:LDTYPE");
                sbSql.Append(" AND LDSJ >=:LDSJ");
                sbSql.Append(" order by LDSJ ");
                // LDSJ is bound to the current clock, not to the caller's leaveDate, so trips
                // already in the past are never returned.
                param = new
                {
                    ZJLX = info.idType,
                    ZJHM = info.idNo,
                    LDTYPE = info.leaveType,
                    LDSJ = DateTime.Now,
                };
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    //取最近的身份明细数据并返回
                    info.passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]);
                    info.nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]);
                    info.birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd");
                    info.idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]);
                    info.idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]);
                    info.local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]);
                    info.flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]);
                    info.departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]);
                    // leaveDate is written back from the stored LDSJ in yyyy-MM-dd HH:mm:ss form,
                    // replacing the value the caller passed in.
                    info.leaveDate = DbUtils.GetDateTime(dtResult.Rows[0]["LDSJ"]).ToString("yyyy-MM-dd HH:mm:ss");
                    info.leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]);
                    info.boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    info.permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    // pickupType is left as the caller set it on this path. The SKTPOS fallback
                    // below resets it to 0.
                    info.pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]);
                    info.sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]);
                    info.isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]);
                    info.thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]);
                    info.deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]);
                    info.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                    info.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                    info.departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]);
                    return true;
                }

                // Falls back to SKTPOS_CERTIFICATEINFO. Here LDSJ must be strictly later than now,
                // while the first query also accepts a trip at exactly the current instant.
                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,THDD,PSFS,CFD,MDD,LDKAID");
                sbSql.Append(" from SKTPOS_CERTIFICATEINFO");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDTYPE=:LDTYPE");
                sbSql.Append(" AND LDSJ>:LDSJ ");
                sbSql.Append(" order by LDSJ");
                param = new
                {
                    ZJLX = info.idType,
                    ZJHM = info.idNo,
                    LDSJ = DateTime.Now,
                    LDTYPE = info.leaveType,
                };
                dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    //取最近的身份明细数据并返回
                    info.passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]);
                    info.nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]);
                    info.birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd");
                    info.idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]);
                    info.idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]);
                    info.local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]);
                    info.flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]);
                    info.departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]);
                    info.leaveDate = DbUtils.GetDateTime(dtResult.Rows[0]["LDSJ"]).ToString("yyyy-MM-dd HH:mm:ss");
                    info.leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]);
                    info.boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    info.permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]);
                    info.pickupType = 0;
                    info.pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]);
                    info.sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]);
                    info.isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]);
                    info.thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]);
                    info.deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]);
                    info.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                    info.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                    info.departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]);
                    return true;
                }
                else
                {
                    // When neither table has a row, info keeps the values the caller passed in and
                    // false is returned.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad leaveDate, is logged and becomes false.
                LogHelper.Error("客户身份明细查找异常！", ex);
                return false;
            }
        }
        /// <summary>
        /// 查找订单的客户最近的身份明细数据
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="info">客户身份明细</param>
        /// <returns></returns>
        public static bool QueryOrderCertificateInfo(int storeId, OrderCommReqAndRes.P_OrderIdentityInfo info)
        {
            // Runs the same nearest-upcoming-trip search as the overload above, but keyed on the
            // phone number SJHM. ID number, ID type and leave type are added as filters only when
            // they are supplied.
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                if (info == null)
                {
                    return false;
                }
                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,THDD,PSFS,CFD,MDD,LDKAID");
                sbSql.Append(" from POS_CERTIFICATEINFO");
                sbSql.Append(" where SJHM =:SJHM ");
                // An empty or null idNo drops the ZJHM filter, and an idType or leaveType of 0 or
                // below drops its filter. Example: phone set, idNo empty, idType 1 and leaveType 0
                // filter on SJHM and ZJLX, plus the LDSJ bound.
                if (!string.IsNullOrEmpty(info.idNo))
                {
                    sbSql.Append(" AND ZJHM=:ZJHM");
                }
                if (info.idType > 0)
                {
                    sbSql.Append(" AND ZJLX=:ZJLX");
                }
                if (info.leaveType > 0)
                {
                    sbSql.Append(" AND LDTYPE=:LDTYPE");
                }
                sbSql.Append(" AND LDSJ >=:LDSJ");
                sbSql.Append(" order by LDSJ ");
                param = new
                {
                    SJHM = info.phone,
                    ZJLX = info.idType,
                    ZJHM = info.idNo,
                    LDTYPE = info.leaveType,
                    LDSJ = DateTime.Now,
                };
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                // Because LDSJ is sorted ascending, row 0 is the soonest upcoming trip. Its values
                // overwrite every lookup field the caller supplied, including phone, idNo and
                // idType.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    //取最近的身份明细数据并返回
                    info.passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]);
                    info.nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]);
                    info.birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd");
                    info.idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]);
                    info.idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]);
                    info.local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]);
                    info.flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]);
                    info.departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]);
                    info.leaveDate = DbUtils.GetDateTime(dtResult.Rows[0]["LDSJ"]).ToString("yyyy-MM-dd HH:mm:ss");
                    info.leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]);
                    info.boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    info.permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    info.pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]);
                    info.sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]);
                    info.isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]);
                    info.thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]);
                    info.deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]);
                    info.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                    info.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                    info.departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]);
                    return true;
                }

                // Falls back to SKTPOS_CERTIFICATEINFO with the same optional filters. Unlike the
                // previous overload's fallback, this one also accepts LDSJ equal to now.
                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,THDD,PSFS,CFD,MDD,LDKAID");
                sbSql.Append(" from SKTPOS_CERTIFICATEINFO");
                sbSql.Append(" where SJHM =:SJHM ");
                if (!string.IsNullOrEmpty(info.idNo))
                {
                    sbSql.Append(" AND ZJHM=:ZJHM");
                }
                if (info.idType > 0)
                {
                    sbSql.Append(" AND ZJLX=:ZJLX");
                }
                if (info.leaveType > 0)
                {
                    sbSql.Append(" AND LDTYPE=:LDTYPE");
                }
                sbSql.Append(" AND LDSJ >=:LDSJ");
                sbSql.Append(" order by LDSJ ");
                param = new
                {
                    SJHM = info.phone,
                    ZJLX = info.idType,
                    ZJHM = info.idNo,
                    LDSJ = DateTime.Now,
                    LDTYPE = info.leaveType,
                };
                dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    //取最近的身份明细数据并返回
                    info.passengerName = DbUtils.GetString(dtResult.Rows[0]["LKXM"]);
                    info.nationality = DbUtils.GetString(dtResult.Rows[0]["GJ"]);
                    info.birthday = DbUtils.GetDate(dtResult.Rows[0]["CSRQ"]).ToString("yyyy-MM-dd");
                    info.idType = DbUtils.GetInt(dtResult.Rows[0]["ZJLX"]);
                    info.idNo = DbUtils.GetString(dtResult.Rows[0]["ZJHM"]);
                    info.local = DbUtils.GetString(dtResult.Rows[0]["FZJG"]);
                    info.flightNo = DbUtils.GetString(dtResult.Rows[0]["HBH"]);
                    info.departureCustoms = DbUtils.GetString(dtResult.Rows[0]["LDKA"]);
                    info.leaveDate = DbUtils.GetDateTime(dtResult.Rows[0]["LDSJ"]).ToString("yyyy-MM-dd HH:mm:ss");
                    info.leaveType = DbUtils.GetInt(dtResult.Rows[0]["LDTYPE"]);
                    info.boardingPassInfo = DbUtils.GetString(dtResult.Rows[0]["DJPXX"]);
                    info.phone = DbUtils.GetString(dtResult.Rows[0]["SJHM"]);
                    info.permitplace = DbUtils.GetString(dtResult.Rows[0]["ZJQFD"]);
                    // pickupType is reset to 0 only on this fallback path.
                    info.pickupType = 0;
                    info.pickupNo = DbUtils.GetString(dtResult.Rows[0]["THDH"]);
                    info.sortNo = DbUtils.GetString(dtResult.Rows[0]["FHDH"]);
                    info.isAircrew = DbUtils.GetInt(dtResult.Rows[0]["AIRCREW"]);
                    info.thdd = DbUtils.GetString(dtResult.Rows[0]["THDD"]);
                    info.deliveryType = DbUtils.GetInt(dtResult.Rows[0]["PSFS"]);
                    info.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                    info.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                    info.departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["LDKAID"]);
                    return true;
                }
                else
                {
                    info = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A caught exception returns false after logging. info may already be partly
                // overwritten if the failure happened while the row was being mapped.
                LogHelper.Error("客户身份明细查找异常！", ex);
                info = null;
                return false;
            }
        }
        /// <summary>
        /// 更新订单顾客身份证对应的最近行程明细数额度
        /// </summary>
        /// <param name="idType">证件类型</param>
        /// <param name="idNo">证件号码</param>
        /// <param name="jsed">结算额度, （例如结算额度2500元的值传2500， 别传250000）</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static bool UpdateOrderCertificateInfoJSED(string orderno, int idType, string idNo, int jsed, out MsgInfo msgInfo)
        {
            // Writes JSED on the identity row of one order. ZJLX and ZJHM must also match, so if
            // the ID does not match the row is left untouched and false is returned.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {

                sbSql.Length = 0;
                sbSql.Append(" update POS_CERTIFICATEINFO set JSED=:JSED");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND ORDERNO=:ORDERNO");

                // jsed is converted by CommonUtils.MoneyToString before it is bound.
                param = new
                {
                    JSED = CommonUtils.MoneyToString(jsed),
                    ZJLX = idType,
                    ZJHM = idNo,
                    ORDERNO = orderno
                };

                // Runs through InsertOrUpdateSqlWithTran, so this update cannot join a caller's
                // IDataProvider.
                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                // Only zero affected rows counts as failure. If several rows share the order
                // number and ID, they are all updated and true is returned.
                if (count == 0)
                {
                    msgInfo = ErrorMsg.E2001("UpdateOrderCertificateInfoJSED", "顾客交易结束，额度更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客交易结束，额度更新异常！", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查账门店某个免税商品类型的信息
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="type">类型</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static OrderCommReqAndRes.R_IdentityBuyGoodsInfo GetTaxGoodsLimitInfo(int storeId, string type, out MsgInfo msgInfo)
        {
            // Returns the XGSL and XGZL limits of one category as strings. An unknown category
            // gives null with E2002, and an exception gives null with E2001.
            OrderCommReqAndRes.R_IdentityBuyGoodsInfo orderIdentityInfo = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                // The rows are filtered by the type argument, so the row of MSSPLB for that
                // category is returned.
                sbSql.Append("select MS_SPLB,MS_LBMC,XGSL,XGZL from MSSPLB ");
                sbSql.Append(" where MS_SPLB=:MS_SPLB");
                param = new
                {
                    MS_SPLB = type
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // XGSL and XGZL are read as doubles and turned into text with ToString, which
                    // uses the current culture's number format.
                    orderIdentityInfo = new OrderCommReqAndRes.R_IdentityBuyGoodsInfo
                    {
                        goodsType = DbUtils.GetString(dtResult.Rows[0]["MS_SPLB"]),
                        goodsTypeName = DbUtils.GetString(dtResult.Rows[0]["MS_LBMC"]),
                        limitCount = DbUtils.GetDouble(dtResult.Rows[0]["XGSL"]).ToString(),
                        limitWeight = DbUtils.GetDouble(dtResult.Rows[0]["XGZL"]).ToString(),
                    };
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("没有查找免税商品的分类信息", "");
                    return orderIdentityInfo;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("没有查到此免税商品的分类信息！", ex);
                msgInfo = ErrorMsg.E2001("查找免税商品的分类信息", "查询异常！");
                return orderIdentityInfo;
            }
            return orderIdentityInfo;
        }
        /// <summary>
        /// 查账门店所有免税商品类型的信息
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static List<OrderCommReqAndRes.R_IdentityBuyGoodsInfo> GetTaxGoodsLimitInfo(int storeId, out MsgInfo msgInfo)
        {
            // Uses the same mapping as the single-category overload, but for every MSSPLB row. An
            // empty table gives null with E2002, not an empty list.
            List<OrderCommReqAndRes.R_IdentityBuyGoodsInfo> goodslist = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select MS_SPLB,MS_LBMC,XGSL,XGZL from MSSPLB ");

                // param is a bare object with no properties, because this statement has no
                // placeholders.
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    goodslist = new List<OrderCommReqAndRes.R_IdentityBuyGoodsInfo>();
                    // Creates one item per row, in the order the database returns them. No sort is
                    // applied.
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        OrderCommReqAndRes.R_IdentityBuyGoodsInfo orderIdentityInfo = new OrderCommReqAndRes.R_IdentityBuyGoodsInfo
                        {
                            goodsType = DbUtils.GetString(dtResult.Rows[i]["MS_SPLB"]),
                            goodsTypeName = DbUtils.GetString(dtResult.Rows[i]["MS_LBMC"]),
                            limitCount = DbUtils.GetDouble(dtResult.Rows[i]["XGSL"]).ToString(),
                            limitWeight = DbUtils.GetDouble(dtResult.Rows[i]["XGZL"]).ToString(),
                        };
                        goodslist.Add(orderIdentityInfo);
                    }

                }
                else
                {
                    msgInfo = ErrorMsg.E2002("没有查找免税商品的分类信息", "");
                    return goodslist;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("没有查到此免税商品的分类信息！", ex);
                msgInfo = ErrorMsg.E2001("查找免税商品的分类信息", "查询异常！");
                return goodslist;
            }
            return goodslist;
        }
        /// <summary>
        /// 保存订单的客户身份明细数据
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="orderIdentityInfo">订单客户身份明细数据</param>
        /// <param name="msgInfo">错误提示信息</param>
        /// <returns></returns>
        public static bool SaveORDER_CertificateInfo(IDataProvider _dataProvider, int storeId, string orderNo, string ddly,
            OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Inserts the identity row for one order on the caller's provider. For three delivery
            // types it then sets POS_ORDER.DELIVERYTYPE on the same provider. Before writing, it
            // loads the order and its counter to build the XSXPH number and looks up a FREETAX
            // config to fill THDD.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                // Both dates must parse before anything is read or written: leaveDate through
                // Convert.ToDateTime, and birthday strictly as yyyy-MM-dd. A birthday written with
                // slashes throws, and the catch returns false with E1002.
                DateTimeFormatInfo dtFormat = new System.Globalization.DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                DateTime leaveDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dtFormat);
                DateTime birthday = DateTime.ParseExact(orderIdentityInfo.birthday, "yyyy-MM-dd", CultureInfo.CurrentCulture);

                // The order must already exist, because its VellavanNo and StoreCode drive the
                // counter lookup and the XSXPH number. GetOrderInfo also overwrites msgInfo.
                OrderService.Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(storeId, orderNo, out msgInfo, "", "", 0, "", "");
                if(ticketInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到订单");
                    return false;
                }
                VELLAVAN sktinfo;

                // The counter record supplies msdbh, the first part of XSXPH. Without it, nothing
                // is written.
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out sktinfo, out msgInfo, 0);
                if(sktinfo == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }

                string remark = "";
                ConfigData.FREETAX_ConfigInfo lDKACck = null;
                // The FREETAX config with code 903 is looked up by departureCustomsId when that is
                // set, and by the departureCustoms name otherwise. A miss is not an error and
                // leaves remark empty. msgInfo can still hold whatever GetConfig_FREETAX set, even
                // if the method later returns true.
                if (string.IsNullOrEmpty(orderIdentityInfo.departureCustomsId))
                {
                    lDKACck = CommonProcTax.GetConfig_FREETAX(storeId.ToString(), "", 903, orderIdentityInfo.departureCustoms, out msgInfo);
                }
                else
                {
                    lDKACck = CommonProcTax.GetConfig_FREETAX(storeId.ToString(), orderIdentityInfo.departureCustomsId, 903, "", out msgInfo);
                }
                if (lDKACck != null)
                {
                    remark = lDKACck.content1;
                }

                // yblx is "0" only when ddly is exactly "0". Any other ddly, including null, gives
                // "1".
                string yblx = "0"; //其他类型
                if (ddly != "0")
                {
                    yblx = "1";  //POS面对面
                }
                // XSXPH is a plain concatenation: msdbh, yblx, yyMMdd, the counter number and
                // HHmmss. Example: msdbh S01, ddly 2 and counter 005 give S01, then 1, then six
                // date digits, then 005, then six time digits.
                string xsxph = sktinfo.msdbh + yblx + DateTime.Now.ToString("yyMMdd") + ticketInfo.VellavanNo + DateTime.Now.ToString("HHmmss");
                sbSql.Length = 0;
                // The column list and the VALUES list are built in step. Each adds the
                // face-confirmation pair through its own CheckVersionBig call, so both calls must
                // agree or the column and value counts differ.
                sbSql.Append("insert into POS_CERTIFICATEINFO(ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,LDTYPE,THDH,FHDH,XSXPH,AIRCREW,SJ,THDD,PSFS,CFD,MDD,LDKAID,KSED");
                if (CommonUtils.CheckVersionBig("1.12"))
                {
                    sbSql.Append(",RZDBBJ,RZDBJT");
                }
                sbSql.Append(")");
                sbSql.Append(" values (:ORDERNO,:LKXM,:GJ,:CSRQ,:ZJLX,:ZJHM,:FZJG,:HBH,:LDKA,:LDSJ,:DJPXX,:SJHM,:BJ_SSSFZ,:BJ_SSDJP,:PTDWXSBJ,:YZJHM,:ZJQFD,:LDTYPE,:THDH,:FHDH,:XSXPH,:AIRCREW,:SJ,:THDD,:PSFS,:CFD,:MDD,:LDKAID,:KSED");
                if (CommonUtils.CheckVersionBig("1.12"))
                {
                    sbSql.Append(",:RZDBBJ,:RZDBJT");
                }
                sbSql.Append(")");
                // RZDBBJ and RZDBJT are always in the parameter object, even when the SQL has no
                // placeholders for them. PTDWXSBJ is fixed at 1, SJ takes the current time, and
                // THDD takes the config remark rather than a caller value.
                param = new
                {
                    ORDERNO = orderNo,
                    LKXM = orderIdentityInfo.passengerName,
                    GJ = orderIdentityInfo.nationality,
                    CSRQ = birthday,
                    ZJLX = orderIdentityInfo.idType, 
                    ZJHM = orderIdentityInfo.idNo, 
                    FZJG = orderIdentityInfo.local,
                    HBH = orderIdentityInfo.flightNo,
                    LDKA = orderIdentityInfo.departureCustoms,
                    LDSJ = leaveDate,
                    DJPXX = orderIdentityInfo.boardingPassInfo,
                    SJHM = orderIdentityInfo.phone,
                    BJ_SSSFZ = orderIdentityInfo.inputIdNoType,
                    BJ_SSDJP = orderIdentityInfo.inputboardingPassType,
                    PTDWXSBJ = 1,
                    YZJHM = "",
                    ZJQFD = orderIdentityInfo.permitplace,
                    LDTYPE = orderIdentityInfo.leaveType,
                    THDH = orderIdentityInfo.pickupNo,
                    FHDH = orderIdentityInfo.sortNo,
                    XSXPH = xsxph,
                    AIRCREW = orderIdentityInfo.isAircrew,
                    SJ = DateTime.Now,
                    THDD = remark,
                    PSFS = orderIdentityInfo.deliveryType,
                    CFD = orderIdentityInfo.depPort,
                    MDD = orderIdentityInfo.arrPort,
                    LDKAID = orderIdentityInfo.departureCustomsId,
                    KSED = orderIdentityInfo.taxedMoney,
                    RZDBBJ = orderIdentityInfo.idFaceConfirm,
                    RZDBJT = orderIdentityInfo.idFaceConfirmid,
                };
                // Success requires exactly one inserted row.
                count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("客户身份明细保存", "保存失败！");
                    return false;
                }

                //免税店送货方式直接写入POS订单表，指定送达类型
                int deliveryType = -2;
                // Maps the passenger's deliveryType to POS_ORDER.DELIVERYTYPE: 0 becomes -1, 1
                // becomes 2, and 11 stays 11. Any other value keeps the -2 marker and POS_ORDER is
                // not touched. Example: deliveryType 1 writes DELIVERYTYPE 2.
                if (orderIdentityInfo.deliveryType == 0)
                {
                    deliveryType = -1;  //机上提取
                }
                else if (orderIdentityInfo.deliveryType == 1)
                {
                    deliveryType = 2; //登机口
                }
                else if (orderIdentityInfo.deliveryType == 11) //行李提取
                {
                    deliveryType = 11; //行李提取
                }
                if (deliveryType != -2)
                {
                    sbSql.Length = 0;
                    sbSql.Append(" update POS_ORDER set DELIVERYTYPE=:DELIVERYTYPE");
                    sbSql.Append(" where ORDERNO =:ORDERNO");
                    param = new
                    {
                        ORDERNO = orderNo,
                        DELIVERYTYPE = deliveryType,
                    };
                    // This update runs on the same _dataProvider as the insert. If it returns
                    // false, the inserted identity row is still in the caller's transaction, and
                    // the caller must commit or roll it back.
                    count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                    if (count != 1)
                    {
                        msgInfo = ErrorMsg.E2001("客户身份明细保存", "保存失败！");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("客户身份明细保存", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 删除订单的客户身份明细数据
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="msgInfo">错误提示信息</param>
        /// <returns></returns>
        public static bool DeleteORDER_CertificateInfo(IDataProvider _dataProvider, int storeId, string orderNo, out MsgInfo msgInfo)
        {
            // Deletes every identity row of the order on the caller's provider. Zero deleted rows
            // counts as failure, so a caller that deletes before re-saving gets false when no row
            // existed yet.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = null;
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" delete from POS_CERTIFICATEINFO");
                sbSql.Append(" where ORDERNO =:ORDERNO");

                param = new
                {
                    ORDERNO = orderNo
                };

                int count = DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), param);
                if (count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("客户身份明细删除", "明细删除失败！");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("客户身份明细删除", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 更新最新订单的客户身份明细数据
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="orderIdentityInfo">订单客户身份明细数据</param>
        /// <param name="msgInfo">错误提示信息</param>
        /// <returns></returns>
        public static bool UpdateORDER_CertificateInfo(IDataProvider _dataProvider, int storeId, string orderNo,
            OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, string OldleaveDate,string oldFlightNo,string ddly, out MsgInfo msgInfo, string xsxph = "")
        {
            // Rewrites trip fields of the identity rows in both POS_CERTIFICATEINFO and
            // SKTPOS_CERTIFICATEINFO on the caller's provider. Rows are chosen by order number, or
            // by the old trip key (ZJLX, ZJHM, OldleaveDate, oldFlightNo) when orderNo is empty.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                // leaveDate is the new trip time and leaveDate2 is the old one used to find rows.
                // Both start at the current time and are replaced only on the paths that need
                // them.
                DateTime leaveDate = DateTime.Now;
                DateTime leaveDate2 = DateTime.Now;

                string yblx = ""; //其他类型
                string fdbh = "";
                string vellavan = "";
                bool hasXsxph = !string.IsNullOrEmpty(xsxph);
                // With an empty xsxph, the flight, time, pickup and sort number are rewritten and
                // a new XSXPH is built. With one supplied, only XSXPH is set, and the new leave
                // time stays DateTime.Now, unused.
                if (string.IsNullOrEmpty(xsxph))
                {
                    // On the rebuild path, the order and its counter are loaded to get the XSXPH
                    // prefix. A missing counter returns false before any update runs.
                    OrderService.Data.TicketInfo ticketInfo = OrderDB.GetOrderInfo(storeId, orderNo, out msgInfo, "", "", 0, "", "");
                    VELLAVAN sktinfo;

                    VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out sktinfo, out msgInfo, 0);
                    if (sktinfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("没有查到款台配置");
                        return false;
                    }
                    fdbh = sktinfo.msdbh;
                    vellavan = ticketInfo.VellavanNo;
                    // Both leaveDate and OldleaveDate must parse on this path. A bad value throws,
                    // and the catch returns false with E1002.
                    leaveDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dtFormat);
                    leaveDate2 = Convert.ToDateTime(OldleaveDate, dtFormat);
                }
                else if (string.IsNullOrEmpty(orderNo))
                {
                    // When an xsxph is supplied and orderNo is empty, only the old leave time is
                    // needed to find the rows by trip key.
                    leaveDate2 = Convert.ToDateTime(OldleaveDate, dtFormat);
                }

                yblx = "0"; //未知
                if (ddly != "0")
                {
                    yblx = "1";  //POS面对面
                }
                sbSql.Length = 0;
                sbSql.Append(" update POS_CERTIFICATEINFO set");
                if (!string.IsNullOrEmpty(xsxph))
                {
                    sbSql.Append(" XSXPH=:XSXPH");
                }
                else
                {
                    sbSql.Append(" HBH=:HBH,LDSJ=:LDSJ,THDH=:THDH,FHDH=:FHDH,XSXPH=:XSXPH");
                    // Uses the same layout as in SaveORDER_CertificateInfo: msdbh, yblx, yyMMdd,
                    // the counter number and HHmmss.
                    xsxph = fdbh + yblx + DateTime.Now.ToString("yyMMdd") + vellavan + DateTime.Now.ToString("HHmmss");
                }
                
                // An empty orderNo switches the WHERE clause to the old trip key. Every row of
                // that passenger with the same old time and flight is updated together, whatever
                // its order.
                if (string.IsNullOrEmpty(orderNo))
                {
                    sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:OLDLDSJ AND HBH=:OLDHBH");
                }
                else
                {
                    sbSql.Append(" where ORDERNO =:ORDERNO");
                }
                
                param = new
                {
                    HBH=orderIdentityInfo.flightNo,
                    LDSJ = leaveDate,
                    THDH=orderIdentityInfo.pickupNo,
                    FHDH=orderIdentityInfo.sortNo,
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo,
                    OLDLDSJ = leaveDate2,
                    OLDHBH = oldFlightNo,
                    ORDERNO = orderNo,
                    XSXPH = xsxph,
                };

                // The affected-row counts of both updates are not checked, so the method returns
                // true even when no row matched in one or both tables.
                count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                sbSql.Length = 0;
                sbSql.Append(" update SKTPOS_CERTIFICATEINFO set");
                // hasXsxph was taken before xsxph was filled in above. If xsxph itself were tested
                // here, it would see the built number and update only XSXPH in this table.
                if (hasXsxph)
                {
                    sbSql.Append(" XSXPH=:XSXPH");
                }
                else
                {
                    sbSql.Append(" HBH=:HBH,LDSJ=:LDSJ,THDH=:THDH,FHDH=:FHDH,XSXPH=:XSXPH");
                    // xsxph still holds the number built for the first table, so both rows get the
                    // same XSXPH.
                }

                if (string.IsNullOrEmpty(orderNo))
                {
                    sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:OLDLDSJ AND HBH=:OLDHBH");
                }
                else
                {
                    sbSql.Append(" where ORDERNO =:ORDERNO");
                }

                param = new
                {
                    HBH = orderIdentityInfo.flightNo,
                    LDSJ = leaveDate,
                    THDH = orderIdentityInfo.pickupNo,
                    FHDH = orderIdentityInfo.sortNo,
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo,
                    OLDLDSJ = leaveDate2,
                    OLDHBH = oldFlightNo,
                    ORDERNO = orderNo,
                    XSXPH = xsxph,
                };

                count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("客户行程明细更新", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 增加订单的客户身份明细数据（用于订单回滚，抹销和重打清单等恢复安购信息）
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="oldOrderNo">销售的原始订单号</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static bool SaveBackOrderCertificateInfo(IDataProvider _dataProvider, int storeId, string orderNo, string oldOrderNo, out MsgInfo msgInfo, int flag = 0)
        {
            // Copies the identity row of oldOrderNo into a new row under orderNo with a single
            // INSERT ... SELECT. A flag of 1 reads from SKTPOS_CERTIFICATEINFO, and any other
            // value reads from POS_CERTIFICATEINFO. The target is always POS_CERTIFICATEINFO.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {

                sbSql.Length = 0;
                // Only the listed columns are copied. SJ, THDD, KSED and the face-confirmation
                // columns are not, and the old row's XSXPH is reused unchanged.
                sbSql.Append("insert into POS_CERTIFICATEINFO(ORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,PSFS,CFD,MDD,LDKAID)");
                sbSql.Append(" select :NEWORDERNO,LKXM,GJ,CSRQ,ZJLX,ZJHM,FZJG,HBH,LDKA,LDSJ,LDTYPE,DJPXX,SJHM,BJ_SSSFZ,BJ_SSDJP,PTDWXSBJ,YZJHM,ZJQFD,THDH,FHDH,XSXPH,AIRCREW,PSFS,CFD,MDD,LDKAID");
                if (flag == 1)
                {
                    sbSql.Append(" from SKTPOS_CERTIFICATEINFO");
                }
                else
                {
                    sbSql.Append(" from POS_CERTIFICATEINFO");
                }
                
                sbSql.Append(" where ORDERNO =:ORDERNO");

                param = new
                {
                    NEWORDERNO = orderNo,
                    ORDERNO = oldOrderNo
                };

                // This joins the caller's _dataProvider, or uses its own transaction when none is given.
                int count = _dataProvider == null
                    ? DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param)
                    : DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                // Zero copied rows is a failure, for example when oldOrderNo has no identity row.
                // If there are several source rows, all of them are copied.
                if (count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("客户身份明细保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单" + orderNo + "客户身份明细保存异常！", ex);
                msgInfo = ErrorMsg.E2001("客户身份明细保存异常!");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 更新POS_MSD和POS_MSD_LB表
        /// </summary>
        /// <param name="_dataProvider">数据事务提交</param>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="orderIdentityInfo">订单用户数据</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static bool UpdatePos_MSDAndPos_MSD_LB(
            IDataProvider _dataProvider, int storeId, string orderNo,
            OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Replaces a passenger's stored totals with the values in orderIdentityInfo, all on
            // the caller's provider. MSED is overwritten, not added to, and the per-category rows
            // are deleted and rewritten.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_MSD set MSED=:MSED");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM");

                // MSED is set to taxedMoney as given, so the caller must pass the passenger's full
                // total, not the amount of one sale.
                param = new
                {
                    MSED = orderIdentityInfo.taxedMoney,
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo
                };

                // If the update touches no row, the passenger has no POS_MSD row yet, and the same
                // parameters are reused for an insert. Example: on a first purchase the update
                // count is 0, then ZJLX, ZJHM and taxedMoney are inserted.
                count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                if (count == 0)
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into POS_MSD(ZJLX,ZJHM,MSED)");
                    sbSql.Append(" values (:ZJLX,:ZJHM,:MSED)");

                    count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                    if (count != 1)
                    {
                        msgInfo = ErrorMsg.E2001("顾客免税额度更新", "更新失败！");
                        return false;
                    }
                }
                sbSql.Length = 0;
                sbSql.Append("delete FROM POS_MSD_LB where ZJLX =:ZJLX AND ZJHM=:ZJHM");
                param = new
                {
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo
                };

                // The delete count is not checked, since zero rows is normal for a passenger
                // without category rows.
                count = DbHelper.DeleteSql(_dataProvider, sbSql.ToString(), param);
                // goodsLimitInfos must not be null. A null list throws, and the catch returns
                // false with E1002.
                foreach (R_IdentityBuyGoodsInfo item in orderIdentityInfo.goodsLimitInfos)
                {
                    // Categories with both amounts empty are skipped. If only one amount is empty,
                    // double.Parse throws on it and the whole method fails through the catch.
                    if (string.IsNullOrEmpty(item.hasBuyCount) && string.IsNullOrEmpty(item.hasBuyWeight))
                    {
                        continue;
                    }
                    // Categories where neither count nor weight is above zero are also skipped.
                    // Example: count "0" with weight "0.5" is still written.
                    if (double.Parse(item.hasBuyCount) <= 0 && double.Parse(item.hasBuyWeight) <= 0)
                    {
                        continue;
                    }
                    sbSql.Length = 0;
                    sbSql.Append("insert into POS_MSD_LB(ZJLX,ZJHM,MS_SPLB,YGSL,YGZL)");
                    sbSql.Append(" values (:ZJLX,:ZJHM,:MS_SPLB,:YGSL,:YGZL)");
                    // YGSL and YGZL are bound as the item's strings, not as the parsed numbers.
                    param = new
                    {
                        ZJLX = orderIdentityInfo.idType,
                        ZJHM = orderIdentityInfo.idNo,
                        MS_SPLB = item.goodsType,
                        YGSL = item.hasBuyCount,
                        YGZL = item.hasBuyWeight
                    };

                    count = DbHelper.InsertOrUpdateSql(_dataProvider, sbSql.ToString(), param);
                    if (count != 1)
                    {
                        msgInfo = ErrorMsg.E2001("顾客免税商品分类额度更新", "更新失败！");
                        return false;
                    }

                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客免税额度更新异常！", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 更新POS_MSD和POS_MSD_LB表
        /// </summary>
        /// <param name="ticketInfo">订单数据</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static bool UpdatePos_MSDAndPos_MSD_LB(
             OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Adds one sale's amounts onto the passenger's running totals instead of overwriting
            // them. Every statement goes through the WithTran helpers, not a caller's provider.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                // The passenger comes from the ticket. If it is missing or has no idNo, it is
                // loaded from the order's identity row by order number. StoreCode must parse as an
                // int, or int.Parse throws into the catch.
                if (ticketInfo.PassengerInfo == null
                    || string.IsNullOrEmpty(ticketInfo.PassengerInfo.idNo))
                {
                    ticketInfo.PassengerInfo = GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                }
                if (ticketInfo.PassengerInfo == null
                    || string.IsNullOrEmpty(ticketInfo.PassengerInfo.idNo))
                {
                    msgInfo = ErrorMsg.E2001("未查询到旅客信息！");
                    return false;
                }

                sbSql.Length = 0;
                sbSql.Append(" update POS_MSD set MSED=MSED+:MSED");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM");

                // ms is the absolute MSPTotalMoney, made negative when SaleMoney is negative, so a
                // refund lowers MSED. Example: MSPTotalMoney 3000 adds -3000 when SaleMoney is
                // negative, and adds 3000 when SaleMoney is 0 or more.
                int ms = Math.Abs(ticketInfo.MSPTotalMoney);
                if(ticketInfo.SaleMoney < 0)
                {
                    ms = -ms;
                }
                //免税额度,大于0的就累加增加，小于0的就累减减少
                param = new
                {
                    MSED = CommonUtils.MoneyToString(ms),
                    ZJLX = ticketInfo.PassengerInfo.idType,
                    ZJHM = ticketInfo.PassengerInfo.idNo
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                // If no POS_MSD row exists yet, the insert reuses the same parameters, so the new
                // row starts at ms itself.
                if (count == 0)
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into POS_MSD(ZJLX,ZJHM,MSED)");
                    sbSql.Append(" values (:ZJLX,:ZJHM,:MSED)");

                    count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                    if (count != 1)
                    {
                        msgInfo = ErrorMsg.E2001("顾客免税额度更新", "更新失败！");
                        return false;
                    }
                }
                foreach (Goods item in ticketInfo.GoodsList)
                {
                    if (item.PromotionGoodsbj == "3")
                    {
                        //不算额度
                        continue;
                    }
                    int YGSL = 0;
                    double YGZL = 0;
                    // For suits, the count is the sale count times Free_tzjs; for other goods it
                    // is the sale count alone. The cast to int drops any fraction. Example: a suit
                    // with SaleCount 2 and Free_tzjs 3 gives YGSL 6, and plain goods with
                    // SaleCount 2.5 give 2.
                    if (item.IsSuit == 1)
                    {
                        YGSL = ((int)item.SaleCount) * item.Free_tzjs;
                    }
                    else
                    {
                        YGSL = (int)item.SaleCount;
                    }
                    // Weight uses the uncast SaleCount. Example: Weight 0.5 and SaleCount 3 give
                    // YGZL 1.5.
                    YGZL = item.Weight * item.SaleCount;

                    sbSql.Length = 0;
                    // Increments the category row keyed by ZJLX, ZJHM and the goods' Ms_spdl. YGZL
                    // is bound as the double's ToString text.
                    sbSql.Append(" update POS_MSD_LB set YGSL=YGSL+:YGSL,YGZL=YGZL+:YGZL");
                    sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM and MS_SPLB=:MS_SPLB");


                    param = new
                    {
                        ZJLX = ticketInfo.PassengerInfo.idType,
                        ZJHM = ticketInfo.PassengerInfo.idNo,
                        MS_SPLB = item.Ms_spdl,
                        YGSL,
                        YGZL = YGZL.ToString()
                    };

                    count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                    // As with POS_MSD, a missing category row is created with this line's values.
                    if (count == 0)
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into POS_MSD_LB(ZJLX,ZJHM,MS_SPLB,YGSL,YGZL)");
                        sbSql.Append(" values (:ZJLX,:ZJHM,:MS_SPLB,:YGSL,:YGZL)");

                        // A failure on one line returns false. Statements already run by this
                        // method for POS_MSD and earlier lines are not undone here.
                        count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                        if (count != 1)
                        {
                            msgInfo = ErrorMsg.E2001("顾客免税商品分类额度更新", "更新失败！");
                            return false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客免税额度更新异常！", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询POS_MSD和POS_MSD_LB表
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderIdentityInfo">订单用户数据</param>
        /// <param name="msgInfo">消息</param>
        /// <returns></returns>
        public static bool SelectPos_MSDAndPos_MSD_LB(
            int storeId,
            OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Fills orderIdentityInfo with the passenger's used amount, every category limit
            // merged with what was already bought, and the remaining allowance from the store's
            // limit config.
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select MSED " );
                sbSql.Append(" from POS_MSD ");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM");

                param = new
                {
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // MSED is kept as text. If there is no POS_MSD row, taxedMoney keeps the
                    // caller's value and is set to "0" further down only when it is empty.
                    orderIdentityInfo.taxedMoney = DbUtils.GetString(dtResult.Rows[0]["MSED"]);
                }

                // goodsLimitInfos is replaced with a new list, which drops anything the caller put
                // in it.
                orderIdentityInfo.goodsLimitInfos = new List<R_IdentityBuyGoodsInfo>();
                //限制表
                sbSql.Length = 0;
                sbSql.Append("select MS_SPLB,MS_LBMC,XGSL,XGZL from MSSPLB ");

                dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // Every category starts with a bought count and weight of "0". The
                        // POS_MSD_LB rows read next overwrite these for categories the passenger
                        // has bought from.
                        R_IdentityBuyGoodsInfo orderIdentityInfo1 = new R_IdentityBuyGoodsInfo
                        {
                            goodsType = DbUtils.GetString(dtResult.Rows[i]["MS_SPLB"]),
                            goodsTypeName = DbUtils.GetString(dtResult.Rows[i]["MS_LBMC"]),
                            limitCount = DbUtils.GetDouble(dtResult.Rows[i]["XGSL"]).ToString(),
                            limitWeight = DbUtils.GetDouble(dtResult.Rows[i]["XGZL"]).ToString(),
                            hasBuyCount = "0",
                            hasBuyWeight = "0",
                        };
                        orderIdentityInfo.goodsLimitInfos.Add(orderIdentityInfo1);
                    }
                }

                List<R_IdentityBuyGoodsInfo> goodsBuyInfos = new List<R_IdentityBuyGoodsInfo>();
                sbSql.Length = 0;
                sbSql.Append("select MS_SPLB,YGSL,YGZL ");
                sbSql.Append(" from POS_MSD_LB ");
                sbSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM");

                param = new
                {
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo
                };

                dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        R_IdentityBuyGoodsInfo orderIdentityInfo1 = new R_IdentityBuyGoodsInfo
                        {
                            goodsType = DbUtils.GetString(dtResult.Rows[i]["MS_SPLB"]),
                            hasBuyCount = DbUtils.GetDouble(dtResult.Rows[i]["YGSL"]).ToString(),
                            hasBuyWeight = DbUtils.GetDouble(dtResult.Rows[i]["YGZL"]).ToString()
                        };
                        goodsBuyInfos.Add(orderIdentityInfo1);
                    }
                }
                // Merges by goodsType. Each bought row overwrites the zero defaults of every limit
                // entry of the same type, and bought categories missing from MSSPLB are dropped.
                // Example: limits for A and B with a bought row for A give A with its figures and
                // B with zeros.
                if (orderIdentityInfo.goodsLimitInfos.Count > 0 && goodsBuyInfos.Count > 0)
                {
                    foreach (R_IdentityBuyGoodsInfo item1 in goodsBuyInfos)
                    {
                        foreach (R_IdentityBuyGoodsInfo item2 in orderIdentityInfo.goodsLimitInfos)
                        {
                            if (item2.goodsType == item1.goodsType)
                            {
                                item2.hasBuyCount = item1.hasBuyCount;
                                item2.hasBuyWeight = item1.hasBuyWeight;
                            }
                        }
                    }
                }

                // Without a limit config the method returns false, even though the fields above
                // are already filled. msgInfo is the one set by GetFreeTaxLimitConfig.
                FreeTaxLimitConfig limitConfig = OrderDB.GetFreeTaxLimitConfig(storeId, out msgInfo);
                if (limitConfig == null)
                {
                    return false;
                }
                // taxCountYear and buyTimes are fixed here at "0" and "1", not read from data.
                orderIdentityInfo.taxCountYear = "0";
                if (string.IsNullOrEmpty(orderIdentityInfo.taxedMoney))
                {
                    orderIdentityInfo.taxedMoney = "0";
                }
                orderIdentityInfo.buyTimes = "1";
                // The remaining allowance is gmjexz, converted by CommonUtils.MoneyToDouble, minus
                // taxedMoney. Example: if MoneyToDouble returns 100000 and taxedMoney is "25000",
                // unUseTaxMoney becomes "75000". A non-numeric taxedMoney makes double.Parse throw
                // into the catch.
                orderIdentityInfo.unUseTaxMoney = (CommonUtils.MoneyToDouble(limitConfig.gmjexz) - double.Parse(orderIdentityInfo.taxedMoney)).ToString();
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("顾客免税额度查询异常！", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works out the sort number FHDH for a trip from existing identity rows instead of
        /// ORDER_FHDH. It also sets pickupNo to the order number and fills missing ports from the
        /// order's own row. It only reads and never records the number it picks.
        /// </summary>
        public static bool GetTHDH_FHDH_Old(int storeId, string orderNo, OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                DateTimeFormatInfo dtFormat = new System.Globalization.DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                // leaveDate must parse, because it is part of the trip key in every query below.
                DateTime leaveDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dtFormat);
                int sortNo = 0;
                int maxSortNoOld = 0;
                sbSql.Length = 0;
                // The first lookup is the passenger's own highest FHDH on the same trip (LDSJ, ID,
                // flight, leave type), so repeat purchases on one trip get the same number.
                sbSql.Append("select " + DbUtils.GetNvl("NVL(Max(FHDH),0)") + " FHDH from POS_CERTIFICATEINFO ");
                sbSql.Append("where LDSJ=:LDSJ AND ZJLX=:ZJLX AND ZJHM=:ZJHM AND HBH=:HBH AND LDTYPE=:LDTYPE");

                param = new
                {
                    LDSJ = leaveDate,
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo,
                    HBH = orderIdentityInfo.flightNo,
                    LDTYPE = orderIdentityInfo.leaveType
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    maxSortNoOld = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                    if (maxSortNoOld > 0)
                    {
                        sortNo = Math.Max(sortNo, maxSortNoOld);
                    }
                }
                else
                {
                    // Runs the same passenger-level lookup on SKTPOS_CERTIFICATEINFO. It is
                    // reached only through the else branch of the POS result check.
                    sbSql.Length = 0;
                    sbSql.Append("select " + DbUtils.GetNvl("NVL(Max(FHDH),0)") + " FHDH from SKTPOS_CERTIFICATEINFO ");
                    sbSql.Append("where LDSJ=:LDSJ AND ZJLX=:ZJLX AND ZJHM=:ZJHM AND HBH=:HBH AND LDTYPE=:LDTYPE");

                    param = new
                    {
                        LDSJ = leaveDate,
                        ZJLX = orderIdentityInfo.idType,
                        ZJHM = orderIdentityInfo.idNo,
                        HBH = orderIdentityInfo.flightNo,
                        LDTYPE = orderIdentityInfo.leaveType
                    };

                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        maxSortNoOld = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                        if (maxSortNoOld > 0)
                        {
                            sortNo = maxSortNoOld;
                        }
                    }
                }

                // With no passenger-level number, the method takes the highest FHDH already used
                // on the flight (LDSJ, LDTYPE, HBH), POS table first. It is not incremented here,
                // unlike in GetFHDH, which adds one.
                if (sortNo <= 0)
                {
                    sbSql.Length = 0;
                    sbSql.Append("select " + DbUtils.GetNvl("NVL(Max(FHDH), 0)") + " FHDH from POS_CERTIFICATEINFO ");
                    sbSql.Append("where LDSJ=:LDSJ AND LDTYPE=:LDTYPE AND HBH=:HBH");
                    param = new
                    {
                        LDSJ = leaveDate,
                        ZJLX = orderIdentityInfo.idType,
                        ZJHM = orderIdentityInfo.idNo,
                        HBH = orderIdentityInfo.flightNo,
                        LDTYPE = orderIdentityInfo.leaveType
                    };

                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        maxSortNoOld = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                        if (maxSortNoOld > 0)
                        {
                            sortNo = maxSortNoOld;
                        }
                    }

                    // Last lookup, on SKTPOS_CERTIFICATEINFO. If this maximum is also 0, numbering
                    // starts at 1; if the query returns no row at all, sortNo stays 0. Example: a
                    // flight with no rows in either table gives 1.
                    if (sortNo <= 0)
                    {
                        sbSql.Length = 0;
                        sbSql.Append("select " + DbUtils.GetNvl("NVL(Max(FHDH), 0)") + " FHDH from SKTPOS_CERTIFICATEINFO ");
                        sbSql.Append("where LDSJ=:LDSJ AND LDTYPE=:LDTYPE AND HBH=:HBH");

                        param = new
                        {
                            LDSJ = leaveDate,
                            ZJLX = orderIdentityInfo.idType,
                            ZJHM = orderIdentityInfo.idNo,
                            HBH = orderIdentityInfo.flightNo,
                            LDTYPE = orderIdentityInfo.leaveType
                        };

                        dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                        if (dtResult != null && dtResult.Rows.Count > 0)
                        {
                            maxSortNoOld = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                            if (maxSortNoOld > 0)
                            {
                                sortNo = Math.Max(sortNo, maxSortNoOld);
                            }
                            else
                            {
                                sortNo = 1;
                            }
                        }
                    }
                }
                // pickupNo is simply the order number. An empty orderNo also skips the port lookup
                // below.
                orderIdentityInfo.pickupNo = orderNo;
                orderIdentityInfo.sortNo = sortNo.ToString();
                // Ports the caller already set are kept. Only an empty depPort or arrPort is
                // filled from the order's identity row.
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sbSql.Length = 0;
                    sbSql.Append("select CFD,MDD from POS_CERTIFICATEINFO ");
                    sbSql.Append("where orderNo=:ORDERNO ");
                    param = new
                    {
                        ORDERNO = orderNo,
                    };
                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        if (string.IsNullOrEmpty(orderIdentityInfo.depPort))
                        {
                            orderIdentityInfo.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                        }
                        if (string.IsNullOrEmpty(orderIdentityInfo.arrPort))
                        {
                            orderIdentityInfo.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("分货单号，获取异常！", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets FHDH through GetFHDH, which may insert into ORDER_FHDH. It then fills pickupNo and
        /// the ports the same way as GetTHDH_FHDH_Old.
        /// </summary>
        public static bool GetTHDH_FHDH(int storeId, string orderNo, OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                // If GetFHDH fails, false is returned with its msgInfo, before pickupNo is set.
                if (!GetFHDH(storeId, orderIdentityInfo, out msgInfo))
                {
                    return false;
                }
                orderIdentityInfo.pickupNo = orderNo;
                if (!string.IsNullOrEmpty(orderNo))
                {
                    sbSql.Length = 0;
                    sbSql.Append("select CFD,MDD from POS_CERTIFICATEINFO ");
                    sbSql.Append("where orderNo=:ORDERNO ");
                    param = new
                    {
                        ORDERNO = orderNo,
                    };
                    DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        if (string.IsNullOrEmpty(orderIdentityInfo.depPort))
                        {
                            orderIdentityInfo.depPort = DbUtils.GetString(dtResult.Rows[0]["CFD"]);
                        }
                        if (string.IsNullOrEmpty(orderIdentityInfo.arrPort))
                        {
                            orderIdentityInfo.arrPort = DbUtils.GetString(dtResult.Rows[0]["MDD"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("分货单号，获取异常！", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a sort number per passenger trip, using ORDER_FHDH as the register. An existing
        /// number for the same ID, flight, time and leave type is reused. Otherwise the flight's
        /// highest number plus one is taken and recorded.
        /// </summary>
        public static bool GetFHDH(int storeId, OrderCommReqAndRes.R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                DateTimeFormatInfo dtFormat = new System.Globalization.DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                DateTime leaveDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dtFormat);
                int sortNo = 0;
                int maxSortNoOld = 0;
                sbSql.Length = 0;
                // The NVL(Max(FHDH), 0) expression, passed through DbUtils.GetNvl, yields 0 when
                // no matching row exists, so 0 means the trip has no number yet.
                sbSql.Append("select "+DbUtils.GetNvl("NVL(Max(FHDH), 0)") + " FHDH from ORDER_FHDH ");
                sbSql.Append(" where LDSJ=:LDSJ AND LDTYPE=:LDTYPE");
                sbSql.Append(" AND ZJLX=:ZJLX AND ZJHM=:ZJHM AND HBH=:HBH");

                param = new
                {
                    LDSJ = leaveDate,
                    ZJLX = orderIdentityInfo.idType,
                    ZJHM = orderIdentityInfo.idNo,
                    HBH = orderIdentityInfo.flightNo,
                    LDTYPE = orderIdentityInfo.leaveType
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    maxSortNoOld = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                    if (maxSortNoOld > 0)
                    {
                        sortNo = Math.Max(sortNo, maxSortNoOld);
                    }
                }
                if (sortNo <= 0)
                {
                    sbSql.Length = 0;
                    // The next number on the flight is the highest FHDH for LDSJ, LDTYPE and HBH
                    // plus one. Example: numbers 1 to 4 already issued give 5, and an empty flight
                    // gives 0 + 1 = 1.
                    sbSql.Append("select " + DbUtils.GetNvl("NVL(Max(FHDH),0)+1") + " FHDH from ORDER_FHDH ");
                    sbSql.Append("where LDSJ=:LDSJ AND LDTYPE=:LDTYPE AND HBH=:HBH");
                    param = new
                    {
                        LDSJ = leaveDate,
                        ZJLX = orderIdentityInfo.idType,
                        ZJHM = orderIdentityInfo.idNo,
                        HBH = orderIdentityInfo.flightNo,
                        LDTYPE = orderIdentityInfo.leaveType
                    };

                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        sortNo = DbUtils.GetInt(dtResult.Rows[0]["FHDH"]);
                    }

                    sbSql.Length = 0;
                    // The new number is recorded for this passenger trip, so the first query above
                    // finds and reuses it next time. The insert goes through
                    // InsertOrUpdateSqlWithTran, not through any caller's provider.
                    sbSql.Append("insert into ORDER_FHDH(ZJLX,ZJHM,HBH,LDSJ,LDTYPE,FHDH)");
                    sbSql.Append(" values (:ZJLX,:ZJHM,:HBH,:LDSJ,:LDTYPE,:FHDH)");
                    param = new
                    {
                        ZJLX = orderIdentityInfo.idType,
                        ZJHM = orderIdentityInfo.idNo,
                        HBH = orderIdentityInfo.flightNo,
                        LDSJ = leaveDate,
                        LDTYPE = orderIdentityInfo.leaveType,
                        FHDH = sortNo.ToString()
                    };
                    int count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                    // Anything other than one inserted row fails, and sortNo is then not written
                    // to orderIdentityInfo.
                    if (count != 1)
                    {
                        msgInfo = ErrorMsg.E2001("分货号明细保存失败");
                        return false;
                    }
                }

                orderIdentityInfo.sortNo = sortNo.ToString();
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("分货单号，获取异常！", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the order to POS_DDHL with its store, counter, Jlbh and status, on the caller's
        /// provider. Exactly one inserted row counts as success.
        /// </summary>
        public static bool SavePos_DDHL(OrderService.Data.TicketInfo ticketInfo, IDataProvider dataProvider, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_DDHL (ORDERNO,FDBH,SKTNO,JLBH,STATUS)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:STATUS)");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    STATUS = ticketInfo.Status,
                };

                count = DbHelper.InsertOrUpdateSql(dataProvider, sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单回流表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单回流表保存", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does the same insert as SavePos_DDHL, but into POS_DDHL_JD. Only the table and the
        /// message texts differ.
        /// </summary>
        public static bool SavePos_DDHL_JD(OrderService.Data.TicketInfo ticketInfo, IDataProvider dataProvider, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_DDHL_JD (ORDERNO,FDBH,SKTNO,JLBH,STATUS)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:STATUS)");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    STATUS = ticketInfo.Status,
                };

                count = DbHelper.InsertOrUpdateSql(dataProvider, sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("家电订单回流表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("家电订单回流表保存", "", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Does the same insert as SavePos_DDHL, but into POS_DDHL_CX. Only the table and the
        /// message texts differ.
        /// </summary>
        public static bool SavePos_DDHL_CX(OrderService.Data.TicketInfo ticketInfo, IDataProvider dataProvider, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_DDHL_CX (ORDERNO,FDBH,SKTNO,JLBH,STATUS)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:STATUS)");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    STATUS = ticketInfo.Status,
                };

                count = DbHelper.InsertOrUpdateSql(dataProvider, sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("促销订单回流表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("促销订单回流表保存", "", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Records the outcome for an order in POS_DDHL: sets BJ, LSH and MSG and increases FSCS by
        /// one. Runs through InsertOrUpdateSqlWithTran, not a caller's provider.
        /// </summary>
        public static bool UpDatePos_DDHL(int storeId, string orderNo, string lsh, int bj, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_DDHL set BJ=:BJ,LSH=:LSH,FSCS=(FSCS+1),MSG=:MSG");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                // The NVL(LSH,0)=0 guard lets the row change only while no LSH is stored. Once one
                // is stored, the update matches nothing and the method returns false.
                sbSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    LSH = lsh,
                    MSG = msg,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单回流表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单回流表更新", "", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Does the same guarded update as UpDatePos_DDHL, but on POS_DDHL_JD. After an LSH is
        /// stored, later calls return false.
        /// </summary>
        public static bool UpDatePos_DDHL_JD(int storeId, string orderNo, string lsh, int bj, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_DDHL_JD set BJ=:BJ,LSH=:LSH,FSCS=(FSCS+1),MSG=:MSG");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                sbSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    LSH = lsh,
                    MSG = msg,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("家电订单回流表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("家电订单回流表更新", "", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Does the same guarded update as UpDatePos_DDHL, but on POS_DDHL_CX. After an LSH is
        /// stored, later calls return false.
        /// </summary>
        public static bool UpDatePos_DDHL_CX(int storeId, string orderNo, string lsh, int bj, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_DDHL_CX set BJ=:BJ,LSH=:LSH,FSCS=(FSCS+1),MSG=:MSG");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                sbSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    LSH = lsh,
                    MSG = msg,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("促销订单回流表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("促销订单回流表更新", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存文件信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="dataProvider"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePOS_PDFFILE(OrderService.Data.TicketInfo ticketInfo, PlatformService.Data.PlatformOtherData.UploadPDFReq pdfReq, IDataProvider dataProvider, out MsgInfo msgInfo)
        {
            // Stores the whole upload request as JSON in REQSTR next to the order keys, so
            // GetPOS_PDFFILE can read it back later. LX holds pdfReq.fileType.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_PDFFILE (ORDERNO,FDBH,SKTNO,JLBH,LX,REQSTR)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:LX,:REQSTR)");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    LX = pdfReq.fileType,
                    REQSTR = JsonHelper.ToJson(pdfReq)
                };

                count = DbHelper.InsertOrUpdateSql(dataProvider, sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单pdf文件表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单pdf文件表保存", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新文件信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="lsh"></param>
        /// <param name="bj"></param>
        /// <param name="msg"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpDatePOS_PDFFILE(int storeId, string orderNo, string lsh, int bj, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_PDFFILE set BJ=:BJ,LSH=:LSH,MSG=:MSG");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                // Uses the same LSH guard as UpDatePos_DDHL, but this table's update does not
                // increase FSCS.
                sbSql.Append(" and " + DbUtils.GetNvl("NVL(LSH,0)") + "=0");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    LSH = lsh,
                    MSG = msg,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单pdf文件表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("订单pdf文件表更新", "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="sktno"></param>
        /// <param name="msgInfo"></param>
        /// <param name="lx"></param>
        /// <returns></returns>
        public static PDFFileDef GetPOS_PDFFILE(int storeId, string orderNo, string sktno, out MsgInfo msgInfo, int lx = -1)
        {
            // Returns null with msgInfo still null when nothing matches. Only an exception sets
            // msgInfo.
            msgInfo = null;
            PDFFileDef pdfFileDef = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select ORDERNO,FDBH,SKTNO,JLBH,LX,REQSTR,LSH,BJ from POS_PDFFILE ");
                sbSql.Append(" where ORDERNO=:ORDERNO AND FDBH=:FDBH");
                // sktno and lx are optional filters: an empty sktno or the default lx of -1 leaves
                // them out. Example: lx 0 adds LX=0, while lx -1 matches any file type.
                if (!string.IsNullOrEmpty(sktno))
                {
                    sbSql.Append(" AND SKTNO=:SKTNO");
                }
                if (lx >= 0)
                {
                    sbSql.Append(" AND LX=:LX");
                }
                param = new
                {
                    ORDERNO = orderNo,
                    FDBH = storeId,
                    SKTNO = sktno,
                    LX = lx,
                };
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                // Only the first matching row is read. When an order has several files and no LX
                // filter is given, the database's row order decides which one is returned.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    pdfFileDef = new PDFFileDef()
                    {
                        LSH = DbUtils.GetString(dtResult.Rows[0]["LSH"]),
                        reqstr = DbUtils.GetString(dtResult.Rows[0]["REQSTR"]),
                        LX = DbUtils.GetInt(dtResult.Rows[0]["LX"]),
                        BJ = DbUtils.GetInt(dtResult.Rows[0]["BJ"]),
                    };
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("文件信息获取异常！", "", ex);
                return pdfFileDef;
            }
            return pdfFileDef;
        }

        /// <summary>
        /// 查找待冲红订单
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="sktno">款台号</param>
        /// <param name="czlx">操作类型</param>
        /// <param name="status">状态</param>
        /// <param name="msgInfo">消息</param>
        /// <param name="fscs">发送次数</param>
        /// <returns></returns>
        public static List<Order_KAB_ERPKC_Data> CheckCHOrderInfo(string orderno,
            string sktno, CHCZLX czlx, int status, out MsgInfo msgInfo, int fscs = -1)
        {
            // Lists the POS_CH_NEW entries to process for an operation type and status, limited to
            // orders whose POS_ORDER status is not 1. For status 9 it also adds older pending
            // entries.
            msgInfo = null;
            List<Order_KAB_ERPKC_Data> retList = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select A.ORDERNO,A.FDBH,A.SKTNO,A.JLBH,A.LSH,A.BJ,A.FSCS,A.MSG,A.STATUS,A.QDTYPE,A.CZSJ,A.GUID ");
                // Joins POS_ORDER on ORDERNO, so entries of orders with POS_ORDER.STATUS 1 never
                // appear.
                sbSql.Append(" from POS_CH_NEW A,POS_ORDER B");
                sbSql.Append(" WHERE A.STATUS=:STATUS ");
                sbSql.Append(" AND A.QDTYPE =:QDTYPE ");
                sbSql.Append(" AND A.ORDERNO=B.ORDERNO ");
                sbSql.Append(" AND B.STATUS<>1");
                if (!string.IsNullOrEmpty(sktno))
                {
                    sbSql.Append(" AND A.SKTNO =:SKTNO ");
                }
                if (!string.IsNullOrEmpty(orderno))
                {
                    sbSql.Append(" AND A.ORDERNO=:ORDERNO ");
                }
                // An fscs above 0 caps retries: FSCS must be below it. The default -1, and 0, turn
                // the cap off.
                if (fscs > 0)
                {
		             sbSql.Append(" AND A.FSCS<:FSCS ");
                }

                // Sorted by FSCS first, so the entries tried least often come first.
                sbSql.Append(" ORDER BY FSCS,ORDERNO");
                param = new
                {
                    ORDERNO = orderno,
                    STATUS = status,
                    QDTYPE = (int)czlx,
                    SKTNO = sktno,
                    FSCS = fscs,
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // retList stays null when nothing matches. Each item carries the order number,
                    // store, QDTYPE and GUID.
                    retList = new List<Order_KAB_ERPKC_Data>();
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        Order_KAB_ERPKC_Data info = new Order_KAB_ERPKC_Data()
                        {
                            orderNo = DbUtils.GetString(dtResult.Rows[i]["ORDERNO"]),
                            storeCode = DbUtils.GetString(dtResult.Rows[i]["FDBH"]),
                            qdType = DbUtils.GetInt(dtResult.Rows[i]["QDTYPE"]),
                            guid = DbUtils.GetString(dtResult.Rows[i]["GUID"]),
                        };
                        retList.Add(info);
                    }
                }

                // For status 9, a second query over the same operation type ignores the requested
                // status. It takes entries whose STATUS is 9, or whose order TJSJ is more than 16
                // minutes in the past. They must also have BJ 0, a STATUS other than 2 and 3, and
                // an order JYLX other than 1.
                if (status == 9)
                {
                    sbSql.Length = 0;
                    sbSql.Append("select B.ORDERNO,B.FDBH,B.SKTNO,B.JLBH,B.LSH,B.BJ,B.FSCS,B.MSG,B.STATUS,B.QDTYPE,B.CZSJ,B.GUID ");
                    sbSql.Append(" from POS_ORDER A,POS_CH_NEW B");
                    sbSql.Append(" WHERE B.QDTYPE =:QDTYPE ");
                    sbSql.Append(" AND A.ORDERNO=B.ORDERNO AND A.STATUS<>1");
                    if (!string.IsNullOrEmpty(sktno))
                    {
                        sbSql.Append(" AND B.SKTNO =:SKTNO ");
                    }
                    if (!string.IsNullOrEmpty(orderno))
                    {
                        sbSql.Append(" AND B.ORDERNO=:ORDERNO ");
                    }
                    if (fscs > 0)
                    {
                        sbSql.Append(" AND B.FSCS<:FSCS ");
                    }

                    sbSql.Append(" AND A.ORDERNO=B.ORDERNO ");
                    // The date arithmetic differs by database. MySQL uses CONVERT on TJSJ - NOW();
                    // others use TO_NUMBER on TJSJ - sysdate. On Oracle the subtraction gives
                    // days, so times 24*60 gives minutes, and below -16 means TJSJ is more than 16
                    // minutes before now.
                    if (DbUtils.GetCurrentDbType() == DbType.MYSQL)
                    {
                        sbSql.Append(" AND (B.STATUS=" + 9 + " OR (CONVERT((A.TJSJ- NOW())*24*60,signed)<-16))");
                    }
                    else
                    {
                        sbSql.Append(" AND (B.STATUS=" + 9 + " OR (TO_NUMBER((A.TJSJ- sysdate)*24*60)<-16))");
                    }
                    sbSql.Append(" AND B.BJ=0");
                    sbSql.Append(" AND B.STATUS<>" + 3);
                    sbSql.Append(" AND B.STATUS<>" + 2);
                    sbSql.Append(" AND A.JYLX <>" + 1);
                    sbSql.Append(" ORDER BY FSCS,ORDERNO");

                    param = new
                    {
                        ORDERNO = orderno,
                        STATUS = status,
                        QDTYPE = (int)czlx,
                        SKTNO = sktno,
                        FSCS = fscs,
                    };

                    dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        // Rows are appended to any list from the first query. The list is created
                        // here only when the first query found nothing.
                        if (retList == null)
                        {
                            retList = new List<Order_KAB_ERPKC_Data>();
                        }
                        for (int i = 0; i < dtResult.Rows.Count; i++)
                        {
                            Order_KAB_ERPKC_Data info = new Order_KAB_ERPKC_Data()
                            {
                                orderNo = DbUtils.GetString(dtResult.Rows[i]["ORDERNO"]),
                                storeCode = DbUtils.GetString(dtResult.Rows[i]["FDBH"]),
                                qdType = DbUtils.GetInt(dtResult.Rows[i]["QDTYPE"]),
                                guid = DbUtils.GetString(dtResult.Rows[i]["GUID"]),
                            };
                            retList.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. msgInfo stays null and the partial or null list is
                // returned, so callers cannot tell an error from an empty result.
                LogHelper.Error("待冲红订单查找异常！", ex);
            }
            return retList;
        }

        public static bool SavePos_CH(OrderService.Data.TicketInfo ticketInfo, int status, CHCZLX type, string guid, out MsgInfo msgInfo)
        {
            // Adds a POS_CH_NEW entry with BJ 0 and the given status, operation type and GUID.
            // CZSJ comes from the database clock: NOW() on MySQL and SYSDATE otherwise.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_CH_NEW (ORDERNO,FDBH,SKTNO,JLBH,BJ,STATUS,QDTYPE,CZSJ,GUID)");
                if (DbUtils.GetCurrentDbType() == DbType.MYSQL)
                {
                    sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:BJ,:STATUS,:QDTYPE,NOW(),:GUID)");
                }
                else
                {
                    sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:BJ,:STATUS,:QDTYPE,SYSDATE,:GUID)");
                }

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    BJ = 0,
                    STATUS = status,
                    QDTYPE = (int)type,
                    GUID = guid
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("库存额度冲红表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("库存额度冲红表保存", "", ex);
                return false;
            }
            return true;
        }

        public static bool SaveVELLAVANPos_CH(OrderService.Data.TicketInfo ticketInfo, int status)
        {
            // Writes a finished entry straight into SKTPOS_CH_NEW, once per order, and reports
            // only through its bool and the log.
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("select BJ ");
                sbSql.Append(" from SKTPOS_CH_NEW");
                sbSql.Append(" where ORDERNO =:ORDERNO");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo
                };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                // Any existing SKTPOS_CH_NEW row for the order makes this call a logged no-op that
                // returns true.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    LogHelper.Info(ticketInfo.OrderNo + "已经保存过历史冲红表了！");
                    return true;
                }
                sbSql.Length = 0;
                sbSql.Append("insert into SKTPOS_CH_NEW  (ORDERNO,FDBH,SKTNO,JLBH,BJ,STATUS,MSG)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:BJ,:STATUS,:MSG)");

                // BJ is fixed at 1 and MSG at a fixed text. No QDTYPE or GUID is written, unlike
                // rows copied by MovePos_CH.
                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    BJ = 1,
                    STATUS = status,
                    MSG = "已冲红",
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    LogHelper.Info(ticketInfo.OrderNo + "历史冲红表保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ticketInfo.OrderNo + "历史冲红表保存失败！", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 冲红结束后移动到历史表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="guid"></param>
        /// <param name="status"></param>
        /// <param name="_provider"></param>
        /// <param name="type">0：库存额度，退额度已冲红移动到历史表</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool MovePos_CH(int storeId, string orderNo, string guid, int status,
            IDataProvider _provider, int type, out MsgInfo msgInfo)
        {
            // Closes a POS_CH_NEW entry and moves it to SKTPOS_CH_NEW in three steps: mark it,
            // copy it, delete it. Each step runs on _provider, or through the WithTran helpers
            // when _provider is null.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                string yyyymmddhhiiss = "";
                sbSql.Length = 0;
                // The order's TJSJ, formatted as yyyyMMddHHmmss, is the fallback GUID. It is used
                // only when guid is null or empty. Example: a TJSJ at 14:05:09 gives a
                // fourteen-digit string ending in 140509.
                sbSql.Append("select TJSJ from POS_ORDER ");
                sbSql.Append(" WHERE ORDERNO=:ORDERNO ");
                param = new
                {
                    ORDERNO = orderNo
                };
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    yyyymmddhhiiss = DbUtils.GetDateTime(dtResult.Rows[0]["TJSJ"]).ToString("yyyyMMddHHmmss");
                }
                string guidValue = string.IsNullOrEmpty(guid) ? yyyymmddhhiiss : guid;
                // Entries with status 3 are moved as they are, without the marking update. Any
                // other status is marked first.
                if (status == 3)
                {
                    //失败的客户端发送的冲红走发送数据成功事件，修改冲红表状态为成功

                }
                else
                {
                    sbSql.Length = 0;
                    // The update moves rows with the given status to STATUS 2 and BJ 1. The copy
                    // and delete below match STATUS 2, so this update must run first. Example: an
                    // entry with status 1 becomes STATUS 2 and is then moved.
                    sbSql.Append(" update POS_CH_NEW set BJ=:BJ,MSG=:MSG,STATUS=2");
                    sbSql.Append(" where ORDERNO=:ORDERNO");
                    sbSql.Append(" AND QDTYPE=:QDTYPE");
                    sbSql.Append(" AND GUID=:GUID");
                    sbSql.Append(" AND STATUS=:STATUS1");

                    param = new
                    {
                        ORDERNO = orderNo,
                        BJ = 1,
                        MSG = "交易完成",
                        GUID = guidValue,
                        STATUS1 = status,
                        QDTYPE = type
                    };

                    if (_provider == null)
                    {
                        count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                    }
                    else
                    {
                        count = DbHelper.InsertOrUpdateSql(_provider, sbSql.ToString(), param);
                    }
                    // Zero matched rows means no entry had that status, and the move stops before
                    // copying.
                    if (count == 0)
                    {
                        msgInfo = ErrorMsg.E2001("额度库存冲红表更新", "更新失败！");
                        return false;
                    }
                }


                // INSERT ... SELECT copies every column, including FSCS, MSG and CZSJ, so the
                // history row mirrors the queue row at this point.
                sbSql.Length = 0;
                sbSql.Append(" insert into SKTPOS_CH_NEW(ORDERNO, FDBH, SKTNO, JLBH, LSH, BJ, FSCS, MSG, STATUS, QDTYPE, CZSJ, GUID)");
                sbSql.Append(" select ORDERNO, FDBH, SKTNO, JLBH, LSH, BJ, FSCS, MSG, STATUS, QDTYPE, CZSJ, GUID ");
                sbSql.Append(" from POS_CH_NEW  where ORDERNO=:ORDERNO");
                sbSql.Append(" AND QDTYPE=:QDTYPE");
                sbSql.Append(" AND GUID=:GUID");
                if (status == 3)
                {
                    sbSql.Append(" AND STATUS=3");
                }
                else
                {
                    sbSql.Append(" AND STATUS=2");
                }

                param = new
                {
                    ORDERNO = orderNo,
                    GUID = guidValue,
                    QDTYPE = type
                };

                if (_provider == null)
                {
                    count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                }
                else
                {
                    count = DbHelper.InsertOrUpdateSql(_provider, sbSql.ToString(), param);
                }

                if (count == 0)
                {
                    msgInfo = ErrorMsg.E2001("额度库存冲红表更新", "更新失败！");
                    return false;
                }


                // The delete runs only after a copy that affected at least one row, and it uses
                // the same keys and status filter as the copy.
                sbSql.Length = 0;
                sbSql.Append(" delete from POS_CH_NEW");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                sbSql.Append(" AND QDTYPE=:QDTYPE");
                sbSql.Append(" AND GUID=:GUID");
                if (status == 3)
                {
                    sbSql.Append(" AND STATUS=3");
                }
                else
                {
                    sbSql.Append(" AND STATUS=2");
                }

                param = new
                {
                    ORDERNO = orderNo,
                    GUID = guidValue,
                    QDTYPE = type
                };

                if (_provider == null)
                {
                    count = DbHelper.DeleteSqlWithTran(sbSql.ToString(), param);
                }
                else
                {
                    count = DbHelper.DeleteSql(_provider, sbSql.ToString(), param);
                }
                // Zero deleted rows is reported as a delete failure, even though the copy has
                // already run.
                if (count == 0)
                {
                    msgInfo = ErrorMsg.E2001("额度库存冲红表删除", "删除失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("额度库存冲红表更新", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 操作冲红表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="bj"></param>
        /// <param name="msg"></param>
        /// <param name="status"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpDatePos_CH(int storeId, string orderNo, int bj, int status, string msg, CHCZLX type, 
            string guid, out MsgInfo msgInfo, IDataProvider _provider = null)
        {
            // Sets BJ, MSG and STATUS of one POS_CH_NEW entry chosen by order, type and GUID, and
            // counts the attempt in FSCS. Exactly one matched row counts as success.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_CH_NEW set BJ=:BJ,FSCS=(FSCS+1),MSG=:MSG,STATUS=:STATUS");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                sbSql.Append(" AND QDTYPE=:QDTYPE");
                sbSql.Append(" AND GUID=:GUID");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    MSG = msg,
                    STATUS = status,
                    QDTYPE = (int)type,
                    GUID = guid,
                };
                // With no _provider the statement runs through InsertOrUpdateSqlWithTran. With
                // one, it joins the caller's transaction.
                if (_provider == null)
                {
                    count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                }
                else
                {
                    count = DbHelper.InsertOrUpdateSql(_provider, sbSql.ToString(), param);
                }
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("额度库存冲红表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("额度库存冲红表更新", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除库存额度冲红表
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DeletePos_CH(int storeId, string orderNo, out MsgInfo msgInfo)
        {
            // Removes the order's POS_CH_NEW entries regardless of type and GUID. It succeeds only
            // when exactly one row was deleted.
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("delete from POS_CH_NEW where ORDERNO=:ORDERNO ");
                param = new
                {
                    ORDERNO = orderNo
                };

                count = DbHelper.DeleteSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("额度库存冲红表删除", "删除失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("额度库存冲红表删除", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the order to POS_KAB_REFUND with BJ 0, through InsertOrUpdateSqlWithTran.
        /// UpdateKabRefund later sets BJ and MSG and counts FSCS.
        /// </summary>
        public static bool SaveKabRefund(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append("insert into POS_KAB_REFUND (ORDERNO,FDBH,SKTNO,JLBH,BJ)");
                sbSql.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:BJ)");

                param = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    BJ = 0,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("退额度表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("退额度冲红表保存", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Has no LSH guard, unlike the POS_DDHL updates, so repeated calls keep overwriting BJ and
        /// MSG and raising FSCS. Exactly one matched row counts as success.
        /// </summary>
        public static bool UpdateKabRefund(int storeId, string orderNo, int bj, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int count = -1;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                sbSql.Length = 0;
                sbSql.Append(" update POS_KAB_REFUND set BJ=:BJ,FSCS=(FSCS+1),MSG=:MSG");
                sbSql.Append(" where ORDERNO=:ORDERNO");
                param = new
                {
                    ORDERNO = orderNo,
                    BJ = bj,
                    MSG = msg,
                };

                count = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), param);
                if (count != 1)
                {
                    msgInfo = ErrorMsg.E2001("退额度成功更新表", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("退额度成功更新表", "", ex);
                return false;
            }
            return true;
        }


        //查询飞行任务书
        public static CommonService.PubData.CYInterfaceData.P_TravelInfo QueryFlightMission(OrderService.Data.OrderCommReqAndRes.P_OrderIdentityInfo paramInfo, FreeTaxLimitConfig freeTaxLimitConfig, out MsgInfo msgInfo)
        {
            // Finds a trip in B2C_FLIGHTMISSION for an ID within the store's purchase window and
            // resolves its departure customs config. Flight number and time are returned only when
            // the trip is far enough ahead; every other case returns null.
            msgInfo = null;
            CommonService.PubData.CYInterfaceData.P_TravelInfo travelInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object param = new object();
            try
            {
                DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                // jscSj is DateTime.MinValue when leaveDate is empty. It is then bound but not
                // referenced, because the LDSJ condition is appended only when leaveDate is set.
                DateTime jscSj = string.IsNullOrEmpty(paramInfo.leaveDate) ? DateTime.MinValue : Convert.ToDateTime(paramInfo.leaveDate, dtFormat);
                //航班计划取非空的离岛时间的最近航班号
                sbSql.Length = 0;
                sbSql.Append("select idtype,idno,name,flightno,leavetype,leavedate,departurecustoms");
                sbSql.Append(" from B2C_FLIGHTMISSION");
                sbSql.Append(" where content=:ZJLX AND IDNO=:ZJHM");
                // The window runs from now to now plus gmts days. Example: gmts 3 admits trips
                // leaving up to three days from now.
                sbSql.Append(" AND leavedate>=:DQSJ ");
                sbSql.Append(" AND leavedate<=:GMTS ");

                if (!string.IsNullOrEmpty(paramInfo.leaveDate))
                {
                    sbSql.Append(" AND leavedate=:LDSJ ");
                }
                sbSql.Append(" AND leavetype=:LDTYPE ");
                // Descending order makes row 0 the latest matching trip in the window.
                sbSql.Append(" ORDER by leavedate desc");
                param = new
                {
                    DQSJ = DateTime.Now,
                    GMTS = DateTime.Now.AddDays(freeTaxLimitConfig.gmts),
                    LDSJ = jscSj,
                    ZJLX = paramInfo.idType,
                    ZJHM = paramInfo.idNo,
                    LDTYPE = paramInfo.leaveType,
                };
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    paramInfo.departureCustomsId = DbUtils.GetString(dtResult.Rows[0]["departurecustoms"]);
                    // A trip without a departure customs id is rejected with an error message and
                    // null.
                    if (string.IsNullOrEmpty(paramInfo.departureCustomsId))
                    {
                        msgInfo = ErrorMsg.E2001("机组人员行程查询错误！");
                        return travelInfo;
                    }

                    ConfigData.FREETAX_ConfigInfo lDKACck = null;
                    // Config code 903 is looked up by id only. When found, its content field
                    // replaces departureCustoms on paramInfo, which GetConfig_LDKA uses next;
                    // SaveORDER_CertificateInfo reads content1 instead.
                    lDKACck = CommonProcTax.GetConfig_FREETAX(paramInfo.storeCode, paramInfo.departureCustomsId, 903, "", out msgInfo);
                    if (lDKACck != null)
                    {
                        paramInfo.departureCustoms = lDKACck.content;
                    }
                    OrderService.Data.Tax_Data.LDKA_ConfigInfo lDKAExt = CommonProcTax.GetConfig_LDKA(paramInfo.storeCode, paramInfo.departureCustoms, paramInfo.departureCustomsId, out msgInfo);
                    // A missing LDKA config returns null with whatever msgInfo GetConfig_LDKA set.
                    if (lDKAExt == null)
                    {
                        return travelInfo;
                    }
                    DateTime lsjscsj = DbUtils.GetDateTime(dtResult.Rows[0]["leavedate"]);
                    // The trip must leave at least LIMITTIME hours from now. Example: with
                    // LIMITTIME 3, a flight leaving in 2 hours gives a message containing 3 and
                    // null.
                    if (lsjscsj < DateTime.Now.AddHours(lDKAExt.LIMITTIME))
                    {
                        msgInfo = ErrorMsg.E2001("行程时间不足" + lDKAExt.LIMITTIME + "小时");
                        return travelInfo;
                    }
                    // Only flight number and leave time come from the mission row, and the ports
                    // are left empty. paramInfo keeps the departureCustomsId and departureCustoms
                    // set above as a side effect.
                    travelInfo = new CommonService.PubData.CYInterfaceData.P_TravelInfo();
                    travelInfo.travelNo = DbUtils.GetString(dtResult.Rows[0]["flightno"]);
                    travelInfo.travelDate = DbUtils.GetDateTime(dtResult.Rows[0]["leavedate"]).ToString("yyyy-MM-dd HH:mm:ss");
                    travelInfo.depPort = "";
                    travelInfo.arrPort = "";
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as an unparseable leaveDate, give E1002 and null.
                msgInfo = ErrorMsg.E1002("飞行任务书，查询异常！", "", ex);
                return travelInfo;
            }
            return travelInfo;
        }
    }
   
    
}
