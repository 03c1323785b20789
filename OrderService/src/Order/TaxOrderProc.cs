/*
 * Runs the tax-free side of an order against a port-office interface reached through
 * CYInterface_HNKAB's PosProc.General, against the POS database and against the ERP stock service.
 * The query methods load the store's free-tax limits, check the customer's age, trip and departure
 * window, fetch quota use, and save trip and limit rows in one transaction. The change-flight
 * methods check and send a flight-change message, then rewrite the saved trip rows. The push
 * methods send sale, refund and reversal messages, and a sale or refund is stored in an offline
 * record when the interface cannot be reached. The builder methods turn a ticket into customs or
 * vehicle payloads, converting amounts kept in cents to two-decimal values. Lock and unlock pairs
 * track stock and quota holds in POS_CH records that move through 待冲红, 已锁定 and 已冲红, and each lock
 * first retries the till's pending 待冲红 records.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Text;
using CommonService;
using CommonService.Utils;
using CommonService.Utils.Db;
using DataProvider;
using CommonService.Utils.Common;
using static CommonService.Utils.Common.ConfigData;
using CommonService.PubData;
using static CommonService.PubData.PlatformERPData;
using static CommonService.PubData.CYInterfaceData;
using static CommonService.PubData.CYInterfaceData_HNKAB;
using BaseService.Common;
using GoodsService;
using OrderService.Data;
using OrderService.Common;
using PromotionService.Proc;
using ExternalApiLib;
using static OrderService.Data.Tax_Data;
using CYInterface_HNKAB.Proc;
using PlatformService.Data;
using static PlatformService.Data.PlatformOrderData;
using PlatformService.Proc;

using static OrderService.Data.OrderCommReqAndRes;

namespace OrderService.Order
{
    public class TaxOrderProc
    {
        /// <summary>
        /// Decides whether an error text from the port interface means the interface could not be
        /// reached, rather than that it refused the request. Callers treat true as the offline
        /// case: the quota query falls back to local limits, and the sale and refund pushes store
        /// their message for later instead of failing. Only the msg text decides the result.
        /// </summary>
        public static bool CheckKabOffline(string msg, string status)
        {
            // Default answer is "not offline", so any text that matches none of the phrases is
            // handled as an ordinary interface error by the callers.
            bool ret = false;

            // A null or empty reply text can never count as offline, so a call that returned no
            // message at all fails normally instead of being queued.
            if (string.IsNullOrEmpty(msg))
            {
                return ret;
            }

            // Any one of the three fixed phrases, found anywhere in the text, is enough. IndexOf
            // with a string argument compares using the current culture, and the search is an
            // exact substring search, so a differently worded connection error does not match.
            if (msg.IndexOf("无法连接到远程服务器") >= 0 || msg.IndexOf("口岸办服务器不能访问") >= 0 || msg.IndexOf("接口访问异常") >= 0)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 查询顾客限购信息并绑定
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryAndBindIdentityInfo(P_OrderIdentityInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Steps, in order: load the store's free-tax config, reject an under-age customer, get
            // quota figures, resolve the trip for an order that came without a flight number,
            // optionally check a given flight, check the departure window, and save. Each check
            // that fails returns false with msgInfo set by the step that failed. Any exception
            // outside the inner save ends in the outer catch, which logs it, nulls the result and
            // reports E1002.
            orderIdentityInfo = null;
            msgInfo = null;

            // TEST_KAB must equal "Y" exactly in this method, because no upper-casing is done
            // here. Query_KAB_ED_Info upper-cases first, so a lower-case "y" leaves this method on
            // the live interface path while that method uses its fixed figures.
            bool TEST_KAB_FLAG = false;
            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.Equals("Y"))
            {
                TEST_KAB_FLAG = true;
            }

            try
            {
                // storeCode must parse as an int here and in every later call; a non-numeric store
                // code throws and ends in the outer catch. A null config returns false, keeping
                // the message produced by the config lookup.
                FreeTaxLimitConfig freeTaxLimitConfig = OrderDB.GetFreeTaxLimitConfig(int.Parse(paramInfo.storeCode), out msgInfo);
                // 获取免税控制参数
                if (freeTaxLimitConfig == null)
                {
                    return false;
                }
                // 检查年龄
                if (!string.IsNullOrEmpty(paramInfo.birthday) && int.Parse(CommonUtils.GetAgeByBirth(paramInfo.birthday)) < freeTaxLimitConfig.age)
                {
                    // The age check runs only when a birthday was supplied, and GetAgeByBirth must
                    // return a numeric string. Example: a config age of 16 and a computed age of
                    // 15 gives this error, while a computed age of 16 passes because the test is
                    // strictly less than.
                    msgInfo = ErrorMsg.E2001("顾客年龄小于" + freeTaxLimitConfig.age + "岁！");
                    return false;
                }

                // The freshly created object is replaced at once by a JSON copy of paramInfo, so
                // fields shared by name, such as the identity, flight and delivery fields, become
                // the base that the later steps fill in or overwrite.
                orderIdentityInfo = new R_OrderIdentityInfo();
                orderIdentityInfo = JsonHelper.FromJson<R_OrderIdentityInfo>(JsonHelper.ToJson(paramInfo));

                if (!TEST_KAB_FLAG)
                {
                    // 执行口岸办接口（口岸访问配额使用查询，传证件号和证件类型，返回年度已限购额度，商品规格限购剩余数量）
                    // 电子额度
                    if (!Query_KAB_ED_Info(paramInfo, out orderIdentityInfo, out msgInfo, true))
                    {
                        return false;
                    }
                }
                else
                {
                    // Under TEST_KAB the store's own goods limit list is used, each entry with
                    // fixed bought count and weight, and fixed yearly figures are set below.
                    // Nothing is sent to the interface on this path.
                    var goodsLimitInfoList = TaxOrderDB.GetTaxGoodsLimitInfo(int.Parse(paramInfo.storeCode), out msgInfo);
                    if (goodsLimitInfoList == null)
                    {
                        return false;
                    }
                    foreach (var o in goodsLimitInfoList)
                    {
                        o.hasBuyCount = "10";
                        o.hasBuyWeight = "20";
                        orderIdentityInfo.goodsLimitInfos.Add(o);
                    }

                    orderIdentityInfo.taxCountYear = "3";
                    orderIdentityInfo.taxedMoney = "1000.1";
                    orderIdentityInfo.buyTimes = "1";
                    // unUseTaxMoney is the store's amount limit minus the used amount. Example: if
                    // MoneyToDouble(gmjexz) is 100000, then 100000 - 1000.1 gives about 98999.9.
                    // The result is kept as the string form of a double.
                    orderIdentityInfo.unUseTaxMoney = (CommonUtils.MoneyToDouble(freeTaxLimitConfig.gmjexz) - double.Parse(orderIdentityInfo.taxedMoney)).ToString();
                }

                // 插入机票vae行程航班信息
                if (string.IsNullOrEmpty(paramInfo.flightNo) && !string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    // The trip is looked up only for an existing order that arrived without a
                    // flight number. When the caller supplied a flight number, the trip fields
                    // copied from paramInfo are kept as they are.
                    bool MHKY_RealTime = false;
                    string MHKY_RealTimeStr = ConfigurationManager.AppSettings["MHKY_RealTime"];
                    if (!string.IsNullOrEmpty(MHKY_RealTimeStr) && MHKY_RealTimeStr.ToUpper().Equals("Y"))
                    {
                        MHKY_RealTime = true;
                    }
                    // 开启实时查询时不读取已保存的行程
                    bool hadCertificateInfo = false;
                    // MHKY_RealTime is compared after upper-casing, so "y" also switches it on.
                    // When it is on, a trip saved earlier for the order is never reused and the
                    // flight source is always asked again.
                    if (!MHKY_RealTime)
                    {
                        // A true result means a saved trip exists for this order, and the whole
                        // lookup below is skipped. The trip fields then stay as this call left
                        // them on orderIdentityInfo.
                        hadCertificateInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), orderIdentityInfo);
                    }
                    if (!hadCertificateInfo)
                    {
                        // 订单查询航班接口
                        P_TravelInfo flightInfo = null;

                        // isAircrew 1 takes trips from registered crew flight missions instead of
                        // the flight interface. If no mission is found, the call fails with a
                        // message asking for the trip to be registered first.
                        if (paramInfo.isAircrew == 1)
                        {
                            //机组人员
                            flightInfo = TaxOrderDB.QueryFlightMission(paramInfo, freeTaxLimitConfig, out msgInfo);
                            if (flightInfo == null)
                            {
                                msgInfo = ErrorMsg.E2001("未查到机组人员行程！请先进行行程登记");
                                return false;
                            }
                        }
                        else
                        {
                            //非机组人员
                            if (!InterFaceProc.QueryFlightInfo(paramInfo, out flightInfo, out msgInfo))
                            {
                                LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！" + msgInfo.msg, "");

                                return false;
                            }
                            if (flightInfo == null)
                            {
                                msgInfo = ErrorMsg.E2001("没有查询到顾客行程信息！");
                                return false;
                            }
                        }

                        // leaveDate and flightDate both take the trip's travelDate, and leaveDate
                        // is the value parsed below for the departure-window checks. Passenger
                        // name and id number are always taken from the caller, not from the trip
                        // record.
                        orderIdentityInfo.flightNo = flightInfo.travelNo;
                        orderIdentityInfo.leaveDate = flightInfo.travelDate;
                        orderIdentityInfo.flightDate = flightInfo.travelDate;
                        orderIdentityInfo.depPort = flightInfo.depPort;
                        orderIdentityInfo.arrPort = flightInfo.arrPort;
                        orderIdentityInfo.passengerName = paramInfo.passengerName;
                        orderIdentityInfo.idNo = paramInfo.idNo;
                    }
                }
                // 实时查询航班信息
                if (!string.IsNullOrEmpty(paramInfo.flightNo) && paramInfo.checkTrip == 1)
                {
                    //订单查询航班检查接口
                    try
                    {
                        // The flight is confirmed against the interface only when a flight number
                        // was supplied and checkTrip is 1. Exceptions are caught right here, so
                        // the message names the trip check rather than the whole quota query.
                        if (!InterFaceProc.CheckFlightInfo(paramInfo, out msgInfo))
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner catch only sets the error and returns, so the outer catch
                        // never sees exceptions raised by the flight check.
                        msgInfo = ErrorMsg.E1002("顾客行程信息检查失败！", "", ex, "");
                        return false;
                    }
                }

                // 获取离岛口岸配置信息
                LDKA_ConfigInfo ldkaConfig = CommonProcTax.GetConfig_LDKA(paramInfo.storeCode, orderIdentityInfo.departureCustoms, orderIdentityInfo.departureCustomsId, out msgInfo);
                // The departure-port config is looked up by the port name and id now held on
                // orderIdentityInfo. It supplies LIMITTIME for the cut-off check below, and a
                // missing config stops the query with that lookup's message.
                if (ldkaConfig == null)
                {
                    return false;
                }
                // 检查离岛时间
                DateTimeFormatInfo dateFormat = new DateTimeFormatInfo();
                // The format info object is passed to Convert.ToDateTime as the format provider
                // for reading leaveDate. A value that cannot be parsed throws and ends in the
                // outer catch.
                dateFormat.ShortDatePattern = "yyyy-MM-dd HH:mm:ss";
                DateTime dtTravelDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dateFormat);

                // ddd is the departure time minus the current time. A negative TotalDays means the
                // departure has already passed, which is refused. Every later use of ddd therefore
                // sees a value of zero or more, so Math.Abs does not change it there.
                TimeSpan ddd = dtTravelDate - DateTime.Now;
                if (ddd.TotalDays < 0)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客行程信息！", "离岛时间不能早于今天！");
                    return false;
                }

                // 只有现场提货才做出发时间限制
                if (ldkaConfig.LIMITTIME != 0 && !string.IsNullOrEmpty(paramInfo.orderNo) && paramInfo.deliveryType == 0)
                {
                    // The hour cut-off applies only to an existing order with on-site pickup
                    // (deliveryType 0) and a non-zero LIMITTIME. Example: with LIMITTIME 3, a
                    // departure 2.5 hours away fails and one 3.5 hours away passes.
                    if (Math.Abs(ddd.TotalHours) < ldkaConfig.LIMITTIME)
                    {
                        msgInfo = ErrorMsg.E2002("查询顾客行程信息！", "离岛时间已经不足" + ldkaConfig.LIMITTIME + "小时！不能购买商品了");
                        return false;
                    }
                }
                // The upper bound applies to every request. gmts is a number of days, so gmts 30
                // allows a departure up to 720 hours away, and 721 hours fails.
                if (Math.Abs(ddd.TotalHours) > freeTaxLimitConfig.gmts * 24)
                {
                    msgInfo = ErrorMsg.E2002("查询顾客行程信息！", "离岛时间超过" + freeTaxLimitConfig.gmts + "天！不能购买商品了");
                    return false;
                }

                // 保存顾客限购信息
                if (!string.IsNullOrEmpty(paramInfo.orderNo) || orderIdentityInfo.goodsLimitInfos.Count > 0)
                {
                    // 保存单号
                    if (!string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        // Saving happens when there is an order number or at least one goods
                        // limit. GetTHDH_FHDH runs before the transaction opens, so a failure here
                        // stops the method before any row is written.
                        if (!TaxOrderDB.GetTHDH_FHDH(int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo))
                        {
                            return false;
                        }
                    }
                    // One provider carries a single transaction for the delete, the trip save and
                    // the limit update. flag alone decides commit or rollback in the finally
                    // block, so a step that returns false or throws undoes all the steps before
                    // it.
                    IDataProvider provider = DbHelper.PosProvider();
                    bool flag = false;
                    try
                    {
                        DbHelper.BeginTransaction(provider);

                        if (!string.IsNullOrEmpty(paramInfo.orderNo))
                        {
                            // The delete's own result is not looked at; only the save that follows
                            // sets flag. The delete and the save run in the same transaction, so a
                            // failed save also restores any deleted trip rows.
                            TaxOrderDB.DeleteORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);

                            // 保存订单顾客行程信息
                            flag = TaxOrderDB.SaveORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.ddly, orderIdentityInfo, out msgInfo);
                            if (flag)
                            {
                                // Limit rows are written only after the trip row saved, and only
                                // when limits exist. With an order number but no limits, flag
                                // keeps the save's result.
                                if (orderIdentityInfo.goodsLimitInfos.Count > 0)
                                {
                                    flag = TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo);
                                }
                            }
                        }
                        else
                        {
                            // Without an order number this branch is reached only because limits
                            // exist, so the limit update runs with a null or empty orderNo.
                            flag = TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown save is logged and turned into flag false, so the finally block
                        // rolls back. msgInfo keeps whatever the last completed call left in it,
                        // which may be null.
                        LogHelper.Error("保存顾客限购信息出错！" + paramInfo.orderNo, ex);
                        flag = false;
                    }
                    finally
                    {
                        if (!flag)
                        {
                            DbHelper.RollBackTransaction(provider);
                        }
                        else
                        {
                            DbHelper.CommitTransaction(provider);
                        }
                    }
                    // This return comes after the finally block, so the rollback has already
                    // happened by the time the caller sees false.
                    if (!flag)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers number and date parse errors and every call outside the
                // inner save. It nulls the result, so a caller never receives a half-filled object
                // together with an error.
                LogHelper.Error("查询顾客限购信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("查询顾客限购信息出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same check-and-save path as QueryAndBindIdentityInfo, with these
        /// differences. Orders in status 填单完成 or 待发货 are refused first. A high-risk warning from
        /// the quota query is held apart and returned with success. Non-crew trips come back as a
        /// list, and more than one trip returns true early so the caller can choose. A crew
        /// member's supplied flight must match the registered mission. Post or storage delivery is
        /// checked against the flight's deposit settings.
        /// </summary>
        public static bool QueryAndBindIdentityInfoNew(P_OrderIdentityInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            orderIdentityInfo = null;
            msgInfo = null;
            // msgInfoHN holds a non-blocking message from Query_KAB_ED_Info. The later calls
            // overwrite msgInfo many times, so keeping the warning in its own variable lets it
            // survive until the final success return.
            MsgInfo msgInfoHN = null;
            bool TEST_KAB_FLAG = false;
            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.Equals("Y"))
            {
                TEST_KAB_FLAG = true;
            }

            try
            {
                // With an order number, the order's stored status is the first gate. A missing
                // order stops here with the message from the order lookup.
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    var orderInfo = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (orderInfo == null)
                    {
                        return false;
                    }
                    // Status is compared as an int against the two OrderStatus values. Orders in
                    // any other status go on to the quota checks.
                    if (orderInfo.Status == (int)OrderStatus.填单完成 || orderInfo.Status == (int)OrderStatus.待发货)
                    {
                        msgInfo = ErrorMsg.E2001("此订单状态，不允许此操作！");
                        return false;
                    }
                }

                // From here on the checks match the older method: storeCode must parse as an int,
                // a missing config stops the query, and a birthday is only checked when one is
                // given.
                FreeTaxLimitConfig freeTaxLimitConfig = OrderDB.GetFreeTaxLimitConfig(int.Parse(paramInfo.storeCode), out msgInfo);
                // 获取免税控制参数
                if (freeTaxLimitConfig == null)
                {
                    return false;
                }
                // 检查年龄
                if (!string.IsNullOrEmpty(paramInfo.birthday) && int.Parse(CommonUtils.GetAgeByBirth(paramInfo.birthday)) < freeTaxLimitConfig.age)
                {
                    msgInfo = ErrorMsg.E2001("顾客年龄小于" + freeTaxLimitConfig.age + "岁！");
                    return false;
                }
                orderIdentityInfo = new R_OrderIdentityInfo();
                orderIdentityInfo = JsonHelper.FromJson<R_OrderIdentityInfo>(JsonHelper.ToJson(paramInfo));

                if (!TEST_KAB_FLAG)
                {
                    // 执行口岸办接口（口岸访问配额使用查询，传证件号和证件类型，返回年度已限购额度，商品规格限购剩余数量）
                    // 电子额度
                    if (!Query_KAB_ED_Info(paramInfo, out orderIdentityInfo, out msgInfoHN, true))
                    {
                        msgInfo = msgInfoHN;
                        return false;
                    }
                }
                else
                {
                    // The TEST_KAB branch is the same as in the older method: store limits with
                    // fixed bought figures, and unUseTaxMoney equal to gmjexz minus 1000.1.
                    var goodsLimitInfoList = TaxOrderDB.GetTaxGoodsLimitInfo(int.Parse(paramInfo.storeCode), out msgInfo);
                    if (goodsLimitInfoList == null)
                    {
                        return false;
                    }
                    foreach (var o in goodsLimitInfoList)
                    {
                        o.hasBuyCount = "10";
                        o.hasBuyWeight = "20";
                        orderIdentityInfo.goodsLimitInfos.Add(o);
                    }

                    orderIdentityInfo.taxCountYear = "3";
                    orderIdentityInfo.taxedMoney = "1000.1";
                    orderIdentityInfo.buyTimes = "1";
                    orderIdentityInfo.unUseTaxMoney = (CommonUtils.MoneyToDouble(freeTaxLimitConfig.gmjexz) - double.Parse(orderIdentityInfo.taxedMoney)).ToString();
                }

                // 插入机票vae行程航班信息
                if (string.IsNullOrEmpty(paramInfo.flightNo) && !string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    bool MHKY_RealTime = false;
                    string MHKY_RealTimeStr = ConfigurationManager.AppSettings["MHKY_RealTime"];
                    if (!string.IsNullOrEmpty(MHKY_RealTimeStr) && MHKY_RealTimeStr.ToUpper().Equals("Y"))
                    {
                        MHKY_RealTime = true;
                    }
                    // 开启实时查询时不读取已保存的行程
                    bool hadCertificateInfo = false;
                    if (!MHKY_RealTime)
                    {
                        // A true result means a trip is already saved for the order, and it is
                        // used without asking the flight source again. With MHKY_RealTime on, this
                        // read is skipped and the trip is always fetched.
                        hadCertificateInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), orderIdentityInfo);
                    }
                    if (!hadCertificateInfo)
                    {
                        // 订单查询航班接口
                        P_TravelInfo flightInfo = null;

                        if (paramInfo.isAircrew == 1)
                        {
                            //机组人员
                            flightInfo = TaxOrderDB.QueryFlightMission(paramInfo, freeTaxLimitConfig, out msgInfo);
                            if (flightInfo == null)
                            {
                                msgInfo = ErrorMsg.E2001("未查到机组人员行程！请先进行行程登记");
                                return false;
                            }
                        }
                        else
                        {
                            //非机组人员
                            if (!InterFaceProc.QueryFlightInfoNew(paramInfo, orderIdentityInfo, out msgInfo))
                            {
                                LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！" + msgInfo.msg, "");

                                return false;
                            }
                            // An empty or missing trip list fails even when the interface call
                            // itself reported success.
                            if (orderIdentityInfo.tripInfoList == null || orderIdentityInfo.tripInfoList.Count <= 0)
                            {
                                msgInfo = ErrorMsg.E2001("没有查询到顾客行程信息！");
                                return false;
                            }

                            // Several trips end the method with true before the port config, the
                            // departure window checks or any save. The list goes back to the
                            // caller so one trip can be chosen, and nothing is written for the
                            // order on this return.
                            if (orderIdentityInfo.tripInfoList.Count > 1)
                            {
                                return true;
                            }

                            // A single trip is copied into flightInfo so that the crew path and
                            // the non-crew path share the field assignments that follow.
                            flightInfo = new P_TravelInfo();
                            flightInfo.travelNo = orderIdentityInfo.tripInfoList[0].flightNo;
                            flightInfo.travelDate = orderIdentityInfo.tripInfoList[0].leaveDate;
                            flightInfo.depPort = orderIdentityInfo.tripInfoList[0].depPort;
                            flightInfo.arrPort = orderIdentityInfo.tripInfoList[0].arrPort;
                            flightInfo.travelCabin = orderIdentityInfo.tripInfoList[0].flightCabin;
                            flightInfo.lpNo = orderIdentityInfo.tripInfoList[0].lpNo;
                        }

                        orderIdentityInfo.flightNo = flightInfo.travelNo;
                        orderIdentityInfo.leaveDate = flightInfo.travelDate;
                        orderIdentityInfo.flightDate = flightInfo.travelDate;
                        orderIdentityInfo.depPort = flightInfo.depPort;
                        orderIdentityInfo.arrPort = flightInfo.arrPort;
                        // lpNo is set here, unlike in the older method. On the crew path it is
                        // whatever QueryFlightMission placed in flightInfo.
                        orderIdentityInfo.lpNo = flightInfo.lpNo;
                        orderIdentityInfo.passengerName = paramInfo.passengerName;
                        orderIdentityInfo.idNo = paramInfo.idNo;
                    }
                }
                // 实时查询航班信息
                if (!string.IsNullOrEmpty(paramInfo.flightNo))
                {
                    //订单查询航班检查接口
                    try
                    {
                        // The interface flight check runs for non-crew requests with checkTrip 1.
                        // Crew requests skip it and must instead match a registered mission below,
                        // whatever checkTrip holds.
                        if (paramInfo.checkTrip == 1 && paramInfo.isAircrew != 1)
                        {
                            if (!InterFaceProc.CheckFlightInfo(paramInfo, out msgInfo))
                            {
                                return false;
                            }
                        }

                        // 机组人员行程校验
                        if (paramInfo.isAircrew == 1)
                        {
                            //机组人员
                            P_TravelInfo flightInfo = TaxOrderDB.QueryFlightMission(paramInfo, freeTaxLimitConfig, out msgInfo);
                            // For crew, a supplied flight is valid only when a registered mission
                            // exists and matches both the flight number and the day.
                            if (flightInfo == null)
                            {
                                msgInfo = ErrorMsg.E2001("未查到机组人员行程！请先进行行程登记");
                                return false;
                            }
                            // Both dates are cut to their first 10 characters before comparing,
                            // which is the yyyy-MM-dd part when the value uses that layout. A
                            // mission time that includes hours and a request date with the day
                            // only therefore match whenever the day is the same.
                            if (flightInfo.travelDate.Length > 10)
                            {
                                flightInfo.travelDate = flightInfo.travelDate.Substring(0, 10);
                            }
                            string leaveDate = paramInfo.leaveDate;
                            if (leaveDate.Length > 10)
                            {
                                leaveDate = leaveDate.Substring(0, 10);
                            }

                            // The flight number must match exactly, with no trimming or case
                            // change, and the day must match too. Either difference fails the
                            // check.
                            if (flightInfo.travelNo != paramInfo.flightNo || flightInfo.travelDate != leaveDate)
                            {
                                msgInfo = ErrorMsg.E2001("机组人员行程校验不通过，请确认是否登记");
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        msgInfo = ErrorMsg.E1002("顾客行程信息检查失败！", "", ex, "");
                        return false;
                    }
                }

                #region 查询离岛方式，以及是否支持邮寄

                //查询离岛方式
                if (orderIdentityInfo.leaveType < 0)
                {
                    // A negative leaveType is refused outright. The value came from the caller
                    // through the JSON copy and is otherwise not limited here.
                    msgInfo = ErrorMsg.E2001("离岛方式选择错误！");
                    return false;
                }
                //查询此航班是否能邮寄
                if (orderIdentityInfo.deliveryType != 0)
                {
                    // Any deliveryType other than 0 asks the flight's deposit settings. If no
                    // settings are found for the flight, this check is passed over and the query
                    // goes on.
                    DepositDef depositDef = CommonProcTax.GetDepositDef(paramInfo.storeCode, orderIdentityInfo.flightNo, orderIdentityInfo.departureCustomsId, out msgInfo);
                    if (depositDef != null)
                    {
                        // deliveryType 1 needs ISPOST to be non-zero and deliveryType 11 needs
                        // ISSTORE to be non-zero. Other non-zero delivery types pass without a
                        // further check.
                        if (orderIdentityInfo.deliveryType == 1 && depositDef.ISPOST == 0)
                        {
                            msgInfo = ErrorMsg.E2001(depositDef.FlightName + "不支持邮寄！");
                            return false;
                        }
                        if (orderIdentityInfo.deliveryType == 11 && depositDef.ISSTORE == 0)
                        {
                            msgInfo = ErrorMsg.E2001(depositDef.FlightName + "不支持寄存！");
                            return false;
                        }
                    }
                }
                #endregion

                // 获取离岛口岸配置信息
                LDKA_ConfigInfo ldkaConfig = CommonProcTax.GetConfig_LDKA(paramInfo.storeCode, orderIdentityInfo.departureCustoms, orderIdentityInfo.departureCustomsId, out msgInfo);
                // Same port config lookup as the older method; it supplies the LIMITTIME hour
                // cut-off for on-site pickup.
                if (ldkaConfig == null)
                {
                    return false;
                }
                // 检查离岛时间
                DateTimeFormatInfo dateFormat = new DateTimeFormatInfo();
                dateFormat.ShortDatePattern = "yyyy-MM-dd HH:mm:ss";
                // leaveDate is either the caller's value or the single trip resolved above. An
                // unparseable value throws into the outer catch.
                DateTime dtTravelDate = Convert.ToDateTime(orderIdentityInfo.leaveDate, dateFormat);

                // Departure minus now: a past departure is refused, and the hour checks below then
                // work on a value of zero or more.
                TimeSpan ddd = dtTravelDate - DateTime.Now;
                if (ddd.TotalDays < 0)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客行程信息！", "离岛时间不能早于今天！");
                    return false;
                }
                // 只有现场提货才做出发时间限制
                if (ldkaConfig.LIMITTIME != 0 && !string.IsNullOrEmpty(paramInfo.orderNo) && paramInfo.deliveryType == 0)
                {
                    // Cut-off only for an existing order with on-site pickup and a non-zero
                    // LIMITTIME. Example: LIMITTIME 2 refuses a departure 1.5 hours away.
                    if (Math.Abs(ddd.TotalHours) < ldkaConfig.LIMITTIME)
                    {
                        msgInfo = ErrorMsg.E2002("查询顾客行程信息！", "离岛时间已经不足" + ldkaConfig.LIMITTIME + "小时！不能购买商品了");
                        return false;
                    }
                }
                // gmts is a number of days, so gmts 15 allows a departure up to 360 hours away.
                if (Math.Abs(ddd.TotalHours) > freeTaxLimitConfig.gmts * 24)
                {
                    msgInfo = ErrorMsg.E2002("查询顾客行程信息！", "离岛时间超过" + freeTaxLimitConfig.gmts + "天！不能购买商品了");
                    return false;
                }

                // 保存顾客限购信息
                if (!string.IsNullOrEmpty(paramInfo.orderNo) || orderIdentityInfo.goodsLimitInfos.Count > 0)
                {
                    // 保存单号
                    if (!string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        if (!TaxOrderDB.GetTHDH_FHDH(int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo))
                        {
                            return false;
                        }
                    }
                    // A single transaction covers the delete, the trip save and the limit update.
                    // Any false result or exception rolls all of them back in the finally block.
                    IDataProvider provider = DbHelper.PosProvider();
                    bool flag = false;
                    try
                    {
                        DbHelper.BeginTransaction(provider);

                        // 先删除
                        if (!string.IsNullOrEmpty(paramInfo.orderNo))
                        {
                            // The delete's result is not looked at; the save decides flag, and a
                            // failed save also undoes the delete.
                            TaxOrderDB.DeleteORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);

                            // 保存订单顾客行程信息
                            flag = TaxOrderDB.SaveORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.ddly, orderIdentityInfo, out msgInfo);
                            if (flag)
                            {
                                if (orderIdentityInfo.goodsLimitInfos.Count > 0)
                                {
                                    flag = TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo);
                                }
                            }
                        }
                        else
                        {
                            flag = TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("保存顾客限购信息出错！" + paramInfo.orderNo, ex);
                        flag = false;
                    }
                    finally
                    {
                        // The commit happens only when every step that ran reported success.
                        if (!flag)
                        {
                            DbHelper.RollBackTransaction(provider);
                        }
                        else
                        {
                            DbHelper.CommitTransaction(provider);
                        }
                    }
                    if (!flag)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the inner save nulls the result and reports E1002, the
                // same as in the older method.
                LogHelper.Error("查询顾客限购信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("查询顾客限购信息出错！", "", ex, "");
                return false;
            }
            // Reached only on full success. A pending high-risk warning replaces whatever message
            // the last call left, so the caller gets success together with the warning.
            if (msgInfoHN != null)
            {
                msgInfo = msgInfoHN;
            }
            return true;
        }

        /// <summary>
        /// 更改订单航班信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool ChangeOrderFlightInfo_Old(P_ChangeOrderFlightInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Changes the flight recorded for a customer. The caller's identity and old flight are
            // checked against the order's saved trip and missing fields are filled from it. The
            // new flight is found through the flight interface, and a flight-change message is
            // sent to the port interface. For an order, the saved trip is then deleted and saved
            // again in one transaction. Without an order number, the customs id comes from the
            // store setting and no local row is written.
            orderIdentityInfo = null;
            msgInfo = null;

            // GJ_RecvCloudPartner receives the raw reply from PosProc.General by ref. It is
            // serialised again below into CYInterface_Resp so that ReturnCode and ReturnMsg can be
            // read.
            object GJ_RecvCloudPartner = null;
            try
            {
                OrderIdentityInfo o = null;
                string zghgId = "";
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    o = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                    if (o == null)
                    {
                        return false;
                    }
                    // A supplied idNo must equal the saved one, while an empty idNo is allowed.
                    // idType is always compared, so it must match even when idNo was left empty.
                    if (!string.IsNullOrEmpty(paramInfo.idNo) && paramInfo.idNo != o.idNo)
                    {
                        msgInfo = ErrorMsg.E2001("订单原顾客信息与新顾客信息不符！");
                        return false;
                    }
                    // A mismatched idType gives the same message as a mismatched idNo, so the
                    // message alone does not say which field differed.
                    if (paramInfo.idType != o.idType)
                    {
                        msgInfo = ErrorMsg.E2001("订单原顾客信息与新顾客信息不符！");
                        return false;
                    }
                    if (!string.IsNullOrEmpty(paramInfo.oldFlightNo) && paramInfo.oldFlightNo != o.flightNo)
                    {
                        msgInfo = ErrorMsg.E2001("查询顾客原航班信息与传入的原航班信息不符！");
                        return false;
                    }
                    // Missing values are filled only after the comparisons, so leaving out idNo or
                    // the old flight can never fail the match.
                    if (string.IsNullOrEmpty(paramInfo.idNo))
                    {
                        paramInfo.idNo = o.idNo;
                        paramInfo.idType = o.idType;
                    }
                    if (string.IsNullOrEmpty(paramInfo.oldFlightNo))
                    {
                        paramInfo.oldFlightNo = o.flightNo;
                        paramInfo.oldFlightDate = o.leaveDate;
                    }
                    if (string.IsNullOrEmpty(paramInfo.passengerName))
                    {
                        paramInfo.passengerName = o.passengerName;
                    }

                    // The saved trip's chargeCustoms becomes the customs id placed in the message
                    // ids below.
                    zghgId = o.chargeCustoms;
                }
                else
                {
                    // Without an order there is no saved trip, so the id is taken from the store
                    // setting. An empty result fails with that lookup's message.
                    zghgId = CommonProcTax.GetZGHGDM(paramInfo.storeCode, out msgInfo);
                    if (string.IsNullOrEmpty(zghgId))
                    {
                        return false;
                    }
                }

                // The flight query input is the saved trip when one exists, and the caller's
                // identity and name otherwise. Store code, till number and order number are always
                // the caller's values.
                P_OrderIdentityInfo ticketInfo = new P_OrderIdentityInfo();
                if (o != null)
                {
                    ticketInfo = JsonHelper.FromJson<P_OrderIdentityInfo>(JsonHelper.ToJson(o));
                }
                else
                {
                    ticketInfo.idType = paramInfo.idType;
                    ticketInfo.idNo = paramInfo.idNo;
                    ticketInfo.passengerName = paramInfo.passengerName;
                }
                ticketInfo.storeCode = paramInfo.storeCode;
                ticketInfo.sktno = paramInfo.sktno;
                ticketInfo.orderNo = paramInfo.orderNo;
                P_TravelInfo flightInfo = null;
                // A false result from the flight interface is logged and returned with the
                // interface's message. A true result without a trip fails just below.
                if (!InterFaceProc.QueryFlightInfo(ticketInfo, out flightInfo, out msgInfo))
                {
                    LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！", "");
                    return false;
                }
                if (flightInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客航班信息解析出错！");
                    return false;
                }
                // A supplied new flight must equal the one the interface reports. When none was
                // supplied, the interface's flight number and date are adopted as the new flight.
                if (!string.IsNullOrEmpty(paramInfo.flightNo) && flightInfo != null && paramInfo.flightNo != flightInfo.travelNo)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客航班信息与传入的新航班信息不符！");
                    return false;
                }
                if (string.IsNullOrEmpty(paramInfo.flightNo))
                {
                    paramInfo.flightNo = flightInfo.travelNo;
                    paramInfo.flightDate = flightInfo.travelDate;
                }

                #region 保存离岛信息
                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = paramInfo.orderNo;
                cYInterfaceData.Sktno = paramInfo.sktno;
                cYInterfaceData.StoreId = paramInfo.storeCode;
                cYInterfaceData.TradeType = HNKAB_NameFlight;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Flight request = new Request_Flight();
                // MessageNo is "0" followed by seven digits of minutes, seconds and milliseconds.
                // Example: 12:34:56.789 gives 03456789. The message id adds channel, flight type,
                // customs id and the day in front and the name suffix at the end. VC_INPUTID is
                // built the same way without the suffix.
                string MessageNo = "0" + System.DateTime.Now.ToString("mmssfff");
                request.Message.MessageHead.MessageId = HNKAB_ChannelType + HNKAB_TypeFlight + zghgId + System.DateTime.Now.ToString("yyyyMMdd") + MessageNo + HNKAB_NameFlight;
                request.Message.MessageHead.MessageType = HNKAB_TypeFlight;
                request.Message.MessageBody.SHCHGFLIGHT.VC_INPUTID = HNKAB_ChannelType + HNKAB_TypeFlight + zghgId + System.DateTime.Now.ToString("yyyyMMdd") + MessageNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSNAME = paramInfo.passengerName;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSTYPE = paramInfo.idType.ToString();
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSID = paramInfo.idNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_OLDFLIGHTS = paramInfo.oldFlightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_OLDLEAVE = paramInfo.oldFlightDate;
                // The shop id is sent empty in this flow; ChangeOrderFlightInfo sends the till's
                // msdbh instead.
                request.Message.MessageBody.SHCHGFLIGHT.VC_SHOPID = "";
                request.Message.MessageBody.SHCHGFLIGHT.D_DEALTIME = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                request.Message.MessageBody.SHCHGFLIGHT.VC_FLIGHTS = paramInfo.flightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_LEAVE = paramInfo.flightDate;

                cYInterfaceData.Data = request;
                // A false result from PosProc.General means the call itself failed, and its own
                // message is returned. Otherwise the parsed ReturnCode decides, and only "00" or
                // "0" counts as success.
                if (!CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo))
                {
                    return false;
                }

                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                // Any other return code fails with the reply's ReturnMsg as the message shown to
                // the user.
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion

                // The local save needs an order number. o cannot be null here, because the order
                // branch above already returned when the saved trip was missing.
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    o.idNo = paramInfo.idNo;
                    o.idType = paramInfo.idType;
                    o.flightNo = paramInfo.flightNo;
                    o.leaveDate = paramInfo.flightDate;

                    // o now carries the new flight and date. If its JSON copy has no flight
                    // number, the conversion is treated as failed before any row is touched.
                    orderIdentityInfo = JsonHelper.FromJson<R_OrderIdentityInfo>(JsonHelper.ToJson(o));
                    if (orderIdentityInfo == null || string.IsNullOrEmpty(orderIdentityInfo.flightNo))
                    {
                        msgInfo = ErrorMsg.E2001("程序内部转化错误！");
                        return false;
                    }

                    // 保存单号
                    if (!string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        // GetTHDH_FHDH runs before the transaction opens, so its failure leaves
                        // the saved trip unchanged.
                        if (!TaxOrderDB.GetTHDH_FHDH(int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo))
                        {
                            return false;
                        }
                        // 保存顾客限购信息
                        IDataProvider provider = DbHelper.PosProvider();
                        bool flag = false;
                        try
                        {
                            DbHelper.BeginTransaction(provider);

                            // 先删除行程，再保存行程
                            TaxOrderDB.DeleteORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                            // 保存订单顾客行程信息
                            flag = TaxOrderDB.SaveORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.ddly, orderIdentityInfo, out msgInfo);
                            // Delete then save in the same transaction. A failed save returns from
                            // inside the try block, and the finally block still runs with flag
                            // false, so the delete is rolled back before the method returns.
                            if (!flag)
                            {
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception also returns false, after the finally block has rolled
                            // back.
                            LogHelper.Error("保存顾客限购信息出错！" + paramInfo.orderNo, ex);
                            flag = false;
                            return false;
                        }
                        finally
                        {
                            // Commit only when the save reported success.
                            if (!flag)
                            {
                                DbHelper.RollBackTransaction(provider);
                            }
                            else
                            {
                                DbHelper.CommitTransaction(provider);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("修改订单航班信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("修改订单航班信息出错！", "", ex, "");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 更改订单航班信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool ChangeOrderFlightInfo(P_ChangeOrderFlightInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Newer change-flight flow. The saved trip is found by order, using the order's xsxph,
            // or, without an order, by identity plus old date and flight. Identity and old flight
            // must then match it exactly. The till's msdbh is sent as the shop id. A supplied new
            // flight is only validated through the check interface, while a missing one is read
            // from the flight interface. For an order, the saved row is updated in place, matched
            // by the old date and flight.
            orderIdentityInfo = null;
            msgInfo = null;

            object GJ_RecvCloudPartner = null;
            try
            {
                OrderIdentityInfo o = null;
                string zghgId = "";
                // skc stays empty only until the till config is read below; a missing till config
                // ends the call before any message is sent.
                string skc = "";
                VELLAVAN vellavanInfo;

                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    int xsxph;
                    // GetOrderFlag supplies the order's xsxph through its out parameter. That
                    // value picks which saved trip row is read here and which one is updated at
                    // the end.
                    OrderDB.GetOrderFlag(paramInfo.storeCode, paramInfo.orderNo, paramInfo.jlbh, paramInfo.sktno, paramInfo.ddly, out xsxph);
                    o = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, xsxph);
                    if (o == null)
                    {
                        return false;
                    }

                    // Gaps are filled from the saved trip before the strict comparisons below, so
                    // an omitted idNo or old flight always matches in the order case.
                    if (string.IsNullOrEmpty(paramInfo.idNo))
                    {
                        paramInfo.idNo = o.idNo;
                        paramInfo.idType = o.idType;
                    }

                    if (string.IsNullOrEmpty(paramInfo.oldFlightNo))
                    {
                        paramInfo.oldFlightNo = o.flightNo;
                        paramInfo.oldFlightDate = o.leaveDate;
                    }
                    if (string.IsNullOrEmpty(paramInfo.passengerName))
                    {
                        paramInfo.passengerName = o.passengerName;
                    }
                }
                else
                {
                    // Without an order number, idType, idNo, old date and old flight must all be
                    // supplied, since they are the only way to find the saved trip.
                    o = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.idType, paramInfo.idNo, paramInfo.oldFlightDate, paramInfo.oldFlightNo, out msgInfo);
                    if (o == null)
                    {
                        return false;
                    }
                }
                // These comparisons run in every case. With an order they can fail only when the
                // caller supplied values that differ from the saved ones.
                if (paramInfo.idNo != o.idNo)
                {
                    msgInfo = ErrorMsg.E2001("订单原顾客信息与新顾客信息不符！");
                    return false;
                }
                if (paramInfo.idType != o.idType)
                {
                    msgInfo = ErrorMsg.E2001("订单原顾客信息与新顾客信息不符！");
                    return false;
                }
                if (paramInfo.oldFlightNo != o.flightNo)
                {
                    msgInfo = ErrorMsg.E2001("查询顾客原航班信息与传入的原航班信息不符！");
                    return false;
                }

                // The till config must exist, and its msdbh becomes VC_SHOPID in the change
                // message. A missing config fails before any flight lookup is made.
                VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo != null)
                {
                    skc = vellavanInfo.msdbh;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("收款台配置未找到！");
                    return false;
                }

                if (string.IsNullOrEmpty(paramInfo.passengerName))
                {
                    paramInfo.passengerName = o.passengerName;
                }

                zghgId = o.chargeCustoms;

                // The saved trip, copied into the query parameter type, is the base for both the
                // flight query and the flight check below.
                P_OrderIdentityInfo ticketInfo = new P_OrderIdentityInfo();
                ticketInfo = JsonHelper.FromJson<P_OrderIdentityInfo>(JsonHelper.ToJson(o));
                ticketInfo.storeCode = paramInfo.storeCode;
                ticketInfo.sktno = paramInfo.sktno;
                ticketInfo.orderNo = paramInfo.orderNo;

                // No new flight given: it is read from the flight interface and adopted. A new
                // flight given: it is only validated, and the caller's date is kept.
                if (string.IsNullOrEmpty(paramInfo.flightNo))
                {
                    P_TravelInfo flightInfo = null;
                    if (!InterFaceProc.QueryFlightInfo(ticketInfo, out flightInfo, out msgInfo))
                    {
                        LogHelper.Info(paramInfo.orderNo + "没有查询到行程信息！", "");
                        return false;
                    }
                    if (flightInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("查询顾客航班信息解析出错！");
                        return false;
                    }
                    paramInfo.flightNo = flightInfo.travelNo;
                    paramInfo.flightDate = flightInfo.travelDate;
                }
                else
                {
                    ticketInfo.flightNo = paramInfo.flightNo;
                    ticketInfo.leaveDate = paramInfo.flightDate;
                    // The check uses only the date part. If flightDate is 10 characters or
                    // shorter, it is sent to the check as given.
                    if (paramInfo.flightDate.Length > 10)
                    {
                        ticketInfo.leaveDate = paramInfo.flightDate.Substring(0, 10);
                    }
                    //订单查询航班检查接口
                    if (!InterFaceProc.CheckFlightInfo(ticketInfo, out msgInfo))
                    {
                        return false;
                    }
                }

                #region 保存离岛信息
                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = paramInfo.orderNo;
                cYInterfaceData.Sktno = paramInfo.sktno;
                cYInterfaceData.StoreId = paramInfo.storeCode;
                cYInterfaceData.TradeType = HNKAB_NameFlight;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Flight request = new Request_Flight();
                // Same seven-digit MessageNo and id layout as the older flow, with the saved
                // trip's chargeCustoms as the customs id.
                string MessageNo = "0" + System.DateTime.Now.ToString("mmssfff");
                request.Message.MessageHead.MessageId = HNKAB_ChannelType + HNKAB_TypeFlight + zghgId + System.DateTime.Now.ToString("yyyyMMdd") + MessageNo + HNKAB_NameFlight;
                request.Message.MessageHead.MessageType = HNKAB_TypeFlight;
                request.Message.MessageBody.SHCHGFLIGHT.VC_INPUTID = HNKAB_ChannelType + HNKAB_TypeFlight + zghgId + System.DateTime.Now.ToString("yyyyMMdd") + MessageNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSNAME = paramInfo.passengerName;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSTYPE = paramInfo.idType.ToString();
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSID = paramInfo.idNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_OLDFLIGHTS = paramInfo.oldFlightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_OLDLEAVE = paramInfo.oldFlightDate;
                // The shop id carries the till's msdbh here, where the older flow sends an empty
                // value.
                request.Message.MessageBody.SHCHGFLIGHT.VC_SHOPID = skc;
                request.Message.MessageBody.SHCHGFLIGHT.D_DEALTIME = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                request.Message.MessageBody.SHCHGFLIGHT.VC_FLIGHTS = paramInfo.flightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_LEAVE = paramInfo.flightDate;

                cYInterfaceData.Data = request;
                // As in the older flow, a false call returns its own message, and any reply code
                // other than "00" or "0" returns the reply text.
                if (!CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo))
                {
                    return false;
                }

                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion


                // Only an order gets a local update. o is never null here, because both lookup
                // branches returned on null.
                if (!string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    o.idNo = paramInfo.idNo;
                    o.idType = paramInfo.idType;
                    o.flightNo = paramInfo.flightNo;
                    o.leaveDate = paramInfo.flightDate;

                    orderIdentityInfo = JsonHelper.FromJson<R_OrderIdentityInfo>(JsonHelper.ToJson(o));
                    if (orderIdentityInfo == null || string.IsNullOrEmpty(orderIdentityInfo.flightNo))
                    {
                        msgInfo = ErrorMsg.E2001("程序内部转化错误！");
                        return false;
                    }

                    // 保存单号
                    if (!string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        if (!TaxOrderDB.GetTHDH_FHDH(int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo))
                        {
                            return false;
                        }
                        // 保存顾客限购信息
                        IDataProvider provider = DbHelper.PosProvider();
                        bool flag = false;
                        try
                        {
                            DbHelper.BeginTransaction(provider);

                            // The update receives the old date and flight plus o.xsxph, so it
                            // targets the row matched earlier. A false result returns from inside
                            // the try block and the finally block rolls back.
                            flag = TaxOrderDB.UpdateORDER_CertificateInfo(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, paramInfo.oldFlightDate, paramInfo.oldFlightNo, paramInfo.ddly, out msgInfo, o.xsxph);
                            if (!flag)
                            {
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error("修改顾客行程信息出错！" + paramInfo.orderNo, ex);
                            flag = false;
                            return false;
                        }
                        finally
                        {
                            if (!flag)
                            {
                                DbHelper.RollBackTransaction(provider);
                            }
                            else
                            {
                                DbHelper.CommitTransaction(provider);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("修改订单行程信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("修改订单行程信息出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修改销售单行程信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool ChangeOrderFlightInfoNew(P_ChangeOrderFlightInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // Change flow for a flight shared by a list of orders. No saved trip is read and no
            // identity match is made against one. Under TEST_KAB the method returns true at once,
            // so nothing is sent or updated and orderIdentityInfo stays null. Otherwise the new
            // trip is checked unless notCheckTrip is set, the change message is sent, and each
            // order in orderList has its trip row updated.
            orderIdentityInfo = null;
            msgInfo = null;

            object GJ_RecvCloudPartner = null;
            try
            {
                // TEST_KAB is upper-cased before comparing here, so "y" also ends the call early
                // with success.
                string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
                if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
                {
                    return true;
                }
                string skc = "";
                VELLAVAN vellavanInfo;
                // A missing till config stops the change before any check or send; msdbh feeds
                // both the shop id and the message id.
                VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo != null)
                {
                    skc = vellavanInfo.msdbh;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("收款台配置未找到！");
                    return false;
                }

                // 校验新行程信息
                if (!paramInfo.notCheckTrip)
                {
                    // The check input is built only from the caller's new trip values, with the
                    // old flight playing no part in it.
                    P_OrderIdentityInfo tripInfo = new P_OrderIdentityInfo();
                    tripInfo.storeCode = paramInfo.storeCode;
                    tripInfo.sktno = paramInfo.sktno;
                    tripInfo.orderNo = paramInfo.orderNo;
                    tripInfo.idType = paramInfo.idType;
                    tripInfo.idNo = paramInfo.idNo;
                    tripInfo.passengerName = paramInfo.passengerName;
                    tripInfo.leaveDate = paramInfo.flightDate;
                    tripInfo.flightNo = paramInfo.flightNo;
                    tripInfo.leaveType = paramInfo.leaveType;
                    tripInfo.depPort = paramInfo.depPort;
                    // leaveType 2 with no departure port gets depPort "2" before the check; other
                    // leave types send depPort as given.
                    if (paramInfo.leaveType == 2)
                    {
                        if (string.IsNullOrEmpty(tripInfo.depPort))
                        {
                            tripInfo.depPort = "2";
                        }
                    }
                    // Only the first 10 characters of the date go to the check. The change message
                    // below still sends the full flightDate.
                    if (paramInfo.flightDate.Length > 10)
                    {
                        tripInfo.leaveDate = paramInfo.flightDate.Substring(0, 10);
                    }
                    if (!InterFaceProc.CheckFlightInfo(tripInfo, out msgInfo))
                    {
                        return false;
                    }
                }

                string hbxx = "0";//1代表正常航班，0代表非正常
                // hbxx is "1" only for the four listed OrderSource values. They are compared as
                // strings, because ddly is a string in this parameter type.
                if (paramInfo.ddly == ((int)OrderSource.航班管家).ToString() || paramInfo.ddly == ((int)OrderSource.线上提货).ToString()
                    || paramInfo.ddly == ((int)OrderSource.门店自助).ToString() || paramInfo.ddly == ((int)OrderSource.国际机场).ToString())
                {
                    hbxx = "1";
                }

                // Message id layout: channel, flight type, msdbh, hbxx, "0", then a 17-digit
                // timestamp down to milliseconds. Example: hbxx 1 at 08:05:09.123 ends with "10",
                // the day's eight digits, and 080509123. VC_INPUTID is this string, and the head
                // id adds the name suffix.
                string MessageNo = HNKAB_ChannelType + HNKAB_TypeFlight + vellavanInfo.msdbh + hbxx + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                #region 保存离岛信息
                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = paramInfo.orderNo;
                cYInterfaceData.Sktno = paramInfo.sktno;
                cYInterfaceData.StoreId = paramInfo.storeCode;
                cYInterfaceData.TradeType = HNKAB_NameFlight;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Flight request = new Request_Flight();
                request.Message.MessageHead.MessageId = MessageNo + HNKAB_NameFlight;
                request.Message.MessageHead.MessageType = HNKAB_TypeFlight;
                request.Message.MessageBody.SHCHGFLIGHT.VC_INPUTID = MessageNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSNAME = paramInfo.passengerName;
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSTYPE = paramInfo.idType.ToString();
                request.Message.MessageBody.SHCHGFLIGHT.VC_VISITORSID = paramInfo.idNo;
                request.Message.MessageBody.SHCHGFLIGHT.VC_OLDFLIGHTS = paramInfo.oldFlightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_OLDLEAVE = paramInfo.oldFlightDate;
                request.Message.MessageBody.SHCHGFLIGHT.VC_SHOPID = skc;
                request.Message.MessageBody.SHCHGFLIGHT.D_DEALTIME = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                request.Message.MessageBody.SHCHGFLIGHT.VC_FLIGHTS = paramInfo.flightNo;
                request.Message.MessageBody.SHCHGFLIGHT.D_LEAVE = paramInfo.flightDate;

                cYInterfaceData.Data = request;
                // A false call or a reply code other than "00" or "0" fails, and no order row is
                // touched.
                if (!CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo))
                {
                    return false;
                }

                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion

                // On success an empty result object is returned; this flow never fills it.
                orderIdentityInfo = new R_OrderIdentityInfo();

                // With no orders listed, the method succeeds after the message alone.
                if (paramInfo.orderList != null && paramInfo.orderList.Count > 0)
                {
                    try
                    {
                        // Both dates are parsed with the same format provider. A parse failure is
                        // caught by the inner catch, which logs and returns false after the change
                        // message was already accepted.
                        DateTimeFormatInfo info = new DateTimeFormatInfo();
                        info.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";
                        DateTime lddt = Convert.ToDateTime(paramInfo.flightDate, info);

                        DateTime oldLddt = Convert.ToDateTime(paramInfo.oldFlightDate, info);

                        // Each order is matched by id type, id number, old departure time, old
                        // flight and its order number, and the new flight and time are written.
                        // Parameters bind by name from the anonymous object.
                        foreach (var o in paramInfo.orderList)
                        {
                            StringBuilder strSql = new StringBuilder();
                            strSql.Length = 0;
                            strSql.Append(" update POS_CERTIFICATEINFO set");
                            strSql.Append(" HBH=:HBH,LDSJ=:LDSJ");
                            strSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:OLDLDSJ AND HBH=:OLDHBH");
                            strSql.Append(" AND ORDERNO=:ORDERNO");
                            object objKeyParam = new
                            {
                                HBH = paramInfo.flightNo,
                                LDSJ = lddt,
                                ZJLX = paramInfo.idType,
                                ZJHM = paramInfo.idNo,
                                OLDLDSJ = oldLddt,
                                OLDHBH = paramInfo.oldFlightNo,
                                ORDERNO = o.orderNo
                            };
                            // A count of zero means no row in POS_CERTIFICATEINFO matched, so the
                            // same update is tried on SKTPOS_CERTIFICATEINFO with the same values.
                            int iResult = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objKeyParam);
                            if (iResult == 0)
                            {

                                strSql.Length = 0;
                                strSql.Append(" update SKTPOS_CERTIFICATEINFO set");
                                strSql.Append(" HBH=:HBH,LDSJ=:LDSJ");
                                strSql.Append(" where ZJLX =:ZJLX AND ZJHM=:ZJHM AND LDSJ=:OLDLDSJ AND HBH=:OLDHBH");
                                strSql.Append(" AND ORDERNO=:ORDERNO");
                                objKeyParam = new
                                {
                                    HBH = paramInfo.flightNo,
                                    LDSJ = lddt,
                                    ZJLX = paramInfo.idType,
                                    ZJHM = paramInfo.idNo,
                                    OLDLDSJ = oldLddt,
                                    OLDHBH = paramInfo.oldFlightNo,
                                    ORDERNO = o.orderNo
                                };
                                iResult = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), objKeyParam);
                                // A zero count on the second table too is only logged, and the
                                // loop goes on with the next order.
                                if (iResult == 0)
                                {
                                    LogHelper.Info("订单行程信息更新出错！" + o.orderNo, "");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in the update loop returns false without setting msgInfo,
                        // and orderIdentityInfo keeps the empty object created above.
                        LogHelper.Error("修改订单顾客行程信息出错！" + paramInfo.orderNo, ex);
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("修改订单行程信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("修改订单行程信息出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询顾客电子限购信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Query_KAB_ED_Info(P_OrderIdentityInfo paramInfo, out R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo, bool checkOffline = false)
        {
            // Fetches the customer's yearly quota use from the port interface, merges it into the
            // store's goods limit list, and saves the limits. With checkOffline true, a
            // connection-failure reply is tolerated: limits are read locally, kabOffline is set to
            // 1 and an offline record is saved. A VC_ILLEGAL of "4" becomes an E0 warning returned
            // with success, and any other non-zero value blocks the customer.
            orderIdentityInfo = null;
            msgInfo = null;
            MsgInfo msgInfoHN = null;

            bool TEST_KAB_FLAG = false;
            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            // This method upper-cases TEST_KAB, so "y" here switches to the fixed figures in the
            // else branch.
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                TEST_KAB_FLAG = true;
            }

            object GJ_RecvCloudPartner = null;
            try
            {
                // 获取免税控制参数
                FreeTaxLimitConfig freeTaxLimitConfig = OrderDB.GetFreeTaxLimitConfig(int.Parse(paramInfo.storeCode), out msgInfo);
                if (freeTaxLimitConfig == null)
                {
                    return false;
                }

                // The result starts as a JSON copy of paramInfo, which is what callers receive in
                // place of their own copy.
                orderIdentityInfo = new R_OrderIdentityInfo();
                orderIdentityInfo = JsonHelper.FromJson<R_OrderIdentityInfo>(JsonHelper.ToJson(paramInfo));

                if (!TEST_KAB_FLAG)
                {
                    VELLAVAN vellavanInfo;
                    // A missing till config fails the query. The till's msdbh is needed for the
                    // message id.
                    VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanInfo, out msgInfo);
                    if (vellavanInfo == null)
                    {
                        return false;
                    }

                    string hbxx = "0";//1代表正常航班，0代表非正常
                    // hbxx is "1" only for the four listed order sources, compared as strings
                    // against ddly.
                    if (paramInfo.ddly == ((int)OrderSource.航班管家).ToString() || paramInfo.ddly == ((int)OrderSource.线上提货).ToString()
                        || paramInfo.ddly == ((int)OrderSource.门店自助).ToString() || paramInfo.ddly == ((int)OrderSource.国际机场).ToString())
                    {
                        hbxx = "1";
                    }

                    // Same id layout as the flight change, but with the query type code; the head
                    // id adds the query name suffix.
                    string MessageNo = HNKAB_ChannelType + HNKAB_TypeQuery + vellavanInfo.msdbh + hbxx + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                    // An empty store customs id ends the query with that lookup's message.
                    string zghgId = CommonProcTax.GetZGHGDM(paramInfo.storeCode, out msgInfo);
                    if (string.IsNullOrEmpty(zghgId))
                    {
                        return false;
                    }

                    CYInterface_Request cYInterfaceData = new CYInterface_Request();
                    cYInterfaceData.Jlbh = paramInfo.orderNo;
                    cYInterfaceData.Sktno = paramInfo.sktno;
                    cYInterfaceData.StoreId = paramInfo.storeCode;
                    cYInterfaceData.TradeType = HNKAB_NameQuery;
                    cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                    // The query carries only the id number, the id type and the local flag.
                    Request_QryQuotaused request = new Request_QryQuotaused();
                    request.Message.MessageHead.MessageId = MessageNo + HNKAB_NameQuery;
                    request.Message.MessageHead.MessageType = HNKAB_TypeQuery;
                    request.Message.MessageBody.QRYQUOTAUSED.VC_VISITORSID = paramInfo.idNo;
                    request.Message.MessageBody.QRYQUOTAUSED.VC_VISITORSTYPE = paramInfo.idType.ToString();

                    // VC_LOCAL is "1" when local is empty, equals "1", contains 非海南, or does not
                    // contain 海南. Only a value that contains 海南, does not contain 非海南 and is not
                    // "1" gives "0".
                    if (string.IsNullOrEmpty(paramInfo.local) || paramInfo.local.Equals("1") || paramInfo.local.IndexOf("非海南") >= 0 || paramInfo.local.IndexOf("海南") < 0)
                    {
                        request.Message.MessageBody.QRYQUOTAUSED.VC_LOCAL = "1";
                    }
                    else
                    {
                        request.Message.MessageBody.QRYQUOTAUSED.VC_LOCAL = "0";
                    }

                    cYInterfaceData.Data = request;

                    // The reply is serialised again before flag is tested, so a failed call that
                    // left no reply gives a null resp.
                    bool flag = CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo);

                    CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                    // Failure here covers a false call, a missing reply, or a code other than "00"
                    // or "0".
                    if (!flag || resp == null || (resp.ReturnCode != "00" && resp.ReturnCode != "0"))
                    {
                        // The offline fallback runs only when the caller asked for it and the
                        // reply text matches a connection failure. Local limits are then read into
                        // the result, kabOffline is set to 1, and an offline record of type 0 is
                        // saved under the order number. Order_KAB_Sale looks up that record later
                        // and stores its message instead of sending it. This return skips the
                        // limit save below.
                        if (checkOffline && CheckKabOffline(resp.ReturnMsg, ""))
                        {
                            TaxOrderDB.SelectPos_MSDAndPos_MSD_LB(int.Parse(paramInfo.storeCode), orderIdentityInfo, out msgInfo);
                            orderIdentityInfo.kabOffline = 1;
                            CommonProcTax.Save_KAB_OfflineData(paramInfo.orderNo, "", 0, "");
                            return true;
                        }
                        // Every other failure gets the same fixed message, so the reply's own text
                        // is not passed on to the caller.
                        msgInfo = ErrorMsg.E2001("查询顾客限购信息接口返回错误！");
                        return false;
                    }

                    // The Data part of the reply is read as the typed quota response; null means
                    // its body could not be read as one.
                    Response_QryQuotaused response = JsonHelper.FromJson<Response_QryQuotaused>(JsonHelper.ToJson(resp.Data));
                    if (response == null)
                    {
                        msgInfo = ErrorMsg.E2001("查询顾客限购信息接口出错！");
                        return false;
                    }
                    // Any VC_ILLEGAL other than "0" stops the query, except "4", which is kept as
                    // a warning in msgInfoHN while the query goes on.
                    if (response.Message.MessageBody.HEAD.VC_ILLEGAL != "0")
                    {
                        if (response.Message.MessageBody.HEAD.VC_ILLEGAL == "4")
                        {
                            msgInfoHN = ErrorMsg.E0("此顾客为高风险旅客！", "");
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("此顾客为违规旅客！");
                            return false;
                        }
                    }

                    // From the reply: yearly count, used amount (N_LIMIT, with an empty value
                    // treated as "0") and purchase times, all stored as strings.
                    orderIdentityInfo.taxCountYear = response.Message.MessageBody.HEAD.I_TAXCOUNT_YEAR.ToString();
                    orderIdentityInfo.taxedMoney = response.Message.MessageBody.HEAD.N_LIMIT.ToString();
                    if (string.IsNullOrEmpty(orderIdentityInfo.taxedMoney))
                    {
                        orderIdentityInfo.taxedMoney = "0";
                    }

                    orderIdentityInfo.buyTimes = response.Message.MessageBody.HEAD.I_TIMES.ToString();

                    // Example: gmjexz worth 100000 and N_LIMIT 12000.5 give an unUseTaxMoney of
                    // 87999.5.
                    orderIdentityInfo.unUseTaxMoney = (CommonUtils.MoneyToDouble(freeTaxLimitConfig.gmjexz) - double.Parse(orderIdentityInfo.taxedMoney)).ToString();

                    var goodsLimitInfoList = TaxOrderDB.GetTaxGoodsLimitInfo(int.Parse(paramInfo.storeCode), out msgInfo);
                    if (goodsLimitInfoList == null)
                    {
                        return false;
                    }
                    // Every store limit starts at 0 bought and takes the count and weight of a
                    // DETAIL item whose VC_CATEGORY equals its goodsType. If several items match,
                    // the last one wins, and limits with no match stay at 0.
                    foreach (var o in goodsLimitInfoList)
                    {
                        o.hasBuyCount = "0";
                        o.hasBuyWeight = "0";

                        // A reply without DETAIL leaves every limit at 0 bought, and the limits
                        // are still added to the result.
                        if (response.Message.MessageBody.DETAIL != null)
                        {
                            foreach (var item in response.Message.MessageBody.DETAIL)
                            {
                                if (o.goodsType == item.VC_CATEGORY)
                                {
                                    o.hasBuyCount = item.N_AMOUNT.ToString();
                                    o.hasBuyWeight = item.N_WEIGHT.ToString();
                                }
                            }
                        }
                        orderIdentityInfo.goodsLimitInfos.Add(o);
                    }
                }
                else
                {
                    // Under TEST_KAB two fixed categories, 10 and 20, are added with fixed limits
                    // and bought figures, plus fixed yearly totals. No store limit list is read on
                    // this path.
                    R_IdentityBuyGoodsInfo goodsLimitInfo1 = new R_IdentityBuyGoodsInfo();
                    goodsLimitInfo1.goodsType = "10";
                    goodsLimitInfo1.goodsTypeName = "化妆品";
                    goodsLimitInfo1.limitCount = "999";
                    goodsLimitInfo1.limitWeight = "999";
                    goodsLimitInfo1.hasBuyCount = "10";
                    goodsLimitInfo1.hasBuyWeight = "20";
                    orderIdentityInfo.goodsLimitInfos.Add(goodsLimitInfo1);

                    R_IdentityBuyGoodsInfo goodsLimitInfo2 = new R_IdentityBuyGoodsInfo();
                    goodsLimitInfo2.goodsType = "20";
                    goodsLimitInfo2.goodsTypeName = "电子产品";
                    goodsLimitInfo2.limitCount = "9999";
                    goodsLimitInfo2.limitWeight = "9999";
                    goodsLimitInfo2.hasBuyCount = "100";
                    goodsLimitInfo2.hasBuyWeight = "200";
                    orderIdentityInfo.goodsLimitInfos.Add(goodsLimitInfo2);

                    orderIdentityInfo.taxCountYear = "3";
                    orderIdentityInfo.taxedMoney = "1000.1";
                    orderIdentityInfo.buyTimes = "1";
                    orderIdentityInfo.unUseTaxMoney = (CommonUtils.MoneyToDouble(freeTaxLimitConfig.gmjexz) - double.Parse(orderIdentityInfo.taxedMoney)).ToString();
                }

                // Limits are saved in their own transaction whenever any exist, using the caller's
                // orderNo, which may be empty. A failed save returns false and leaves the query
                // result set.
                if (orderIdentityInfo.goodsLimitInfos != null && orderIdentityInfo.goodsLimitInfos.Count > 0)
                {
                    IDataProvider provider = DbHelper.PosProvider();
                    bool flag = false;
                    try
                    {
                        DbHelper.BeginTransaction(provider);
                        flag = TaxOrderDB.UpdatePos_MSDAndPos_MSD_LB(provider, int.Parse(paramInfo.storeCode), paramInfo.orderNo, orderIdentityInfo, out msgInfo);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("保存顾客限购信息出错！", ex);
                        flag = false;
                    }
                    finally
                    {
                        if (!flag)
                        {
                            DbHelper.RollBackTransaction(provider);
                        }
                        else
                        {
                            DbHelper.CommitTransaction(provider);
                        }
                    }
                    if (!flag)
                    {
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("查询顾客限购信息出错！" + paramInfo.orderNo, ex);
                orderIdentityInfo = null;
                msgInfo = ErrorMsg.E1002("查询顾客限购信息出错！", "", ex, "");
                return false;
            }
            // The high-risk warning is returned only when no other message is pending. Otherwise
            // the message left by the last lookup is what the caller sees.
            if (msgInfoHN != null && msgInfo == null)
            {
                msgInfo = msgInfoHN;
            }
            return true;
        }

        /// <summary>
        /// 推送销售单到口岸办
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Order_KAB_Sale(TicketInfo ticketInfo, out MsgInfo msgInfo, string xsxph = "")
        {
            // Pushes a completed sale to the port interface. The saved trip, found by order
            // number, must have an id number, and xsxph defaults to the trip's value. If an
            // offline record of type 0 exists for the order, the request is stored offline and
            // true is returned without sending. A live send that fails with a connection-failure
            // text is also stored offline and counts as success.
            msgInfo = null;

            object GJ_RecvCloudPartner = null;

            // Under TEST_KAB the push is skipped and true is returned, so nothing is sent and
            // nothing is stored offline.
            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                return true;
            }

            try
            {
                VELLAVAN vellavanInfo;
                // A missing till config does not stop the push. Empty shop code, name and number
                // are used instead, so the message id then has no msdbh part.
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    vellavanInfo = new VELLAVAN();
                    vellavanInfo.msdbm = "";
                    vellavanInfo.msdmc = "";
                    vellavanInfo.msdbh = "";
                }
                // The source flag is "1" for the four listed order sources and "0" otherwise; here
                // it is compared as an int.
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }

                // Id layout: channel, sale type, msdbh, source flag, "0", and a 17-digit timestamp
                // to milliseconds.
                string MessageId = HNKAB_ChannelType + HNKAB_TypeSale + vellavanInfo.msdbh + _ddly + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                // The saved trip provides every visitor field and the flight fields. A missing
                // trip or an empty id number stops the push.
                ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                if (ticketInfo.PassengerInfo == null || string.IsNullOrEmpty(ticketInfo.PassengerInfo.idNo))
                {
                    msgInfo = ErrorMsg.E2001("未查询到旅客信息！");
                    return false;
                }
                LogHelper.Info("Order_KAB_Sale!" + ticketInfo.OrderNo + "  OldOrderNo=" + ticketInfo.OldOrderNo, xsxph + "  ticketInfo.PassengerInfo.xsxph" + ticketInfo.PassengerInfo.xsxph);
                // An explicit xsxph argument wins over the one stored on the trip; LockKABED
                // passes the value it has just written.
                if (string.IsNullOrEmpty(xsxph))
                {
                    xsxph = ticketInfo.PassengerInfo.xsxph;
                }

                // The salesperson name is loaded from the order's stored record when the ticket
                // has none.
                if (ticketInfo.SKYInfo == null || string.IsNullOrEmpty(ticketInfo.SKYInfo.PersonName))
                {
                    ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                }

                #region 口岸销售单推送

                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = ticketInfo.OrderNo;
                cYInterfaceData.Sktno = ticketInfo.VellavanNo;
                cYInterfaceData.StoreId = ticketInfo.StoreCode;
                cYInterfaceData.TradeType = HNKAB_NameSale;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                // The request carries the visitor, the sale number (xsxph), the shop, the local
                // flag, the flight, the sale time and the totals, followed by one goods line per
                // category entry.
                Request_Sale request = new Request_Sale();
                request.Message.MessageHead.MessageId = MessageId + HNKAB_NameSale;
                request.Message.MessageHead.MessageType = HNKAB_TypeSale;
                request.Message.MessageBody.SHSALES.VC_INPUTID = MessageId;
                request.Message.MessageBody.SHSALES.VC_VISITORSNAME = ticketInfo.PassengerInfo.passengerName;
                request.Message.MessageBody.SHSALES.VC_VISITORSTYPE = ticketInfo.PassengerInfo.idType.ToString();
                request.Message.MessageBody.SHSALES.VC_VISITORSID = ticketInfo.PassengerInfo.idNo;
                request.Message.MessageBody.SHSALES.VC_SALESVOTES = xsxph;
                request.Message.MessageBody.SHSALES.VC_SHOPID = vellavanInfo.msdbm;
                request.Message.MessageBody.SHSALES.VC_SHOPCNNAME = vellavanInfo.msdmc;
                // VC_LOCAL is "1" when local contains 非海南 or does not contain 海南, and "0"
                // otherwise. Unlike the quota query, an empty value is not tested for first.
                if (ticketInfo.PassengerInfo.local.IndexOf("非海南") >= 0 || ticketInfo.PassengerInfo.local.IndexOf("海南") < 0)
                {
                    request.Message.MessageBody.SHSALES.VC_LOCAL = "1";
                }
                else
                {
                    request.Message.MessageBody.SHSALES.VC_LOCAL = "0";
                }
                request.Message.MessageBody.SHSALES.VC_FLIGHTS = ticketInfo.PassengerInfo.flightNo;
                // The sale time comes from TJSJ, formatted with a 24-hour clock.
                request.Message.MessageBody.SHSALES.D_SALETIME = ticketInfo.TJSJ.ToString("yyyy-MM-dd HH:mm:ss");
                request.Message.MessageBody.SHSALES.D_LEAVE = ticketInfo.PassengerInfo.leaveDate;
                // MSPTotalMoney goes through MoneyToDouble, and the free-tax count is cast to int.
                request.Message.MessageBody.SHSALES.N_TOTALPRICES = CommonUtils.MoneyToDouble(ticketInfo.MSPTotalMoney);
                request.Message.MessageBody.SHSALES.I_TAXCOUNT = (int)ticketInfo.ZSTotalCount;
                request.Message.MessageBody.SHSALES.VC_INPUTER = ticketInfo.SKYInfo.PersonName;

                // Goods with PromotionGoodsbj "3" are left out of the sale lines.
                foreach (Goods goods in ticketInfo.GoodsList)
                {
                    if (goods.PromotionGoodsbj == "3")
                    {
                        continue;
                    }
                    // For a suit (IsSuit 1) the free count is Freetax_count times Free_tzjs.
                    // Example: 2 suits of 3 pieces report 6. The cast applies to Freetax_count
                    // only.
                    ShSalesGoodsData item = new ShSalesGoodsData();
                    if (goods.IsSuit == 1)
                    {
                        item.I_FREECOUNT = (int)goods.Freetax_count * goods.Free_tzjs;
                    }

                    else
                    {
                        item.I_FREECOUNT = (int)goods.Freetax_count;
                    }
                    item.VC_CATEGORYID = goods.Ms_spdl;
                    // Weight is the unit weight times Freetax_count, and it is not multiplied by
                    // the suit size.
                    item.N_WEIGHT = goods.Weight * goods.Freetax_count;
                    LogHelper.Info("item.N_WEIGHT=" + item.N_WEIGHT + " goods.Weight=" + goods.Weight + " goods.SaleCount=" + goods.SaleCount, "");

                    request.Message.MessageBody.shsalesGoodsData.Add(item);
                }

                cYInterfaceData.Data = request;

                // An existing offline record of type 0, such as one saved by the quota query's
                // fallback, means the whole sale is stored offline and not sent now.
                List<KAB_Offline> kOList = CommonProcTax.Select_KAB_OfflineData(ticketInfo.OrderNo, 0, 0);
                if (kOList != null && kOList.Count > 0)
                {
                    // Every space is stripped from the JSON before storing, including any spaces
                    // inside field values such as the passenger name.
                    if (!CommonProcTax.Save_KAB_OfflineData(ticketInfo.OrderNo, "", 0, JsonHelper.ToJson(cYInterfaceData).Replace(" ", "")))
                    {
                        msgInfo = ErrorMsg.E2001("口岸脱机销售保存失败！");
                        return false;
                    }
                    return true;
                }

                // The reply is serialised again before flag is tested, in the same way as in the
                // quota query.
                bool flag = CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo);
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                // && binds tighter than ||, so this reads as: not flag, or a code that is neither
                // "00" nor "0".
                if (!flag || resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    // A connection failure stores the request offline with type 0, and if the
                    // store works the push counts as success. Any other failure returns the
                    // reply's text.
                    if (CheckKabOffline(resp.ReturnMsg, ""))
                    {

                        if (!CommonProcTax.Save_KAB_OfflineData(ticketInfo.OrderNo, "", 0, JsonHelper.ToJson(cYInterfaceData).Replace(" ", "")))
                        {
                            msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                            return false;
                        }
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                        return false;
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogHelper.Error("销售订单信息推送出错！" + ticketInfo.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("销售订单信息推送出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 手工推送销售单到口岸办
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Order_KAB_Sale_ZD(TicketInfo ticketInfo, out MsgInfo msgInfo, string xsxph = "")
        {
            // Manual resend of a sale. It builds the same message as Order_KAB_Sale but always
            // sends it live, with no offline record lookup and no offline fallback. Any failed
            // call or non-success code returns the reply text.
            msgInfo = null;

            object GJ_RecvCloudPartner = null;

            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                return true;
            }

            try
            {
                VELLAVAN vellavanInfo;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    vellavanInfo = new VELLAVAN();
                    vellavanInfo.msdbm = "";
                    vellavanInfo.msdmc = "";
                    vellavanInfo.msdbh = "";
                }
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                string MessageId = HNKAB_ChannelType + HNKAB_TypeSale + vellavanInfo.msdbh + _ddly + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                if (ticketInfo.PassengerInfo == null || string.IsNullOrEmpty(ticketInfo.PassengerInfo.idNo))
                {
                    msgInfo = ErrorMsg.E2001("未查询到旅客信息！");
                    return false;
                }
                LogHelper.Info("Order_KAB_Sale!" + ticketInfo.OrderNo + "  OldOrderNo=" + ticketInfo.OldOrderNo, xsxph + "  ticketInfo.PassengerInfo.xsxph" + ticketInfo.PassengerInfo.xsxph);
                if (string.IsNullOrEmpty(xsxph))
                {
                    xsxph = ticketInfo.PassengerInfo.xsxph;
                }

                if (ticketInfo.SKYInfo == null || string.IsNullOrEmpty(ticketInfo.SKYInfo.PersonName))
                {
                    ticketInfo.SKYInfo = OrderDB.GetOrderSKY(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                }
                #region 口岸销售单推送

                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = ticketInfo.OrderNo;
                cYInterfaceData.Sktno = ticketInfo.VellavanNo;
                cYInterfaceData.StoreId = ticketInfo.StoreCode;
                cYInterfaceData.TradeType = HNKAB_NameSale;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Sale request = new Request_Sale();
                request.Message.MessageHead.MessageId = MessageId + HNKAB_NameSale;
                request.Message.MessageHead.MessageType = HNKAB_TypeSale;
                request.Message.MessageBody.SHSALES.VC_INPUTID = MessageId;
                request.Message.MessageBody.SHSALES.VC_VISITORSNAME = ticketInfo.PassengerInfo.passengerName;
                request.Message.MessageBody.SHSALES.VC_VISITORSTYPE = ticketInfo.PassengerInfo.idType.ToString();
                request.Message.MessageBody.SHSALES.VC_VISITORSID = ticketInfo.PassengerInfo.idNo;
                request.Message.MessageBody.SHSALES.VC_SALESVOTES = xsxph;
                request.Message.MessageBody.SHSALES.VC_SHOPID = vellavanInfo.msdbm;
                request.Message.MessageBody.SHSALES.VC_SHOPCNNAME = vellavanInfo.msdmc;
                // The raw local value set here is replaced a few lines below by the "1"/"0" rule,
                // so only that rule's result is sent.
                request.Message.MessageBody.SHSALES.VC_LOCAL = ticketInfo.PassengerInfo.local;
                request.Message.MessageBody.SHSALES.VC_FLIGHTS = ticketInfo.PassengerInfo.flightNo;
                request.Message.MessageBody.SHSALES.D_SALETIME = ticketInfo.TJSJ.ToString("yyyy-MM-dd HH:mm:ss");
                request.Message.MessageBody.SHSALES.D_LEAVE = ticketInfo.PassengerInfo.leaveDate;
                request.Message.MessageBody.SHSALES.N_TOTALPRICES = CommonUtils.MoneyToDouble(ticketInfo.MSPTotalMoney);
                request.Message.MessageBody.SHSALES.I_TAXCOUNT = (int)ticketInfo.ZSTotalCount;
                request.Message.MessageBody.SHSALES.VC_INPUTER = ticketInfo.SKYInfo.PersonName;
                if (ticketInfo.PassengerInfo.local.IndexOf("非海南") >= 0 || ticketInfo.PassengerInfo.local.IndexOf("海南") < 0)
                {
                    request.Message.MessageBody.SHSALES.VC_LOCAL = "1";
                }
                else
                {
                    request.Message.MessageBody.SHSALES.VC_LOCAL = "0";
                }
                foreach (Goods goods in ticketInfo.GoodsList)
                {
                    if (goods.PromotionGoodsbj == "3")
                    {
                        continue;
                    }
                    ShSalesGoodsData item = new ShSalesGoodsData();
                    if (goods.IsSuit == 1)
                    {
                        item.I_FREECOUNT = (int)goods.Freetax_count * goods.Free_tzjs;
                    }

                    else
                    {
                        item.I_FREECOUNT = (int)goods.Freetax_count;
                    }
                    item.VC_CATEGORYID = goods.Ms_spdl;
                    item.N_WEIGHT = goods.Weight * goods.Freetax_count;
                    LogHelper.Info("item.N_WEIGHT=" + item.N_WEIGHT + " goods.Weight=" + goods.Weight + " goods.SaleCount=" + goods.SaleCount, "");

                    request.Message.MessageBody.shsalesGoodsData.Add(item);
                }

                cYInterfaceData.Data = request;

                // Any failure is final here, even one with a connection-failure text.
                bool flag = CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo);
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                if (!flag || resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogHelper.Error("销售订单信息手工推送出错！" + ticketInfo.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("销售订单信息手工推送出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 推送退货单到口岸办
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Order_KAB_Refund(TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Pushes a refund. The saved trip belongs to the original order (OldOrderNo) and is
            // picked by that order's xsxph. That xsxph is the only sale reference sent. A
            // connection failure stores the request offline with type 1 and counts as success.
            msgInfo = null;

            object GJ_RecvCloudPartner = null;

            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                return true;
            }
            try
            {
                VELLAVAN vellavanInfo;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    vellavanInfo = new VELLAVAN();
                    vellavanInfo.msdbm = "";
                    vellavanInfo.msdmc = "";
                    vellavanInfo.msdbh = "";
                }
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                // Same id layout as the sale push, with the refund type code.
                string MessageId = HNKAB_ChannelType + HNKAB_TypeRefund + vellavanInfo.msdbh + _ddly + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                int xsxph;
                // GetOrderFlag is called with empty jlbh, till and source values and returns the
                // original order's xsxph, which selects the trip row read next.
                OrderDB.GetOrderFlag(ticketInfo.StoreCode, ticketInfo.OldOrderNo, "", "", "", out xsxph);
                ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OldOrderNo, out msgInfo, xsxph);
                if (ticketInfo.PassengerInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("未查询到旅客信息！");
                    return false;
                }
                LogHelper.Info("Order_KAB_Refund!" + ticketInfo.OrderNo + "  OldOrderNo=" + ticketInfo.OldOrderNo, "  ticketInfo.PassengerInfo.xsxph" + ticketInfo.PassengerInfo.xsxph);

                #region 口岸退货单推送

                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = ticketInfo.OrderNo;
                cYInterfaceData.Sktno = ticketInfo.VellavanNo;
                cYInterfaceData.StoreId = ticketInfo.StoreCode;
                cYInterfaceData.TradeType = HNKAB_NameRefund;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                // The refund message carries only the input id, the original sale number and the
                // shop code.
                Request_Refund request = new Request_Refund();
                request.Message.MessageHead.MessageId = MessageId + HNKAB_NameRefund;
                request.Message.MessageHead.MessageType = HNKAB_TypeRefund;
                request.Message.MessageBody.SHRETREAT.VC_INPUTID = MessageId;
                // The sale number sent is the original order's xsxph, not a number taken from the
                // refund ticket.
                request.Message.MessageBody.SHRETREAT.VC_SALESVOTES = ticketInfo.PassengerInfo.xsxph;
                request.Message.MessageBody.SHRETREAT.VC_SHOPID = vellavanInfo.msdbm;

                cYInterfaceData.Data = request;

                bool flag = CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo);
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                // The same precedence as in the sale push applies: a false call, or a code that is
                // neither "00" nor "0".
                if (!flag || resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    if (CheckKabOffline(resp.ReturnMsg, ""))
                    {
                        // Refunds are stored with type 1, while sales use type 0.
                        if (!CommonProcTax.Save_KAB_OfflineData(ticketInfo.OrderNo, "", 1, JsonHelper.ToJson(cYInterfaceData).Replace(" ", "")))
                        {
                            msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                            return false;
                        }
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                        return false;
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogHelper.Error("退货信息推送出错！" + ticketInfo.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("退货信息推送出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 推送红冲单到口岸办
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Order_KAB_Cancel(TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Reverses a sale at the port interface. If the order still has an offline record of
            // type 0, deleting it is enough and nothing is sent; a failed delete falls through to
            // a live send. A reply whose REPLY text is the fixed 红冲报文已红冲或已退货 message counts as
            // success.
            msgInfo = null;

            object GJ_RecvCloudPartner = null;

            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                return true;
            }
            try
            {
                // A sale that was only stored offline was never sent, so removing its stored
                // record is the whole reversal.
                List<KAB_Offline> kOList = CommonProcTax.Select_KAB_OfflineData(ticketInfo.OrderNo, 0, 0);
                if (kOList != null && kOList.Count > 0)
                {
                    // Only a successful delete returns early. Otherwise the live reversal below is
                    // attempted.
                    if (CommonProcTax.Delete_KAB_OfflineData(ticketInfo.OrderNo, 0))
                    {
                        return true;
                    }
                }

                VELLAVAN vellavanInfo;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    vellavanInfo = new VELLAVAN();
                    vellavanInfo.msdbm = "";
                    vellavanInfo.msdmc = "";
                    vellavanInfo.msdbh = "";
                }
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                // Same id layout as the other pushes, with the callback type code.
                string MessageId = HNKAB_ChannelType + HNKAB_TypeCallBack + vellavanInfo.msdbh + _ddly + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                // The trip is reloaded only when the ticket lacks one with an xsxph. If it still
                // has none, VC_SALESVOTES is left unset.
                if (ticketInfo.PassengerInfo == null || string.IsNullOrEmpty(ticketInfo.PassengerInfo.xsxph))
                {
                    ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                }

                #region 口岸红冲单推送

                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = ticketInfo.OrderNo;
                cYInterfaceData.Sktno = ticketInfo.VellavanNo;
                cYInterfaceData.StoreId = ticketInfo.StoreCode;
                cYInterfaceData.TradeType = HNKAB_NameCallBack;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Cancel request = new Request_Cancel();
                request.Message.MessageHead.MessageId = MessageId + HNKAB_NameCallBack;
                request.Message.MessageHead.MessageType = HNKAB_TypeRefund;
                request.Message.MessageBody.RESCINDED.VC_INPUTID = MessageId;
                if (ticketInfo.PassengerInfo != null)
                {
                    request.Message.MessageBody.RESCINDED.VC_SALESVOTES = ticketInfo.PassengerInfo.xsxph;
                }
                request.Message.MessageBody.RESCINDED.VC_SHOPID = vellavanInfo.msdbm;
                request.Message.MessageBody.RESCINDED.D_SALETIME = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                cYInterfaceData.Data = request;

                // A false call returns at once with its own message. There is no offline check
                // here.
                if (!CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo))
                {
                    return false;
                }
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    // On a non-success code the typed reply is read, and only an exact match of
                    // its REPLY text turns the failure into success.
                    Response_Cancel response1 = JsonHelper.FromJson<Response_Cancel>(JsonHelper.ToJson(resp.Data));
                    if (response1 != null && response1.Message != null
                                    && response1.Message.MessageBody != null && response1.Message.MessageBody.REPLY != null)
                    {
                        if (response1.Message.MessageBody.REPLY.VC_MSGREC == "红冲报文已红冲或已退货")
                        {
                            return true;
                        }
                    }
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogHelper.Error("订单冲红信息推送出错！" + ticketInfo.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("订单冲红信息推送出错！", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 手工推送红冲单到口岸办
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool Order_KAB_Cancel_ZD(TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Manual reversal. It works like Order_KAB_Cancel, but skips the offline record check
            // and always reloads the trip by order number.
            msgInfo = null;

            object GJ_RecvCloudPartner = null;

            string TEST_KAB = ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(TEST_KAB) && TEST_KAB.ToUpper().Equals("Y"))
            {
                return true;
            }

            try
            {
                VELLAVAN vellavanInfo;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavanInfo, out msgInfo);
                if (vellavanInfo == null)
                {
                    vellavanInfo = new VELLAVAN();
                    vellavanInfo.msdbm = "";
                    vellavanInfo.msdmc = "";
                    vellavanInfo.msdbh = "";
                }
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                string MessageId = HNKAB_ChannelType + HNKAB_TypeCallBack + vellavanInfo.msdbh + _ddly + "0" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                // The trip lookup's result is not tested. A missing trip only leaves VC_SALESVOTES
                // unset.
                ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, out msgInfo);
                #region 口岸红冲单推送

                CYInterface_Request cYInterfaceData = new CYInterface_Request();
                cYInterfaceData.Jlbh = ticketInfo.OrderNo;
                cYInterfaceData.Sktno = ticketInfo.VellavanNo;
                cYInterfaceData.StoreId = ticketInfo.StoreCode;
                cYInterfaceData.TradeType = HNKAB_NameCallBack;
                cYInterfaceData.InterfaceId = ((int)HNKAB_InterfaceId.CYLD).ToString();

                Request_Cancel request = new Request_Cancel();
                request.Message.MessageHead.MessageId = MessageId + HNKAB_NameCallBack;
                request.Message.MessageHead.MessageType = HNKAB_TypeRefund;
                request.Message.MessageBody.RESCINDED.VC_INPUTID = MessageId;
                if (ticketInfo.PassengerInfo != null)
                {
                    request.Message.MessageBody.RESCINDED.VC_SALESVOTES = ticketInfo.PassengerInfo.xsxph;
                }
                request.Message.MessageBody.RESCINDED.VC_SHOPID = vellavanInfo.msdbm;
                request.Message.MessageBody.RESCINDED.D_SALETIME = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                cYInterfaceData.Data = request;

                // Failure handling is the same as in Order_KAB_Cancel, including the fixed REPLY
                // text that is treated as success.
                if (!CYInterface_HNKAB.Proc.PosProc.General(JsonHelper.ToJson(cYInterfaceData), ref GJ_RecvCloudPartner, ref msgInfo))
                {
                    return false;
                }
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(GJ_RecvCloudPartner));
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    Response_Cancel response1 = JsonHelper.FromJson<Response_Cancel>(JsonHelper.ToJson(resp.Data));
                    if (response1 != null && response1.Message != null
                                    && response1.Message.MessageBody != null && response1.Message.MessageBody.REPLY != null)
                    {
                        if (response1.Message.MessageBody.REPLY.VC_MSGREC == "红冲报文已红冲或已退货")
                        {
                            return true;
                        }
                    }
                    msgInfo = ErrorMsg.E2001(resp.ReturnMsg);
                    return false;
                }
                #endregion

            }
            catch (Exception ex)
            {
                LogHelper.Error("订单冲红信息推送出错！" + ticketInfo.OrderNo, ex);
                msgInfo = ErrorMsg.E1002("订单冲红信息推送出错！", "", ex, "");
                return false;
            }
            return true;
        }



        /// <summary>
        /// 根据门店订单号获取海关订单推送信息
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="ddly">订单来源</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TaxOrderParam GetTaxOrder(string storeCode, string orderNo, string ddly, out MsgInfo msgInfo)
        {
            // Builds the customs order payload for a stored order. Ticket amounts are in cents and
            // are sent rounded to 2 places after multiplying by 0.01. Example: SaleMoney 123456
            // and TotalTaxMoney 2345 give a totalAmount of 1211.11. On an exception the partly
            // built payload is still returned, with msgInfo set.
            string channelCode = "100002";
            TaxOrderParam taxOrderParam = null;
            msgInfo = null;

            // An empty order number returns null without touching the database.
            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("传入参数无效！");
                return taxOrderParam;
            }

            try
            {
                #region 查询订单信息

                // The order must load with a goods list. Dept code and dept id for the whole order
                // are taken from the first goods line.
                TicketInfo ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(storeCode), orderNo, ddly, out msgInfo);
                if (ticketInfo == null || ticketInfo.GoodsList == null)
                {
                    msgInfo = ErrorMsg.E2001("未找到此订单");
                    return taxOrderParam;
                }
                #endregion

                VELLAVAN vellavan;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);
                if (vellavan == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return taxOrderParam;
                }

                // ddly is "14" when the till's permit_freetax is 1, and "0" otherwise. This
                // overload fills passenger details whatever the value.
                string _ddly = "0";
                if (vellavan.permit_freetax == 1)
                {
                    _ddly = "14";
                }

                #region 销售单预处理
                // 销售单
                taxOrderParam = new TaxOrderParam()
                {
                    orderNum = ticketInfo.OrderNo,
                    channelCode = channelCode,
                    ddly = _ddly,
                    terminal = ticketInfo.VellavanNo,
                    saleNum = "",
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    paymentTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    storeCode = ticketInfo.StoreCode,
                    deptCode = ticketInfo.GoodsList[0].DeptCode,
                    deptId = ticketInfo.GoodsList[0].DeptId.ToString(),
                    deliveryType = (int)HNKAB_DeliveryType.自提,
                    totalAmount = Math.Round((ticketInfo.SaleMoney - ticketInfo.TotalTaxMoney) * 0.01, 2),
                    totalCount = (int)ticketInfo.TotalCount
                };
                // VIP data fills both the buyer and the receiver, with an empty address and
                // district "0".
                if (ticketInfo.Vip != null)
                {
                    taxOrderParam.userId = ticketInfo.Vip.cardId.ToString();
                    taxOrderParam.userName = ticketInfo.Vip.vipName;
                    taxOrderParam.userVipType = ticketInfo.Vip.cardTypeId.ToString();
                    taxOrderParam.userMphone = ticketInfo.Vip.mobile;

                    taxOrderParam.recvUserName = ticketInfo.Vip.vipName;
                    taxOrderParam.recvMphone = ticketInfo.Vip.mobile;
                    taxOrderParam.recvAddress = "";
                    taxOrderParam.districtCode = "0";
                }
                // Status and pay status are always sent as 完成.
                taxOrderParam.status = (int)HNKAB_SaleOrderStatus.完成;
                taxOrderParam.payStatus = (int)HNKAB_PayStatus.完成;


                taxOrderParam.goodsList = new List<CommonTradeGoods>();
                // Every goods line is sent in this overload, including gift lines with
                // PromotionGoodsbj "3".
                foreach (var goods in ticketInfo.GoodsList)
                {
                    CommonTradeGoods commonTradeGoods = new CommonTradeGoods();
                    commonTradeGoods.goodsCode = goods.Code;
                    commonTradeGoods.goodsType = goods.BulkSpType;
                    // originalPrice goes through MoneyToFloat, while price is rounded from cents
                    // times 0.01.
                    commonTradeGoods.originalPrice = CommonUtils.MoneyToFloat(goods.Price);
                    commonTradeGoods.goodsName = goods.Name;
                    commonTradeGoods.storeCode = ticketInfo.StoreCode;
                    commonTradeGoods.barcode = goods.BarCode;
                    commonTradeGoods.inx = goods.CrmInx;
                    commonTradeGoods.tckt_inx = goods.SubTicktInx;
                    commonTradeGoods.packedGoods = "";
                    commonTradeGoods.deptCode = goods.DeptCode;
                    commonTradeGoods.count = goods.SaleCount;
                    // Example: a price of 1999 cents gives 19.99. amount is (SaleMoney - Discount)
                    // times 0.01, so 5000 - 500 gives 45.
                    commonTradeGoods.price = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.amount = Math.Round((goods.SaleMoney - goods.Discount) * 0.01, 2);
                    commonTradeGoods.discount = Math.Round(goods.Discount * 0.01, 2);
                    commonTradeGoods.vipDiscount = Math.Round(goods.MemberDiscount * 0.01, 2);
                    commonTradeGoods.remark = goods.Remark;
                    commonTradeGoods.preferentialAmount = Math.Round(goods.PreferentialMoney * 0.01, 2);
                    commonTradeGoods.category = goods.Ms_spdl;
                    commonTradeGoods.postTax = Math.Round(goods.TaxAmount * 0.01, 2);
                    commonTradeGoods.point = goods.Cent;
                    commonTradeGoods.taxCode = goods.Ms_spxl;
                    commonTradeGoods.taxAmount = goods.Tax_count;
                    commonTradeGoods.taxFreeAmount = goods.Freetax_count;
                    commonTradeGoods.suite = goods.Free_tzjs;
                    commonTradeGoods.isSuit = (int)goods.IsSuit;
                    commonTradeGoods.limit = Math.Round(goods.Xsje_FreeTax * 0.01, 2);
                    commonTradeGoods.taxPrice = Math.Round(goods.Ms_wsjg * 0.01, 2);
                    commonTradeGoods.taxRate = goods.Ms_sl;
                    commonTradeGoods.tax = Math.Round(goods.TaxAmount * 0.01, 2);
                    commonTradeGoods.fullHundredDiscount = Math.Round(goods.DecreaseDiscount * 0.01, 2);
                    commonTradeGoods.fullHundredPromotion = Math.Round(goods.DecreasePreferential * 0.01, 2);
                    commonTradeGoods.packageNo = goods.PackageNo;
                    commonTradeGoods.cmt = Math.Round(goods.ProcessingFee * 0.01, 2);
                    taxOrderParam.goodsList.Add(commonTradeGoods);

                    // passengerInfoItemList gets one entry per distinct packageNo, in the order
                    // first seen. Example: lines with packages A, B, A yield A and B.
                    bool existFlag = false;
                    foreach (var o in taxOrderParam.passengerInfoItemList)
                    {
                        if (commonTradeGoods.packageNo == o.packageNo)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                    if (!existFlag)
                    {
                        PassengerInfoItem pInfo = new PassengerInfoItem();
                        pInfo.packageNo = commonTradeGoods.packageNo;
                        taxOrderParam.passengerInfoItemList.Add(pInfo);
                    }
                    // Each discount bill on a line becomes an item promotion that points back to
                    // the line through tckt_inx and inx.
                    if (goods.DiscountBillList != null)
                    {
                        foreach (var o in goods.DiscountBillList)
                        {
                            CommonItemPromotion commonItemPromotion = new CommonItemPromotion();
                            commonItemPromotion.tckt_inx = commonTradeGoods.tckt_inx;
                            commonItemPromotion.inx = commonTradeGoods.inx;
                            commonItemPromotion.discountRate = o.DiscountRate;
                            commonItemPromotion.refNo = o.Refno.ToString();
                            commonItemPromotion.discountType = o.DiscountType;
                            // Cxhdbh must parse as a long; a value that does not parse throws,
                            // ends the build, and the partial payload is returned.
                            commonItemPromotion.promotionNum = long.Parse(o.Cxhdbh);
                            commonItemPromotion.promotionInx = (long)o.Inx;
                            commonItemPromotion.activityNum = o.BillId.ToString();
                            commonItemPromotion.promotionAmount = Math.Round(o.DiscountMoney * 0.01, 2);
                            taxOrderParam.itemPromotionList.Add(commonItemPromotion);
                            // For a gift discount, fullHundredDiscount is set again to
                            // DecreaseDiscount times 0.01, without the rounding used above.
                            if (o.DiscountType == (int)TicketDisType.赠品优惠)
                            {
                                commonTradeGoods.fullHundredDiscount = goods.DecreaseDiscount * 0.01;
                            }
                        }
                    }
                }

                // Each payment has its tax share split off. Example: PayAmount 10000 with a share
                // of 500 gives a payAmount of 95 and a postTax of 5.
                taxOrderParam.payList = new List<CommonTradePay>();
                foreach (var o in ticketInfo.PayList)
                {
                    CommonTradePay tradePay = new CommonTradePay();
                    tradePay.payAmount = Math.Round((o.PayAmount - o.PayAmount_tax_share) * 0.01, 2);
                    tradePay.payCode = o.PayCode;
                    tradePay.shippingFee = 0.00;
                    tradePay.postTax = Math.Round(o.PayAmount_tax_share * 0.01, 2);
                    taxOrderParam.payList.Add(tradePay);
                }

                // idType defaults to "1" and stays so when the ticket carries no passenger.
                taxOrderParam.passengerInfo = new PassengerInfo();
                taxOrderParam.passengerInfo.idType = "1";
                if (ticketInfo.PassengerInfo != null)
                {
                    taxOrderParam.passengerInfo.pickupType = ticketInfo.PassengerInfo.pickupType;
                    taxOrderParam.passengerInfo.isAircrew = ticketInfo.PassengerInfo.isAircrew;
                    taxOrderParam.passengerInfo.pickupNo = ticketInfo.PassengerInfo.pickupNo;
                    taxOrderParam.passengerInfo.sortNo = ticketInfo.PassengerInfo.sortNo;
                    taxOrderParam.passengerInfo.leaveType = ticketInfo.PassengerInfo.leaveType;
                    taxOrderParam.passengerInfo.passengerName = ticketInfo.PassengerInfo.passengerName;
                    taxOrderParam.passengerInfo.nationality = ticketInfo.PassengerInfo.nationality;
                    taxOrderParam.passengerInfo.birthday = ticketInfo.PassengerInfo.birthday;
                    taxOrderParam.passengerInfo.idType = ticketInfo.PassengerInfo.idType.ToString();
                    taxOrderParam.passengerInfo.idNo = ticketInfo.PassengerInfo.idNo;
                    taxOrderParam.passengerInfo.permitplace = ticketInfo.PassengerInfo.permitplace;
                    // local is sent as a word: 非海南 unless the value contains 海南, does not contain
                    // 非海南 and is not "1".
                    if (ticketInfo.PassengerInfo.local == "1" || ticketInfo.PassengerInfo.local.IndexOf("非海南") >= 0 || ticketInfo.PassengerInfo.local.IndexOf("海南") < 0)
                    {
                        taxOrderParam.passengerInfo.local = "非海南";
                    }
                    else
                    {
                        taxOrderParam.passengerInfo.local = "海南";
                    }
                    taxOrderParam.passengerInfo.flightNo = ticketInfo.PassengerInfo.flightNo;
                    taxOrderParam.passengerInfo.leaveDate = ticketInfo.PassengerInfo.leaveDate;
                    taxOrderParam.passengerInfo.chargeCustoms = ticketInfo.PassengerInfo.chargeCustoms;
                    taxOrderParam.passengerInfo.portCustoms = ticketInfo.PassengerInfo.portCustoms;
                    taxOrderParam.passengerInfo.departureCustoms = ticketInfo.PassengerInfo.departureCustoms;
                    taxOrderParam.passengerInfo.pickupArea = ticketInfo.PassengerInfo.thdd;
                    taxOrderParam.passengerInfo.salesName = ticketInfo.SKYInfo.PersonName;
                    taxOrderParam.passengerInfo.departure = ticketInfo.PassengerInfo.depPort;
                    taxOrderParam.passengerInfo.destination = ticketInfo.PassengerInfo.arrPort;
                    taxOrderParam.passengerInfo.orderTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    taxOrderParam.passengerInfo.isOnline = 0;

                    taxOrderParam.saleNum = ticketInfo.PassengerInfo.xsxph;
                    taxOrderParam.recvMphone = ticketInfo.PassengerInfo.phone;
                    // Post delivery switches the payload to 邮寄上门. This overload adds no shipping
                    // entry.
                    if (ticketInfo.PassengerInfo.deliveryType == (int)DeliveryType.邮寄送货)
                    {
                        taxOrderParam.deliveryType = (int)HNKAB_DeliveryType.邮寄上门;
                    }
                    // The four listed order sources mark the passenger as online.
                    if (ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场 || ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货)
                    {
                        taxOrderParam.passengerInfo.isOnline = 1;
                    }

                    // 查询离岛口岸配置信息
                    LDKA_ConfigInfo ldkaConfig = CommonProcTax.GetConfig_LDKA(ticketInfo.StoreCode, ticketInfo.PassengerInfo.departureCustoms, ticketInfo.PassengerInfo.departureCustomsId, out msgInfo);
                    // When the departure port config is found, its customs ids replace the values
                    // copied from the trip.
                    if (ldkaConfig != null)
                    {
                        taxOrderParam.passengerInfo.chargeCustoms = ldkaConfig.ZGHGID;
                        taxOrderParam.passengerInfo.portCustoms = ldkaConfig.KAHGID;
                        taxOrderParam.passengerInfo.departureCustoms = ldkaConfig.LDKAID;
                    }
                    // When a free-tax config matches the passenger's idType, its id replaces that
                    // idType.
                    FREETAX_ConfigInfo freetaxConfig = CommonProcTax.GetConfig_FREETAX(ticketInfo.StoreCode, "", (int)CertificateType.其它, taxOrderParam.passengerInfo.idType, out msgInfo);
                    if (freetaxConfig != null)
                    {
                        taxOrderParam.passengerInfo.idType = freetaxConfig.id.ToString();
                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                // The exception is logged, and the payload built so far is returned along with the
                // error message.
                msgInfo = ErrorMsg.E2001("免税销售单创建异常！");
                LogHelper.Error("免税销售单创建异常！" + orderNo, ex);
            }
            return taxOrderParam;
        }

        /// <summary>
        /// 根据TicketInfo获取海关订单推送信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static TaxOrderParam GetTaxOrder(TicketInfo ticketInfo, out MsgInfo msgInfo, int giftGoods = 0)
        {
            // Builds the customs payload from an in-memory ticket and can split it in two.
            // giftGoods 0 sends the non-gift lines; giftGoods 1 sends only lines with
            // PromotionGoodsbj "3", under order number "Z" plus OrderNo and with zero amounts. If
            // no line is selected the method returns null, so the caller can skip that half.
            // Passenger details are added only when ddly is "14".
            string channelCode = "100002";
            TaxOrderParam taxOrderParam = null;
            msgInfo = null;

            if (ticketInfo == null || ticketInfo.GoodsList == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return taxOrderParam;
            }

            try
            {
                // ddly "14" needs FreeTax_BJ 1 and the non-gift half. The gift half always sends
                // "0" and so never carries passenger details.
                string _ddly = "0";
                if (ticketInfo.FreeTax_BJ == 1 && giftGoods == 0)
                {
                    _ddly = "14";
                }

                #region 销售单预处理
                // 销售单
                taxOrderParam = new TaxOrderParam()
                {
                    orderNum = ticketInfo.OrderNo,
                    channelCode = channelCode,
                    ddly = _ddly,
                    terminal = ticketInfo.VellavanNo,
                    saleNum = "",
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    paymentTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    storeCode = ticketInfo.StoreCode,
                    deptCode = ticketInfo.GoodsList[0].DeptCode,
                    deptId = ticketInfo.GoodsList[0].DeptId.ToString(),
                    deliveryType = (int)HNKAB_DeliveryType.自提,

                    totalAmount = Math.Round((ticketInfo.SaleMoney - ticketInfo.TotalTaxMoney) * 0.01, 2),
                    totalCount = (int)ticketInfo.TotalCount
                };
                // The gift half gets a "Z" prefix and a zero total, so it never shares an order
                // number with the main half.
                if (giftGoods == 1)
                {
                    taxOrderParam.orderNum = "Z" + taxOrderParam.orderNum;
                    taxOrderParam.totalAmount = 0;
                }
                taxOrderParam.status = (int)HNKAB_SaleOrderStatus.完成;
                taxOrderParam.payStatus = (int)HNKAB_PayStatus.完成;

                taxOrderParam.goodsList = new List<CommonTradeGoods>();
                foreach (var goods in ticketInfo.GoodsList)
                {
                    // A line left out is subtracted from totalCount: bulk items (BulkSpType above
                    // 0) count as 1, and other items by SaleCount. Example: TotalCount 5, with one
                    // gift line of 2 units, gives 3 for the main half.
                    if (giftGoods == 0)
                    {
                        if (goods.PromotionGoodsbj == "3")
                        {
                            if (goods.BulkSpType > 0)
                            {
                                taxOrderParam.totalCount -= 1;
                            }
                            else
                            {
                                taxOrderParam.totalCount -= (int)goods.SaleCount;
                            }
                            continue;
                        }
                    }
                    else
                    {
                        // For the gift half the reverse applies. In the same example, the 3
                        // non-gift units are subtracted and 2 remain.
                        if (goods.PromotionGoodsbj != "3")
                        {
                            if (goods.BulkSpType > 0)
                            {
                                taxOrderParam.totalCount -= 1;
                            }
                            else
                            {
                                taxOrderParam.totalCount -= (int)goods.SaleCount;
                            }
                            continue;
                        }
                    }

                    CommonTradeGoods commonTradeGoods = new CommonTradeGoods();
                    commonTradeGoods.goodsCode = goods.Code;
                    commonTradeGoods.goodsType = goods.BulkSpType;
                    // Here originalPrice is rounded from cents, and taxRate is rounded to 2 places
                    // below.
                    commonTradeGoods.originalPrice = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.goodsName = goods.Name;
                    commonTradeGoods.storeCode = ticketInfo.StoreCode;
                    commonTradeGoods.barcode = goods.BarCode;
                    commonTradeGoods.inx = goods.CrmInx;
                    commonTradeGoods.tckt_inx = goods.SubTicktInx;
                    commonTradeGoods.packedGoods = "";
                    commonTradeGoods.deptCode = goods.DeptCode;
                    commonTradeGoods.count = goods.SaleCount;
                    commonTradeGoods.price = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.amount = Math.Round((goods.SaleMoney - goods.Discount) * 0.01, 2);
                    commonTradeGoods.discount = Math.Round(goods.Discount * 0.01, 2);
                    commonTradeGoods.vipDiscount = Math.Round(goods.MemberDiscount * 0.01, 2);
                    commonTradeGoods.remark = goods.Remark;
                    commonTradeGoods.preferentialAmount = Math.Round(goods.PreferentialMoney * 0.01, 2);
                    commonTradeGoods.category = goods.Ms_spdl;
                    commonTradeGoods.postTax = Math.Round(goods.TaxAmount * 0.01, 2);
                    commonTradeGoods.point = goods.Cent;
                    commonTradeGoods.taxCode = goods.Ms_spxl;
                    commonTradeGoods.taxAmount = goods.Tax_count;
                    commonTradeGoods.taxFreeAmount = goods.Freetax_count;
                    commonTradeGoods.suite = goods.Free_tzjs;
                    commonTradeGoods.isSuit = (int)goods.IsSuit;
                    commonTradeGoods.limit = Math.Round(goods.Xsje_FreeTax * 0.01, 2);
                    commonTradeGoods.taxPrice = Math.Round(goods.Ms_wsjg * 0.01, 2);
                    commonTradeGoods.taxRate = Math.Round(goods.Ms_sl, 2);
                    commonTradeGoods.tax = Math.Round(goods.TaxAmount * 0.01, 2);
                    commonTradeGoods.fullHundredDiscount = Math.Round(goods.DecreaseDiscount * 0.01, 2);
                    commonTradeGoods.fullHundredPromotion = Math.Round(goods.DecreasePreferential * 0.01, 2);
                    commonTradeGoods.packageNo = goods.PackageNo;
                    // cmt is the processing fee minus the gold processing discount, converted from
                    // cents.
                    commonTradeGoods.cmt = Math.Round((goods.ProcessingFee - goods.GoldProcessingDiscount) * 0.01, 2);
                    taxOrderParam.goodsList.Add(commonTradeGoods);

                    bool existFlag = false;
                    foreach (var o in taxOrderParam.passengerInfoItemList)
                    {
                        if (commonTradeGoods.packageNo == o.packageNo)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                    if (!existFlag)
                    {
                        PassengerInfoItem pInfo = new PassengerInfoItem();
                        pInfo.packageNo = commonTradeGoods.packageNo;
                        taxOrderParam.passengerInfoItemList.Add(pInfo);
                    }

                    if (goods.DiscountBillList != null)
                    {
                        foreach (var o in goods.DiscountBillList)
                        {
                            CommonItemPromotion commonItemPromotion = new CommonItemPromotion();
                            commonItemPromotion.tckt_inx = commonTradeGoods.tckt_inx;
                            commonItemPromotion.inx = commonTradeGoods.inx;
                            commonItemPromotion.discountRate = o.DiscountRate;
                            commonItemPromotion.refNo = o.Refno.ToString();
                            commonItemPromotion.discountType = o.DiscountType;
                            commonItemPromotion.activityNum = o.Cxhdbh.ToString();
                            commonItemPromotion.promotionInx = (long)o.Inx;
                            commonItemPromotion.promotionNum = (long)o.BillId;
                            commonItemPromotion.promotionAmount = Math.Round(o.DiscountMoney * 0.01, 2);
                            taxOrderParam.itemPromotionList.Add(commonItemPromotion);
                            if (o.DiscountType == (int)TicketDisType.赠品优惠)
                            {
                                commonTradeGoods.fullHundredDiscount = goods.DecreaseDiscount * 0.01;
                            }
                        }
                    }
                }
                // No selected lines means there is nothing to send for this half, and null is
                // returned instead of an empty payload.
                if (taxOrderParam.goodsList == null || taxOrderParam.goodsList.Count <= 0)
                {
                    taxOrderParam = null;
                    return taxOrderParam;
                }

                taxOrderParam.payList = new List<CommonTradePay>();
                foreach (var o in ticketInfo.PayList)
                {
                    CommonTradePay tradePay = new CommonTradePay();
                    tradePay.payAmount = Math.Round((o.PayAmount - o.PayAmount_tax_share) * 0.01, 2);
                    tradePay.payCode = o.PayCode;
                    tradePay.shippingFee = 0.00;
                    tradePay.postTax = Math.Round(o.PayAmount_tax_share * 0.01, 2);
                    // In the gift half every payment line is kept but sent with zero amount and
                    // zero tax.
                    if (giftGoods == 1)
                    {
                        tradePay.postTax = 0;
                        tradePay.payAmount = 0;
                    }
                    taxOrderParam.payList.Add(tradePay);
                }

                if (ticketInfo.Vip != null)
                {
                    taxOrderParam.userId = ticketInfo.Vip.cardId.ToString();
                    taxOrderParam.userName = ticketInfo.Vip.vipName;
                    taxOrderParam.userVipType = ticketInfo.Vip.cardTypeId.ToString();
                    taxOrderParam.userMphone = ticketInfo.Vip.mobile;

                    taxOrderParam.recvUserName = ticketInfo.Vip.vipName;
                    taxOrderParam.recvMphone = ticketInfo.Vip.mobile;
                    taxOrderParam.recvAddress = "";
                    taxOrderParam.districtCode = "0";
                }
                // Delivery info replaces the buyer and receiver fields set from VIP data; userId
                // is replaced only when it is non-empty.
                if (ticketInfo.DeliveryInfo != null)
                {
                    if (!string.IsNullOrEmpty(ticketInfo.DeliveryInfo.userId))
                    {
                        taxOrderParam.userId = ticketInfo.DeliveryInfo.userId;
                    }
                    taxOrderParam.userName = ticketInfo.DeliveryInfo.userName;
                    taxOrderParam.userVipType = ticketInfo.DeliveryInfo.userMphone;
                    taxOrderParam.userMphone = ticketInfo.DeliveryInfo.userMphone;

                    taxOrderParam.recvUserName = ticketInfo.DeliveryInfo.recvUserName;
                    taxOrderParam.recvMphone = ticketInfo.DeliveryInfo.recvMphone;
                    taxOrderParam.recvAddress = ticketInfo.DeliveryInfo.recvAddress;
                    taxOrderParam.districtCode = ticketInfo.DeliveryInfo.districtCode;
                    // A delivery type of 门店, 自提 or 邮寄上门 switches the payload to 邮寄上门, and that
                    // adds a POST shipping entry below.
                    if (ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.门店 || ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.自提 || ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.邮寄上门)
                    {
                        taxOrderParam.deliveryType = (int)HNKAB_DeliveryType.邮寄上门;
                    }
                }

                taxOrderParam.passengerInfo = new PassengerInfo();
                taxOrderParam.passengerInfo.idType = "1";
                // Passenger details are sent only for ddly "14". Otherwise the passenger holds
                // just the default idType "1".
                if (ticketInfo.PassengerInfo != null && taxOrderParam.ddly == "14")
                {
                    taxOrderParam.passengerInfo.pickupType = ticketInfo.PassengerInfo.pickupType;
                    taxOrderParam.passengerInfo.isAircrew = ticketInfo.PassengerInfo.isAircrew;
                    taxOrderParam.passengerInfo.pickupNo = ticketInfo.PassengerInfo.pickupNo;
                    taxOrderParam.passengerInfo.sortNo = ticketInfo.PassengerInfo.sortNo;
                    taxOrderParam.passengerInfo.leaveType = ticketInfo.PassengerInfo.leaveType;
                    taxOrderParam.passengerInfo.passengerName = ticketInfo.PassengerInfo.passengerName;
                    taxOrderParam.passengerInfo.nationality = ticketInfo.PassengerInfo.nationality;
                    taxOrderParam.passengerInfo.birthday = ticketInfo.PassengerInfo.birthday;
                    taxOrderParam.passengerInfo.idType = ticketInfo.PassengerInfo.idType.ToString();
                    taxOrderParam.passengerInfo.idNo = ticketInfo.PassengerInfo.idNo;
                    taxOrderParam.passengerInfo.permitplace = ticketInfo.PassengerInfo.permitplace;
                    if (ticketInfo.PassengerInfo.local == "1" || ticketInfo.PassengerInfo.local.IndexOf("非海南") >= 0 || ticketInfo.PassengerInfo.local.IndexOf("海南") < 0)
                    {
                        taxOrderParam.passengerInfo.local = "非海南";
                    }
                    else
                    {
                        taxOrderParam.passengerInfo.local = "海南";
                    }

                    taxOrderParam.passengerInfo.flightNo = ticketInfo.PassengerInfo.flightNo;
                    taxOrderParam.passengerInfo.leaveDate = ticketInfo.PassengerInfo.leaveDate;
                    taxOrderParam.passengerInfo.chargeCustoms = ticketInfo.PassengerInfo.chargeCustoms;
                    taxOrderParam.passengerInfo.portCustoms = ticketInfo.PassengerInfo.portCustoms;
                    taxOrderParam.passengerInfo.departureCustoms = ticketInfo.PassengerInfo.departureCustoms;
                    taxOrderParam.passengerInfo.pickupArea = ticketInfo.PassengerInfo.thdd;
                    taxOrderParam.passengerInfo.salesName = ticketInfo.SKYInfo.PersonName;
                    taxOrderParam.passengerInfo.departure = ticketInfo.PassengerInfo.depPort;
                    taxOrderParam.passengerInfo.destination = ticketInfo.PassengerInfo.arrPort;
                    taxOrderParam.passengerInfo.orderTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    taxOrderParam.passengerInfo.isOnline = 0;

                    taxOrderParam.saleNum = ticketInfo.PassengerInfo.xsxph;
                    taxOrderParam.recvMphone = ticketInfo.PassengerInfo.phone;
                    taxOrderParam.passengerInfo.idFaceConfirm = ticketInfo.PassengerInfo.idFaceConfirm;
                    taxOrderParam.passengerInfo.idFaceConfirmid = ticketInfo.PassengerInfo.idFaceConfirmid;
                    if (ticketInfo.PassengerInfo.deliveryType == (int)DeliveryType.邮寄送货)
                    {
                        taxOrderParam.deliveryType = (int)HNKAB_DeliveryType.邮寄上门;
                    }
                    // 寄存 maps to 保税提货. These are tested separately, and a single delivery type
                    // value can match only one of them.
                    if (ticketInfo.PassengerInfo.deliveryType == (int)DeliveryType.寄存)
                    {
                        taxOrderParam.deliveryType = (int)HNKAB_DeliveryType.保税提货;
                    }
                    if (ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场 || ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货)
                    {
                        taxOrderParam.passengerInfo.isOnline = 1;
                    }

                    // 查询离岛口岸配置信息
                    LDKA_ConfigInfo ldkaConfig = CommonProcTax.GetConfig_LDKA(ticketInfo.StoreCode, ticketInfo.PassengerInfo.departureCustoms, ticketInfo.PassengerInfo.departureCustomsId, out msgInfo);
                    if (ldkaConfig != null)
                    {
                        taxOrderParam.passengerInfo.chargeCustoms = ldkaConfig.ZGHGID;
                        taxOrderParam.passengerInfo.portCustoms = ldkaConfig.KAHGID;
                        taxOrderParam.passengerInfo.departureCustoms = ldkaConfig.LDKAID;
                    }
                    FREETAX_ConfigInfo freetaxConfig = CommonProcTax.GetConfig_FREETAX(ticketInfo.StoreCode, "", (int)CertificateType.其它, taxOrderParam.passengerInfo.idType, out msgInfo);
                    if (freetaxConfig != null)
                    {
                        taxOrderParam.passengerInfo.idType = freetaxConfig.id.ToString();
                    }
                }

                // 邮寄配送信息
                if (taxOrderParam.deliveryType == (int)HNKAB_DeliveryType.邮寄上门)
                {
                    // A single shipping entry with company code POST, an empty shipping code and a
                    // zero fee is added for post delivery.
                    CommonTradeShippingList shipPing = new CommonTradeShippingList();
                    shipPing.companyCode = "POST";
                    shipPing.shippingCode = "";
                    shipPing.shippingFee = 0.00f;
                    taxOrderParam.shippingList.Add(shipPing);
                }

                #endregion

            }
            catch (Exception ex)
            {
                // The exception is logged, and the partly built payload is returned with the error
                // message.
                msgInfo = ErrorMsg.E2001("免税销售单创建异常！");
                LogHelper.Error("免税销售单创建异常！" + ticketInfo.OrderNo, ex);
            }
            return taxOrderParam;
        }

        /// <summary>
        /// 根据TicketInfo获取车辆销售单推送信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static VehicleOrderParam GetVehicleOrder(TicketInfo ticketInfo, out MsgInfo msgInfo, int complete = 0)
        {
            // Builds a simpler payload for a vehicle sale. ddly is always "0", there are no tax
            // fields on the goods lines, gift lines are dropped and subtracted from totalCount,
            // and null is returned when no line remains.
            string channelCode = "100002";
            VehicleOrderParam taxOrderParam = null;
            msgInfo = null;

            if (ticketInfo == null || ticketInfo.GoodsList == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return taxOrderParam;
            }

            try
            {
                // ddly never changes from "0" in this method.
                string _ddly = "0";

                #region 销售单预处理
                // 销售单
                taxOrderParam = new VehicleOrderParam()
                {
                    orderNum = ticketInfo.OrderNo,
                    masterNum = "",
                    channelCode = channelCode,
                    ddly = _ddly,
                    terminal = ticketInfo.VellavanNo,
                    saleNum = "",
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    paymentTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    storeCode = ticketInfo.StoreCode,
                    deptCode = ticketInfo.GoodsList[0].DeptCode,
                    deptId = ticketInfo.GoodsList[0].DeptId.ToString(),
                    deliveryType = (int)HNKAB_DeliveryType.自提,
                    totalAmount = Math.Round((ticketInfo.SaleMoney - ticketInfo.TotalTaxMoney) * 0.01, 2),
                    totalCount = (int)ticketInfo.TotalCount
                };
                if (ticketInfo.Vip != null)
                {
                    taxOrderParam.userId = ticketInfo.Vip.cardId.ToString();
                    taxOrderParam.userName = ticketInfo.Vip.vipName;
                    taxOrderParam.userVipType = ticketInfo.Vip.cardTypeId.ToString();
                    taxOrderParam.userMphone = ticketInfo.Vip.mobile;

                    taxOrderParam.recvUserName = ticketInfo.Vip.vipName;
                    taxOrderParam.recvMphone = ticketInfo.Vip.mobile;
                    taxOrderParam.recvAddress = "";
                    taxOrderParam.districtCode = "0";
                }

                // Status and pay status are 完成 whatever complete holds.
                if (complete == 0)
                {
                    taxOrderParam.status = (int)HNKAB_SaleOrderStatus.完成;
                    taxOrderParam.payStatus = (int)HNKAB_PayStatus.完成;
                }
                else
                {
                    taxOrderParam.status = (int)HNKAB_SaleOrderStatus.完成;
                    taxOrderParam.payStatus = (int)HNKAB_PayStatus.完成;
                }

                taxOrderParam.goodsList = new List<CommonTradeGoods>();
                foreach (var goods in ticketInfo.GoodsList)
                {
                    // Gift lines are left out and subtracted from totalCount, using the same bulk
                    // rule as GetTaxOrder.
                    if (goods.PromotionGoodsbj == "3")
                    {
                        if (goods.BulkSpType > 0)
                        {
                            taxOrderParam.totalCount -= 1;
                        }
                        else
                        {
                            taxOrderParam.totalCount -= (int)goods.SaleCount;
                        }
                        continue;
                    }

                    CommonTradeGoods commonTradeGoods = new CommonTradeGoods();
                    commonTradeGoods.goodsCode = goods.Code;
                    commonTradeGoods.goodsType = goods.BulkSpType;
                    commonTradeGoods.originalPrice = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.goodsName = goods.Name;
                    commonTradeGoods.storeCode = ticketInfo.StoreCode;
                    commonTradeGoods.barcode = goods.BarCode;
                    commonTradeGoods.inx = goods.CrmInx;
                    commonTradeGoods.tckt_inx = goods.SubTicktInx;
                    commonTradeGoods.packedGoods = "";
                    commonTradeGoods.deptCode = goods.DeptCode;
                    commonTradeGoods.count = goods.SaleCount;
                    commonTradeGoods.price = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.amount = Math.Round((goods.SaleMoney - goods.Discount) * 0.01, 2);
                    commonTradeGoods.discount = Math.Round(goods.Discount * 0.01, 2);
                    commonTradeGoods.vipDiscount = Math.Round(goods.MemberDiscount * 0.01, 2);
                    commonTradeGoods.remark = goods.Remark;
                    commonTradeGoods.preferentialAmount = Math.Round(goods.PreferentialMoney * 0.01, 2);
                    taxOrderParam.goodsList.Add(commonTradeGoods);
                    if (goods.DiscountBillList != null)
                    {
                        foreach (var o in goods.DiscountBillList)
                        {
                            CommonItemPromotion commonItemPromotion = new CommonItemPromotion();
                            commonItemPromotion.tckt_inx = commonTradeGoods.tckt_inx;
                            commonItemPromotion.inx = commonTradeGoods.inx;
                            commonItemPromotion.discountRate = o.DiscountRate;
                            commonItemPromotion.refNo = o.Refno.ToString();
                            commonItemPromotion.discountType = o.DiscountType;
                            commonItemPromotion.activityNum = o.Cxhdbh.ToString();
                            commonItemPromotion.promotionInx = (long)o.Inx;
                            commonItemPromotion.promotionNum = (long)o.BillId;
                            commonItemPromotion.promotionAmount = Math.Round(o.DiscountMoney * 0.01, 2);
                            taxOrderParam.itemPromotionList.Add(commonItemPromotion);
                            if (o.DiscountType == (int)TicketDisType.赠品优惠)
                            {
                                commonTradeGoods.fullHundredDiscount = goods.DecreaseDiscount * 0.01;
                            }
                        }
                    }
                }
                // No remaining lines returns null.
                if (taxOrderParam.goodsList == null || taxOrderParam.goodsList.Count <= 0)
                {
                    taxOrderParam = null;
                    return taxOrderParam;
                }

                taxOrderParam.payList = new List<CommonTradePay>();
                foreach (var o in ticketInfo.PayList)
                {
                    CommonTradePay tradePay = new CommonTradePay();
                    tradePay.payAmount = Math.Round((o.PayAmount - o.PayAmount_tax_share) * 0.01, 2);
                    tradePay.payCode = o.PayCode;
                    tradePay.shippingFee = 0.00;
                    tradePay.postTax = Math.Round(o.PayAmount_tax_share * 0.01, 2);
                    taxOrderParam.payList.Add(tradePay);
                }

                // Delivery info replaces the buyer and receiver fields, and the three listed
                // delivery types switch to 邮寄上门.
                if (ticketInfo.DeliveryInfo != null)
                {
                    if (!string.IsNullOrEmpty(ticketInfo.DeliveryInfo.userId))
                    {
                        taxOrderParam.userId = ticketInfo.DeliveryInfo.userId;
                    }
                    taxOrderParam.userName = ticketInfo.DeliveryInfo.userName;
                    taxOrderParam.userVipType = ticketInfo.DeliveryInfo.userMphone;
                    taxOrderParam.userMphone = ticketInfo.DeliveryInfo.userMphone;

                    taxOrderParam.recvUserName = ticketInfo.DeliveryInfo.recvUserName;
                    taxOrderParam.recvMphone = ticketInfo.DeliveryInfo.recvMphone;
                    taxOrderParam.recvAddress = ticketInfo.DeliveryInfo.recvAddress;
                    taxOrderParam.districtCode = ticketInfo.DeliveryInfo.districtCode;
                    if (ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.门店 || ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.自提 || ticketInfo.DeliveryInfo.deliveryType == (int)HNKAB_DeliveryType.邮寄上门)
                    {
                        taxOrderParam.deliveryType = (int)HNKAB_DeliveryType.邮寄上门;
                    }
                }

                // 邮寄配送信息
                if (taxOrderParam.deliveryType == (int)HNKAB_DeliveryType.邮寄上门)
                {
                    // Post delivery gets the same single POST entry with a zero fee.
                    CommonTradeShippingList shipPing = new CommonTradeShippingList();
                    shipPing.companyCode = "POST";
                    shipPing.shippingCode = "";
                    shipPing.shippingFee = 0.00f;
                    taxOrderParam.shippingList.Add(shipPing);
                }
                #endregion

                // Only the order number of vehicleOrderInfo is filled here.
                taxOrderParam.vehicleOrderInfo.orderNum = ticketInfo.OrderNo;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("星河车业销售单创建异常！");
                LogHelper.Error("星河车业销售单创建异常！" + ticketInfo.OrderNo, ex);
            }
            return taxOrderParam;
        }

        /// <summary>
        /// 根据门店订单号获取海关退货单推送信息
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="ddly">订单来源</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TaxOrderRefundParam GetTaxOrderRefund(string storeCode, string orderNo, string ddly, out MsgInfo msgInfo)
        {
            // Builds the refund payload for a stored refund ticket. orderNum is the original order
            // and refundOrderNum is this ticket. Math.Abs makes every amount positive. Example:
            // SaleMoney -25050 gives money 250.5. Here money includes tax, and each payment is
            // sent whole with no tax split.
            string channelCode = "100002";
            TaxOrderRefundParam taxOrderParam = null;
            msgInfo = null;

            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("传入参数无效！");
                return taxOrderParam;
            }

            try
            {
                #region 查询订单信息

                // Unlike the sale overload, a missing goods list is not tested here; GoodsList is
                // read in the loop below.
                TicketInfo ticketInfo = OrderDB.GetOrderInfoAll(int.Parse(storeCode), orderNo, ddly, out msgInfo);
                if (ticketInfo == null)
                {
                    msgInfo = ErrorMsg.E2001("未找到此订单");
                    return taxOrderParam;
                }
                #endregion

                VELLAVAN vellavan;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);
                if (vellavan == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return taxOrderParam;
                }
                #region 订单预处理

                // 销售单
                taxOrderParam = new TaxOrderRefundParam()
                {
                    orderNum = ticketInfo.OldOrderNo,
                    refundOrderNum = ticketInfo.OrderNo,
                    channelCode = channelCode,
                    saleNum = ticketInfo.Jlbh.ToString(),
                    remark = ticketInfo.Remark,
                    money = Math.Abs(Math.Round(ticketInfo.SaleMoney * 0.01, 2)),
                    count = 0,
                    status = (int)HNKAB_RetreatStatus.售后接受,
                    refundstatus = (int)HNKAB_RetreatStatus.海关已放行,
                    terminal = ticketInfo.VellavanNo
                };
                // The source flag is "1" for the four listed order sources, as in the pushes.
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                // saleNum replaces the Jlbh value set above: msdbh, the source flag, 6 characters
                // of OrderNo from index 2, OrderNo from index 9 onward, and the current time as
                // HHmmss. Example: AB123456X789 contributes 123456 and 789. An OrderNo shorter
                // than 9 characters makes Substring throw.
                taxOrderParam.saleNum = vellavan.msdbh + _ddly + ticketInfo.OrderNo.Substring(2, 6) + ticketInfo.OrderNo.Substring(9) + DateTime.Now.ToString("HHmmss");

                taxOrderParam.goodsList = new List<CommonTradeGoods>();
                foreach (var goods in ticketInfo.GoodsList)
                {
                    CommonTradeGoods commonTradeGoods = new CommonTradeGoods();
                    commonTradeGoods.goodsCode = goods.Code;
                    commonTradeGoods.goodsType = goods.BulkSpType;
                    commonTradeGoods.originalPrice = (float)CommonUtils.MoneyToFloat(goods.Price);
                    commonTradeGoods.goodsName = goods.Name;
                    commonTradeGoods.storeCode = ticketInfo.StoreCode;
                    commonTradeGoods.barcode = goods.BarCode;
                    commonTradeGoods.inx = goods.CrmInx;
                    commonTradeGoods.tckt_inx = goods.SubTicktInx;
                    commonTradeGoods.packedGoods = "";
                    commonTradeGoods.deptCode = goods.DeptCode;
                    // Counts and amounts go through Math.Abs, so refund lines are sent as positive
                    // numbers.
                    commonTradeGoods.count = Math.Abs(goods.SaleCount);
                    commonTradeGoods.price = Math.Abs(Math.Round(goods.Price * 0.01, 2));
                    commonTradeGoods.amount = Math.Abs(Math.Round((goods.SaleMoney - goods.Discount) * 0.01, 2));
                    commonTradeGoods.discount = Math.Abs(Math.Round(goods.Discount * 0.01, 2));
                    commonTradeGoods.vipDiscount = Math.Abs(Math.Round(goods.MemberDiscount * 0.01, 2));
                    commonTradeGoods.remark = goods.Remark;
                    commonTradeGoods.preferentialAmount = Math.Abs(Math.Round(goods.PreferentialMoney * 0.01, 2));
                    commonTradeGoods.category = goods.Ms_spdl;
                    commonTradeGoods.postTax = Math.Abs(Math.Round(goods.TaxAmount * 0.01, 2));
                    commonTradeGoods.taxCode = goods.Ms_spxl;
                    commonTradeGoods.taxAmount = goods.Tax_count;
                    commonTradeGoods.taxFreeAmount = goods.Freetax_count;
                    commonTradeGoods.suite = (float)goods.Free_tzjs;
                    commonTradeGoods.isSuit = (int)goods.IsSuit;
                    commonTradeGoods.point = Math.Abs(Math.Round((double)goods.Cent, 2));
                    // These later assignments replace the unsigned counts set just above with
                    // their absolute values.
                    commonTradeGoods.taxAmount = Math.Abs(goods.Tax_count);
                    commonTradeGoods.taxFreeAmount = Math.Abs(goods.Freetax_count);
                    commonTradeGoods.limit = Math.Abs(Math.Round(goods.Xsje_FreeTax * 0.01, 2));
                    commonTradeGoods.taxPrice = Math.Abs(Math.Round(goods.Ms_wsjg * 0.01, 2));
                    commonTradeGoods.taxRate = goods.Ms_sl;
                    commonTradeGoods.tax = Math.Abs(Math.Round(goods.TaxAmount * 0.01, 2));
                    commonTradeGoods.fullHundredDiscount = Math.Abs(Math.Round(goods.DecreaseDiscount * 0.01, 2));
                    commonTradeGoods.fullHundredPromotion = Math.Abs(Math.Round(goods.DecreasePreferential * 0.01, 2));
                    commonTradeGoods.packageNo = goods.PackageNo;
                    // cmt is not passed through Math.Abs, so a negative fee difference stays
                    // negative.
                    commonTradeGoods.cmt = Math.Round((goods.ProcessingFee - goods.GoldProcessingDiscount) * 0.01, 2);
                    taxOrderParam.goodsList.Add(commonTradeGoods);

                    bool existFlag = false;
                    foreach (var o in taxOrderParam.passengerInfoItemList)
                    {
                        if (commonTradeGoods.packageNo == o.packageNo)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                    if (!existFlag)
                    {
                        PassengerInfoItem pInfo = new PassengerInfoItem();
                        pInfo.packageNo = commonTradeGoods.packageNo;
                        taxOrderParam.passengerInfoItemList.Add(pInfo);
                    }
                    if (goods.DiscountBillList != null)
                    {
                        foreach (var o in goods.DiscountBillList)
                        {
                            CommonItemPromotion commonItemPromotion = new CommonItemPromotion();
                            commonItemPromotion.tckt_inx = commonTradeGoods.tckt_inx;
                            commonItemPromotion.inx = commonTradeGoods.inx;
                            commonItemPromotion.discountRate = o.DiscountRate;
                            commonItemPromotion.refNo = o.Refno.ToString();
                            commonItemPromotion.discountType = o.DiscountType;
                            commonItemPromotion.promotionNum = long.Parse(o.Cxhdbh);
                            commonItemPromotion.promotionInx = (long)o.Inx;
                            commonItemPromotion.activityNum = o.BillId.ToString();
                            commonItemPromotion.promotionAmount = Math.Abs(Math.Round(o.DiscountMoney * 0.01, 2));
                            taxOrderParam.itemPromotionList.Add(commonItemPromotion);
                            if (o.DiscountType == (int)TicketDisType.赠品优惠)
                            {
                                commonTradeGoods.fullHundredDiscount = Math.Round(goods.DecreaseDiscount * 0.01, 2);
                            }
                        }
                    }
                }

                // Each payment is sent as the absolute value of PayAmount times 0.01, with no tax
                // share split out.
                taxOrderParam.payList = new List<CommonTradePay>();
                foreach (var o in ticketInfo.PayList)
                {
                    CommonTradePay tradePay = new CommonTradePay();
                    // Example: PayAmount -8800 gives a payAmount of 88.
                    tradePay.payAmount = Math.Abs(Math.Round(o.PayAmount * 0.01, 2));
                    tradePay.payCode = o.PayCode;
                    tradePay.shippingFee = 0.00;
                    taxOrderParam.payList.Add(tradePay);
                }
                #endregion
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("免税退货单创建异常！");
                LogHelper.Error("免税退货单创建异常！" + orderNo, ex);
            }
            return taxOrderParam;
        }

        /// <summary>
        /// 根据TicketInfo获取海关退货单推送信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static TaxOrderRefundParam GetTaxOrderRefund(TicketInfo ticketInfo, out MsgInfo msgInfo, int giftGoods = 0)
        {
            // Ticket-based refund payload with the same gift split as GetTaxOrder: "Z" on both
            // order numbers and zero money for the gift half, and null when no line is selected.
            // money leaves out TotalTaxMoney and each payment has its tax share split off. count
            // stays 0 whichever lines are skipped.
            string channelCode = "100002";
            TaxOrderRefundParam taxOrderParam = null;
            msgInfo = null;

            if (ticketInfo == null)
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return taxOrderParam;
            }

            try
            {
                VELLAVAN vellavan;
                VELLAVANProc.GetVELLAVANInfo(ticketInfo.VellavanNo, ticketInfo.StoreCode, out vellavan, out msgInfo);
                if (vellavan == null)
                {
                    msgInfo = ErrorMsg.E2001("没有查到款台配置");
                    return taxOrderParam;
                }
                #region 订单预处理

                // 销售单
                taxOrderParam = new TaxOrderRefundParam()
                {
                    orderNum = ticketInfo.OldOrderNo,
                    refundOrderNum = ticketInfo.OrderNo,
                    channelCode = channelCode,
                    saleNum = ticketInfo.Jlbh.ToString(),
                    remark = ticketInfo.Remark,
                    orderTime = ticketInfo.KSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    paymentTime = ticketInfo.JSSJ.ToString("yyyy-MM-dd HH:mm:ss"),
                    money = Math.Abs(Math.Round((ticketInfo.SaleMoney - ticketInfo.TotalTaxMoney) * 0.01, 2)),
                    count = 0,
                    status = (int)HNKAB_RetreatStatus.售后接受,
                    refundstatus = (int)HNKAB_RetreatStatus.海关已放行,
                    terminal = ticketInfo.VellavanNo
                };
                // The gift half gets prefixed order and refund numbers so that it pairs with the
                // gift half of the original sale.
                if (giftGoods == 1)
                {
                    taxOrderParam.orderNum = "Z" + taxOrderParam.orderNum;
                    taxOrderParam.refundOrderNum = "Z" + taxOrderParam.refundOrderNum;
                    taxOrderParam.money = 0;

                }
                string _ddly = "0";
                if (ticketInfo.Ddly == (int)OrderSource.航班管家 || ticketInfo.Ddly == (int)OrderSource.线上提货
                    || ticketInfo.Ddly == (int)OrderSource.门店自助 || ticketInfo.Ddly == (int)OrderSource.国际机场)
                {
                    _ddly = "1";
                }
                // saleNum is built in the same way as in the order-number overload: msdbh, source
                // flag, OrderNo slices and HHmmss.
                taxOrderParam.saleNum = vellavan.msdbh + _ddly + ticketInfo.OrderNo.Substring(2, 6) + ticketInfo.OrderNo.Substring(9) + DateTime.Now.ToString("HHmmss");

                taxOrderParam.goodsList = new List<CommonTradeGoods>();
                foreach (var goods in ticketInfo.GoodsList)
                {
                    // giftGoods 0 drops gift lines and giftGoods 1 keeps only gift lines. Unlike
                    // the sale payload, no count is adjusted.
                    if (giftGoods == 0)
                    {
                        if (goods.PromotionGoodsbj == "3")
                        {
                            continue;

                        }
                    }
                    else
                    {
                        if (goods.PromotionGoodsbj != "3")
                        {
                            continue;
                        }
                    }

                    CommonTradeGoods commonTradeGoods = new CommonTradeGoods();
                    commonTradeGoods.goodsCode = goods.Code;
                    commonTradeGoods.goodsType = goods.BulkSpType;
                    commonTradeGoods.originalPrice = Math.Round(goods.Price * 0.01, 2);
                    commonTradeGoods.goodsName = goods.Name;
                    commonTradeGoods.storeCode = ticketInfo.StoreCode;
                    commonTradeGoods.barcode = goods.BarCode;
                    commonTradeGoods.inx = goods.CrmInx;
                    commonTradeGoods.tckt_inx = goods.SubTicktInx;
                    commonTradeGoods.packedGoods = "";
                    commonTradeGoods.deptCode = goods.DeptCode;
                    commonTradeGoods.count = Math.Abs(goods.SaleCount);
                    commonTradeGoods.price = Math.Abs(Math.Round(goods.Price * 0.01, 2));
                    commonTradeGoods.amount = Math.Abs(Math.Round((goods.SaleMoney - goods.Discount) * 0.01, 2));
                    commonTradeGoods.discount = Math.Abs(Math.Round(goods.Discount * 0.01, 2));
                    commonTradeGoods.vipDiscount = Math.Abs(Math.Round(goods.MemberDiscount * 0.01, 2));
                    commonTradeGoods.remark = goods.Remark;
                    commonTradeGoods.preferentialAmount = Math.Abs(Math.Round(goods.PreferentialMoney * 0.01, 2));
                    commonTradeGoods.category = goods.Ms_spdl;
                    commonTradeGoods.postTax = Math.Abs(Math.Round(goods.TaxAmount * 0.01, 2));
                    commonTradeGoods.taxCode = goods.Ms_spxl;
                    // The free-tax count is assigned twice, with the same absolute value both
                    // times.
                    commonTradeGoods.taxFreeAmount = Math.Abs(goods.Freetax_count);
                    commonTradeGoods.suite = (float)goods.Free_tzjs;
                    commonTradeGoods.isSuit = (int)goods.IsSuit;
                    commonTradeGoods.point = Math.Abs(Math.Round((double)goods.Cent, 2));
                    commonTradeGoods.taxAmount = Math.Abs(goods.Tax_count);
                    commonTradeGoods.taxFreeAmount = Math.Abs(goods.Freetax_count);
                    commonTradeGoods.limit = Math.Abs(Math.Round(goods.Xsje_FreeTax * 0.01, 2));
                    commonTradeGoods.taxPrice = Math.Abs(Math.Round(goods.Ms_wsjg * 0.01, 2));
                    commonTradeGoods.taxRate = Math.Round(goods.Ms_sl, 2);
                    commonTradeGoods.tax = Math.Abs(Math.Round(goods.TaxAmount * 0.01, 2));
                    commonTradeGoods.fullHundredDiscount = Math.Abs(Math.Round(goods.DecreaseDiscount * 0.01, 2));
                    commonTradeGoods.fullHundredPromotion = Math.Abs(Math.Round(goods.DecreasePreferential * 0.01, 2));
                    commonTradeGoods.packageNo = goods.PackageNo;
                    commonTradeGoods.cmt = Math.Round((goods.ProcessingFee - goods.GoldProcessingDiscount) * 0.01, 2);
                    taxOrderParam.goodsList.Add(commonTradeGoods);

                    bool existFlag = false;
                    foreach (var o in taxOrderParam.passengerInfoItemList)
                    {
                        if (commonTradeGoods.packageNo == o.packageNo)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                    if (!existFlag)
                    {
                        PassengerInfoItem pInfo = new PassengerInfoItem();
                        pInfo.packageNo = commonTradeGoods.packageNo;
                        taxOrderParam.passengerInfoItemList.Add(pInfo);
                    }
                    if (goods.DiscountBillList != null)
                    {
                        foreach (var o in goods.DiscountBillList)
                        {
                            CommonItemPromotion commonItemPromotion = new CommonItemPromotion();
                            commonItemPromotion.tckt_inx = commonTradeGoods.tckt_inx;
                            commonItemPromotion.inx = commonTradeGoods.inx;
                            commonItemPromotion.discountRate = o.DiscountRate;
                            commonItemPromotion.refNo = o.Refno.ToString();
                            commonItemPromotion.discountType = o.DiscountType;
                            commonItemPromotion.activityNum = o.Cxhdbh.ToString();
                            commonItemPromotion.promotionInx = (long)o.Inx;
                            commonItemPromotion.promotionNum = (long)o.BillId;
                            commonItemPromotion.promotionAmount = Math.Abs(Math.Round(o.DiscountMoney * 0.01, 2));
                            taxOrderParam.itemPromotionList.Add(commonItemPromotion);
                            if (o.DiscountType == (int)TicketDisType.赠品优惠)
                            {
                                commonTradeGoods.fullHundredDiscount = Math.Round(goods.DecreaseDiscount * 0.01, 2);
                            }
                        }
                    }
                }
                // No selected lines returns null, so the caller can skip this half.
                if (taxOrderParam.goodsList == null || taxOrderParam.goodsList.Count <= 0)
                {
                    taxOrderParam = null;
                    return taxOrderParam;
                }

                taxOrderParam.payList = new List<CommonTradePay>();
                foreach (var o in ticketInfo.PayList)
                {
                    CommonTradePay tradePay = new CommonTradePay();
                    // Example: PayAmount -10600 with a share of -600 gives a payAmount of 100 and
                    // a postTax of 6.
                    tradePay.payAmount = Math.Abs(Math.Round((o.PayAmount - o.PayAmount_tax_share) * 0.01, 2));
                    tradePay.payCode = o.PayCode;
                    tradePay.shippingFee = 0.00;
                    tradePay.postTax = Math.Abs(Math.Round(o.PayAmount_tax_share * 0.01, 2));

                    // The gift half keeps its payment lines but sends them with zero amount and
                    // zero tax.
                    if (giftGoods == 1)
                    {
                        tradePay.postTax = 0;
                        tradePay.payAmount = 0;
                    }

                    taxOrderParam.payList.Add(tradePay);
                }
                #endregion
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("免税退货单创建异常！");
                LogHelper.Error("免税退货单创建异常！" + ticketInfo.OrderNo, ex);
            }
            return taxOrderParam;
        }

        /// <summary>
        /// 更新海关错误更新库存信息
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpdateKCXX(TicketInfo ticketInfo, out MsgInfo msgInfo, bool cancel = false)
        {
            // Sends stock changes for a ticket to the ERP, but only when the store's KCKZFS is one
            // of the two ERP modes; otherwise, or under TEST_ERPKC, it returns true without
            // sending. Lines are merged by dept code and goods code, and the sign of each count
            // depends on Jylx and cancel.
            msgInfo = null;

            // TEST_ERPKC is upper-cased before comparing, so "y" also skips the ERP call.
            string TEST_ERPKC = ConfigurationManager.AppSettings["TEST_ERPKC"];
            if (!string.IsNullOrEmpty(TEST_ERPKC) && TEST_ERPKC.ToUpper().Equals("Y"))
            {
                return true;
            }

            // The store config decides whether ERP stock is used at all. Any other KCKZFS value
            // counts as done.
            ConfigDataItem cdi = ConfigProc.GetConfigData(ticketInfo.StoreCode, out msgInfo);
            if (cdi.KCKZFS != (int)KCKZFS.总部erp && cdi.KCKZFS != (int)KCKZFS.矩阵erp)
            {
                return true;
            }

            // Lines are cloned, so the ticket's goods are never changed. The first line of each
            // dept and code pair accumulates the rest. Example: lines of 2 and 3 units become one
            // line of 5.
            List<Goods> goodsList = new List<Goods>();
            foreach (var o in ticketInfo.GoodsList)
            {
                Goods goods = (Goods)o.Clone();
                bool existFlag = false;
                foreach (var u in goodsList)
                {
                    if (o.DeptCode == u.DeptCode && o.Code == u.Code)
                    {
                        existFlag = true;
                        u.SaleCount += o.SaleCount;
                    }
                }
                if (!existFlag)
                {
                    goodsList.Add(goods);

                }
            }

            P_GXKC pGxkc = new P_GXKC();
            pGxkc.ORDERNO = ticketInfo.OrderNo;
            pGxkc.DDLX = "0";
            // DDLX is "1" only for Jylx 1 and "0" for every other ticket type.
            if (ticketInfo.Jylx == 1)
            {
                pGxkc.DDLX = "1";
            }
            pGxkc.TYPE = "0";
            // cancel true sets TYPE "1", which flips the sign of every count below.
            if (cancel)
            {
                pGxkc.TYPE = "1";
            }
            foreach (var o in goodsList)
            {
                GXKC_Item item = new GXKC_Item
                {
                    barCode = o.BarCode,
                    spCode = o.Code,
                    bmdm = o.DeptCode
                };
                // Example: a DDLX 0 ticket of 5 units sends 5, and its cancel sends -5. A DDLX 1
                // ticket of -5 sends -5, and its cancel sends 5.
                if (pGxkc.DDLX == "0")
                {
                    if (pGxkc.TYPE == "0")
                    {
                        item.XSSL = Math.Abs((float)o.SaleCount);
                    }
                    else
                    {
                        item.XSSL = -Math.Abs((float)o.SaleCount);
                    }
                }
                else
                {
                    if (pGxkc.TYPE == "0")
                    {
                        item.XSSL = -Math.Abs((float)o.SaleCount);
                    }
                    else
                    {
                        item.XSSL = Math.Abs((float)o.SaleCount);
                    }
                }
                pGxkc.item.Add(item);
            }

            string errStr;
            // The ERP's error text goes into the returned message; a false result sends nothing
            // further.
            bool flag = PlatformService.Proc.PlatformProc.ERP_UpdateKcxx(ticketInfo.StoreCode, ticketInfo.OrderNo, pGxkc, out errStr);
            if (!flag)
            {
                msgInfo = ErrorMsg.E2001("库存更新！", "库存更新失败！" + errStr);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 订单状态查询
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static OrderStatusQueryRes QueryPlatformOrderSataus(string orderNo, int isTradeNo, int orderType, out MsgInfo msgInfo)
        {
            // Asks the platform for an order's status using the fixed channel code. Returns null,
            // with msgInfo set, for an empty order number or on an exception. Otherwise it returns
            // OrderStatusQuery's result as it is.
            string channelCode = "100002";
            OrderStatusQueryRes res = null;
            msgInfo = null;

            if (string.IsNullOrEmpty(orderNo))
            {
                msgInfo = ErrorMsg.E2001("未找到此订单");
                return res;
            }

            try
            {
                OrderStatusQueryReq orderStatus = new OrderStatusQueryReq();
                orderStatus.channelCode = channelCode;
                orderStatus.orderNum = orderNo;
                orderStatus.isTradeNo = isTradeNo;
                orderStatus.orderType = orderType;
                string nowts;
                // The nowts out value is not passed back to the caller.
                res = PlatformService.Proc.PlatformProc.OrderStatusQuery(orderStatus, out nowts);
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("订单状态查询异常！");
                LogHelper.Error("订单状态查询异常！" + orderNo, ex);
            }
            return res;
        }

        /// <summary>
        /// 订单锁库存
        /// </summary>
        /// <returns></returns>
        public static bool LockERPKC(TicketInfo ticketInfo, string guid, out MsgInfo msgInfo)
        {
            // Reserves stock for a ticket with a POS_CH record of kind 海关erp. It first clears the
            // till's records still in 待冲红, then saves a record, applies the stock update, and
            // marks the record 已锁定. If the stock update fails, this order's records in 未锁定 are
            // passed to UnLockERPKC and false is returned.
            msgInfo = null;

            try
            {
                // Pending 待冲红 records for the same till are retried first. Whatever that call
                // returns, the new lock goes on.
                UnLockERPKC(null, ticketInfo.VellavanNo, CH_Status.待冲红, out msgInfo);
                // 保存撤红记录
                bool flag = TaxOrderDB.SavePos_CH(ticketInfo, 0, CHCZLX.海关erp, guid, out msgInfo);
                // Without a saved record nothing is changed in the ERP, so a save failure simply
                // returns false.
                if (!flag)
                {
                    return false;
                }

                // This is the forward stock update (cancel false), so a sale reduces stock in the
                // sign rule of UpdateKCXX.
                flag = UpdateKCXX(ticketInfo, out msgInfo);
                if (!flag)
                {
                    // 更新失败 解锁
                    UnLockERPKC(ticketInfo, ticketInfo.VellavanNo, CH_Status.未锁定, out msgInfo);
                    // The unlock call's message replaces the stock error in msgInfo before
                    // returning.
                    return false;
                }
                // 更新为已锁定
                if (!TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0, (int)CH_Status.已锁定, "已锁定", CHCZLX.海关erp, guid, out msgInfo))
                {
                    // A failed status change is tried once more with the same arguments. Its
                    // result does not affect the return, so the stock stays updated either way.
                    TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0, (int)CH_Status.已锁定, "已锁定", CHCZLX.海关erp, guid, out msgInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("LockERPKC锁库存异常！", ex);
                msgInfo = ErrorMsg.E2001("商品库存锁异常！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 订单解除库存锁
        /// </summary>
        /// <returns></returns>
        public static bool UnLockERPKC(TicketInfo ticketInfo, string sktno, CH_Status status, out MsgInfo msgInfo, int fscs = -1)
        {
            // Reverses stock updates for POS_CH records of kind 海关erp in the given status, for one
            // order or for a whole till when ticketInfo is null. For each sale order found, the
            // goods are reloaded and UpdateKCXX runs with cancel true. Success moves the record
            // from 已锁定 to 已冲红 and then calls MovePos_CH; failure sets it to 待冲红 so that a later
            // lock retries it.
            msgInfo = null;

            try
            {
                List<Order_KAB_ERPKC_Data> chList = null;
                // A null ticket selects every matching record for the till; otherwise the order
                // number and the till both filter the lookup. fscs is passed through to the
                // lookup.
                if (ticketInfo == null)
                {
                    chList = TaxOrderDB.CheckCHOrderInfo("", sktno, CHCZLX.海关erp, (int)status, out msgInfo, fscs);
                }
                else
                {
                    chList = TaxOrderDB.CheckCHOrderInfo(ticketInfo.OrderNo, sktno, CHCZLX.海关erp, (int)status, out msgInfo, fscs);
                }

                if (chList == null || chList.Count <= 0)
                {
                    return true;
                }

                foreach (var o in chList)
                {
                    // ticketInfo is reused for each record, so the caller's object is no longer
                    // referenced after the first record.
                    ticketInfo = OrderDB.GetOrderInfo(int.Parse(o.storeCode), o.orderNo, out msgInfo);
                    if (ticketInfo == null)
                    {
                        continue;
                    }
                    // An order that cannot be loaded is skipped, but one with no goods ends the
                    // whole pass with false and leaves later records untouched.
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(o.storeCode), o.orderNo, out msgInfo);
                    if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                    {
                        return false;
                    }

                    // The trip is loaded but its result is not tested, since the stock reversal
                    // does not use it.
                    ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(o.storeCode), o.orderNo, out msgInfo);

                    // Only sales are reversed. Records for other order types keep their status.
                    if (ticketInfo.Jylx == (int)OrderType.销售单)
                    {
                        bool flag = UpdateKCXX(ticketInfo, out msgInfo, true);
                        if (!flag)
                        {
                            // 更新失败
                            MsgInfo chMsgInfo;
                            // chMsgInfo keeps the stock error in msgInfo from being replaced by
                            // the status update's message.
                            flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.待冲红, "待冲红", CHCZLX.海关erp, o.guid, out chMsgInfo);
                            if (!flag)
                            {
                                flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.待冲红, "待冲红", CHCZLX.海关erp, o.guid, out chMsgInfo);
                            }
                            continue;
                        }
                        // 更新冲红成功
                        flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.已冲红, "已冲红", CHCZLX.海关erp, o.guid, out msgInfo);
                        // A failed move to 已冲红 is tried once more, and MovePos_CH runs only after
                        // one of the two attempts succeeds.
                        if (!flag)
                        {
                            MsgInfo retryMsgInfo;
                            flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.已冲红, "已冲红", CHCZLX.海关erp, o.guid, out retryMsgInfo);
                        }
                        if (flag)
                        {
                            TaxOrderDB.MovePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, o.guid, (int)CH_Status.已冲红, null, (int)CHCZLX.海关erp, out msgInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnLockERPKC解锁库存异常！", ex);
                msgInfo = ErrorMsg.E2001("商品库存解锁异常！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 订单锁额度
        /// </summary>
        /// <returns></returns>
        public static bool LockKABED(TicketInfo ticketInfo, string guid, string xsxph, out MsgInfo msgInfo)
        {
            // Quota counterpart of LockERPKC, using POS_CH records of kind 口岸办. It clears the
            // till's 待冲红 records and saves a record. For a sale it stores xsxph on the order's
            // trip and pushes the sale with Order_KAB_Sale. A failed push unlocks the order's 未锁定
            // records and returns false. Other tickets are only recorded and marked 已锁定.
            msgInfo = null;

            try
            {
                // Pending reversals for the same till are retried first. Whatever that call
                // returns, the lock goes on.
                UnLockKABED(null, ticketInfo.VellavanNo, CH_Status.待冲红, out msgInfo);
                // 保存撤红记录
                bool flag = TaxOrderDB.SavePos_CH(ticketInfo, 0, CHCZLX.口岸办, guid, out msgInfo);
                if (!flag)
                {
                    return false;
                }
                R_OrderIdentityInfo orderIdentityInfo = new R_OrderIdentityInfo();
                // Only sales touch the trip and the port interface.
                if (ticketInfo.Jylx == (int)OrderType.销售单)
                {
                    IDataProvider provider = DbHelper.PosProvider();
                    // The order's trip row is updated with xsxph, and only a true result leads to
                    // the sale push below.
                    flag = TaxOrderDB.UpdateORDER_CertificateInfo(provider, int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, orderIdentityInfo, "", "", "", out msgInfo, xsxph);
                    if (flag)
                    {
                        // 销售
                        flag = Order_KAB_Sale(ticketInfo, out msgInfo, xsxph);
                        // The push receives the same xsxph, so the sale number sent is the one
                        // just written.
                        if (!flag)
                        {
                            // 更新失败 解锁
                            MsgInfo unlockMsgInfo;
                            // unlockMsgInfo keeps the push's error in msgInfo for the caller.
                            UnLockKABED(ticketInfo, ticketInfo.VellavanNo, CH_Status.未锁定, out unlockMsgInfo);
                            return false;
                        }
                    }
                }
                // 更新为已锁定
                if (!TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0, (int)CH_Status.已锁定, "已锁定", CHCZLX.口岸办, guid, out msgInfo))
                {
                    // One retry of the 已锁定 status change, as in LockERPKC.
                    TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0, (int)CH_Status.已锁定, "已锁定", CHCZLX.口岸办, guid, out msgInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("LockKABED锁额度异常！", ex);
                msgInfo = ErrorMsg.E2001("交易额度锁异常！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 订单解除额度锁
        /// </summary>
        /// <returns></returns>
        public static bool UnLockKABED(TicketInfo ticketInfo, string sktno, CH_Status staus, out MsgInfo msgInfo, int fscs = -1)
        {
            // Quota counterpart of UnLockERPKC. Each matched sale order is reversed at the port
            // interface with Order_KAB_Cancel. Success moves the record from 已锁定 to 已冲红 and then
            // calls MovePos_CH; failure sets it to 待冲红 for a later retry.
            msgInfo = null;
            try
            {
                List<Order_KAB_ERPKC_Data> chList = null;
                if (ticketInfo == null)
                {
                    // A null ticket selects all matching records for the till.
                    chList = TaxOrderDB.CheckCHOrderInfo("", sktno, CHCZLX.口岸办, (int)staus, out msgInfo, fscs);
                }
                else
                {
                    // With a ticket, records are found by order number alone, and the till is
                    // passed as empty.
                    chList = TaxOrderDB.CheckCHOrderInfo(ticketInfo.OrderNo, "", CHCZLX.口岸办, (int)staus, out msgInfo, fscs);
                }

                if (chList == null || chList.Count <= 0)
                {
                    return true;
                }

                foreach (var o in chList)
                {
                    ticketInfo = OrderDB.GetOrderInfo(int.Parse(o.storeCode), o.orderNo, out msgInfo);
                    if (ticketInfo == null)
                    {
                        continue;
                    }
                    // Goods are reloaded with the extra arguments 0 and 1; an order with no goods
                    // ends the whole pass with false.
                    ticketInfo.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(o.storeCode), o.orderNo, out msgInfo, 0, 1);
                    if (ticketInfo.GoodsList == null || ticketInfo.GoodsList.Count <= 0)
                    {
                        return false;
                    }

                    ticketInfo.PassengerInfo = TaxOrderDB.GetOrderCertificateInfo(int.Parse(o.storeCode), o.orderNo, out msgInfo);

                    if (ticketInfo.Jylx == (int)OrderType.销售单)
                    {
                        // Order_KAB_Cancel deletes an offline record instead of sending when the
                        // sale was only stored offline, so such orders also count as reversed.
                        bool flag = Order_KAB_Cancel(ticketInfo, out msgInfo);

                        if (!flag)
                        {
                            // 更新失败
                            flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.待冲红, "待冲红", CHCZLX.口岸办, o.guid, out msgInfo);
                            // A failed reversal is set to 待冲红, and that status change is tried
                            // once more if it fails.
                            if (!flag)
                            {
                                flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.待冲红, "待冲红", CHCZLX.口岸办, o.guid, out msgInfo);
                            }
                            continue;
                        }

                        // 更新冲红成功
                        flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.已冲红, "已冲红", CHCZLX.口岸办, o.guid, out msgInfo);
                        // Success is recorded as 已冲红, with one retry, and only then does
                        // MovePos_CH run.
                        if (!flag)
                        {
                            flag = TaxOrderDB.UpDatePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, (int)CH_Status.已锁定, (int)CH_Status.已冲红, "已冲红", CHCZLX.口岸办, o.guid, out msgInfo);
                        }
                        if (flag)
                        {
                            TaxOrderDB.MovePos_CH(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, o.guid, (int)CH_Status.已冲红, null, (int)CHCZLX.口岸办, out msgInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnLockKABED解锁额度异常！", ex);
                msgInfo = ErrorMsg.E2001("交易额度解锁异常！");
                return false;
            }
            return true;
        }
    }
}
