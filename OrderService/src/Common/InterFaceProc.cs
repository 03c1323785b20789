/*
 * Wraps calls to two external interfaces behind static methods. Each method checks its input,
 * fills a CYInterface_Request envelope with a trade type and interface id, attaches a payload
 * object as Data, serialises the envelope to JSON and passes it to PosProc.General: the ZHX
 * library for trip queries, trip checks and the mail check, and the HNKAB library for
 * KAB_InterFace. The raw result is parsed into CYInterface_Resp, where only a ReturnCode of "0" or
 * "00" counts as success. Typed results come from re-serialising resp.Data and parsing it into the
 * target class. Most methods report errors through a MsgInfo out parameter; KAB_InterFace reports
 * them inside the response object.
 */
using CommonService.PubData;
using CYInterface_ZHX.Proc;
using CYInterface_HNKAB.Proc;
using CommonService.Utils.Common;
using static OrderService.Data.OrderCommReqAndRes;

using CommonService;

using System;
using System.Configuration;

using static CommonService.PubData.CYInterfaceData;
using System.Web.Script.Serialization;

namespace OrderService.Common
{
    /// <summary>
    /// Every member is static and the class has no fields, so calls share no state beyond the
    /// objects passed in.
    /// </summary>
    public class InterFaceProc
    {
        /// <summary>
        /// 查询顾客航班信息 珠海行邮接口
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="sktno">消费者编号</param>
        /// <param name="idNo">证件号码</param>
        /// <param name="name">姓名</param>
        /// <param name="zhxRes">航班信息</param>
        /// <param name="msgInfo">错误信息 - 错误码：1003 -- 参数无效；2001 -- 查询航班信息出错</param>
        /// <returns></returns>
        public static bool QueryFlightInfo_ZHX(string storeCode, string orderNo, string sktno, string idNo, string idType, string name, out R_ZHXData zhxRes, out MsgInfo msgInfo)
        {
            // The result is cleared first so that every early return leaves it null; msgInfo is
            // set on each return path, either here or by the interface call.
            zhxRes = null;

            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            // All three identity values are required together; a missing one fails with a single
            // generic message before the type code is checked.
            if (string.IsNullOrEmpty(idNo) || string.IsNullOrEmpty(idType) || string.IsNullOrEmpty(name))
            { 
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }
            // Only the type codes "1" and "2" are accepted, and each is replaced by the code the
            // interface expects; any other value, for example "3", fails here before a request is
            // built.
            switch (idType)
            {
                case "1":
                    idType = "PP";
                    break;
                case "2":
                    idType = "NI";
                    break;
                default:
                    msgInfo = ErrorMsg.E1003("证件类型无效"); 
                    return false;
            }

            //构建参数
            CYInterface_Request parma = new CYInterface_Request()
            {
                Jlbh = orderNo,
                Sktno = sktno,
                StoreId = storeCode,
                TradeType = "",
                InterfaceId = "2",
            };
            // Only certType, certNo and pasName come from the caller; leaveType is always "flt"
            // and the remaining fields are constants set here, so this query never varies by
            // travel mode.
            P_OfflineVerify p = new P_OfflineVerify()
            {
                certType = idType,
                certNo = idNo,
                leaveType = "flt",
                pasName = name,//买家姓名
                secCode = "123",//离岛时生成的代理提货安全码
                secAuthCode = "123",//海关准自用额度生成的二维码
                pasSender = "2",//旅客性别，1：男，2：女
                pasNationNality = "01",//旅客国籍，查码表
                pasBirthday = "19720622",//旅客生日
                pasAuthDep = "北京公安局", //发证机关
                startDate = "20100101",//证件有效期起始
                endDate = "20400101",       //证件有效期截至
            };

            // The payload must be attached before serialisation below, because ToJson writes the
            // envelope and its Data together.
            parma.Data = p;

            //写报文
            string newData = JsonHelper.ToJson(parma);

            // The interface call fills result, and the code reads it as text through ToString
            // before parsing.
            object result = null;

            //调接口
            if (!CYInterface_ZHX.Proc.PosProc.General(
                      JsonHelper.ToJson(parma),
                      out result,
                      out msgInfo))
            {
                // msgInfo is not replaced here, so the caller receives whatever error the
                // interface layer produced.
                return false;
            }

            //解析数据到实体结构
            CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
            // If resp is null, resp?.ReturnMsg yields null and string concatenation treats it as
            // empty, so the message then holds only the fixed text.
            if (resp == null || (resp.ReturnCode != "0" && resp.ReturnCode != "00"))
            {
                msgInfo = ErrorMsg.E2001("查询顾客航班信息出错！" + resp?.ReturnMsg);
                return false;
            }

            // resp.Data arrives as a loosely typed object; a JSON round trip converts it into
            // R_ZHXData without copying fields by hand.
            zhxRes = JsonHelper.FromJson<R_ZHXData>(JsonHelper.ToJson(resp.Data));

            // A success code with empty or unparseable Data is still treated as a failure, so a
            // true return always comes with a non-null zhxRes.
            if (zhxRes == null)
            {
                msgInfo = ErrorMsg.E2001("查询顾客航班信息解析出错！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询顾客航班信息
        /// </summary>
        /// <param name="parma">参数</param>
        /// <param name="travelInfo">返回信息</param>
        /// <param name="msgInfo">错误对象</param>
        /// <returns></returns>
        public static bool QueryFlightInfo(P_OrderIdentityInfo parma, out P_TravelInfo travelInfo, out MsgInfo msgInfo)
        {
            // travelInfo stays null on every failure path, so callers can rely on it only when the
            // method returns true.
            travelInfo = null;

            if (string.IsNullOrEmpty(parma.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode","分店编号无效");
                return false;
            }

            // idType is numeric here, so zero and negative values count as missing; the value is
            // later sent as text through ToString.
            if (string.IsNullOrEmpty(parma.idNo) || parma.idType <= 0 || string.IsNullOrEmpty(parma.passengerName))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            //构建参数
            CYInterface_Request request = new CYInterface_Request()
            {
                Jlbh = parma.orderNo,
                Sktno = parma.sktno,
                StoreId = parma.storeCode,
                TradeType = "MHKY_Offline",
                InterfaceId = "4",
                InterfaceVersion = parma.interfaceVersion
            };
            P_OfflineVerify p = new P_OfflineVerify()
            {
                certType = parma.idType.ToString(),
                certNo = parma.idNo,
                pasName = parma.passengerName,
                secCode = parma.secCode,
                secAuthCode = parma.secAuthCode,
                pasSender = parma.pasSender,
                pasNationNality = parma.pasNationNality,
                pasBirthday = parma.birthday,
                pasAuthDep = parma.local,
                startDate = parma.startDate,
                endDate = parma.endDate
            };

            // The numeric travel mode selects the payload text: 0 gives "flt", 1 gives "train" and
            // 2 gives "ferry". Any other value, such as 3 or -1, fails before any interface call.
            switch (parma.leaveType)
            {
                case 0:
                    p.leaveType = "flt";
                    break;
                case 1:
                    p.leaveType = "train";
                    break;
                case 2:
                    p.leaveType = "ferry";
                    break;
                default:
                    msgInfo = ErrorMsg.E1003("离岛方式无效");
                    return false;
            }

            // Data is attached only after the switch has set leaveType, so the serialised payload
            // always carries the mapped travel mode.
            request.Data = p;

            //写报文
            string newData = JsonHelper.ToJson(request);

            object result = null;

            //调接口
            if (!CYInterface_ZHX.Proc.PosProc.General(
                        JsonHelper.ToJson(request),
                        out result,
                        out msgInfo))
            {
                return false;
            }

            //解析数据到实体结构
            CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
            // The interface must report success before Data is parsed; a failed code yields E2001
            // with the interface message appended.
            if (resp == null || (resp.ReturnCode != "0" && resp.ReturnCode != "00"))
            {
                msgInfo = ErrorMsg.E2001("未查询到顾客行程信息！" + resp?.ReturnMsg);
                return false;
            }

            // The same JSON round trip as in the other queries turns resp.Data into P_TravelInfo.
            travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(resp.Data));

            if (travelInfo == null)
            {
                msgInfo = ErrorMsg.E2001("未查询到顾客行程信息！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询顾客行程信息
        /// </summary>
        /// <param name="parma"></param>
        /// <param name="orderIdentityInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns> 
        public static bool QueryFlightInfoNew(P_OrderIdentityInfo parma, R_OrderIdentityInfo orderIdentityInfo, out MsgInfo msgInfo)
        {
            // msgInfo starts null so that a successful return without any interface call still
            // leaves it assigned.
            msgInfo = null;
            // jkType records which interface family produced the trip: "0" for the default trade
            // type and "1" for the MHKY_OfflineNew path. The port lookup at the end uses it to
            // choose its query.
            string jkType = "0";
            #region 【输入参数校验】

            // The same store and identity checks as in QueryFlightInfo run before any request is
            // built.
            if (string.IsNullOrEmpty(parma.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(parma.idNo) || parma.idType <= 0 || string.IsNullOrEmpty(parma.passengerName))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            #endregion

            #region 构建参数
            // TradeType and InterfaceId here are defaults; the branches below overwrite them on
            // request before each call when the MHKY path is chosen.
            var request = new CYInterface_Request()
            {
                Jlbh = parma.orderNo,
                Sktno = parma.sktno,
                StoreId = parma.storeCode,
                TradeType = "GGFW_Offline",//默认交易类型为公共服务，初始化使用
                InterfaceId = "4",

            };

            // leaveType starts as "train" so that the first query in the all-modes search is a
            // train query unless MHKY overrides it.
            P_OfflineVerify p = new P_OfflineVerify()
            {
                certType = parma.idType.ToString(),
                certNo = parma.idNo,
                pasName = parma.passengerName,
                secCode = parma.secCode,
                secAuthCode = parma.secAuthCode,
                pasSender = parma.pasSender,
                pasNationNality = parma.pasNationNality,
                pasBirthday = parma.birthday,
                pasAuthDep = parma.local,
                startDate = parma.startDate,
                endDate = parma.endDate,
                leaveType = "train",//默认火车 初始化默认值

            };

            // Data holds a reference to p, not a snapshot, so every later change to p must happen
            // before the next ToJson call to take effect.
            request.Data = p;
            #endregion


            //默认-1ALL
            if (parma.leaveType < 0)
            {
                // A negative leaveType means the caller wants every mode tried. parma.leaveType is
                // reassigned before each attempt, so its final value is the last mode queried, not
                // necessarily the mode that was found.
                parma.leaveType = 1;//默认查火车

                // With queryMHKY set, the first query becomes a flight query on the
                // MHKY_OfflineNew trade type and interface "5", and jkType becomes "1".
                if (parma.queryMHKY)
                {
                    request.TradeType = "MHKY_OfflineNew";
                    request.InterfaceId = "5";
                    p.leaveType = "flt";
                    parma.leaveType = 0;
                    jkType = "1";
                }

                #region 写报文——火车
                string newData = JsonHelper.ToJson(request);
                //调接口
                object result = null;

                // Unlike the single-mode branch, the return value of this call does not end the
                // method; success is judged only from the parsed response code below.
                CYInterface_ZHX.Proc.PosProc.General(
                          JsonHelper.ToJson(request),
                          out result,
                          out msgInfo);

                //解析数据到实体结构
                CYInterface_Resp respGGFW = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
               

                // In MHKY mode this single query decides the outcome. Failure returns false with
                // E2001; success adds at most one flight trip and returns true at once, which
                // skips the ferry query and the port lookup at the end of the method.
                if (parma.queryMHKY)//OfflineNew 暂时的MHKY
                {
                    if (respGGFW == null || (respGGFW.ReturnCode != "0" && respGGFW.ReturnCode != "00"))
                    {

                        msgInfo = ErrorMsg.E2001("未查询到顾客行程信息！" + respGGFW?.ReturnMsg);
                        return false;
                    }
                    else if (respGGFW != null && (respGGFW.ReturnCode == "0" || respGGFW.ReturnCode == "00"))
                    {
                        var travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(respGGFW.Data));
                        if (travelInfo != null) travelInfo.jkType = jkType;

                        if (travelInfo != null)
                        {
                            // The interface uses travel-prefixed names; travelNo becomes flightNo,
                            // travelDate fills both flightDate and leaveDate, and travelCabin
                            // becomes flightCabin, whatever the mode.
                            R_TripsInfo trip = new R_TripsInfo();
                            trip.leaveType = 0;
                            trip.flightNo = travelInfo.travelNo;
                            trip.flightDate = travelInfo.travelDate;
                            trip.leaveDate = travelInfo.travelDate;
                            trip.depPort = travelInfo.depPort;
                            trip.arrPort = travelInfo.arrPort;
                            trip.flightCabin = travelInfo.travelCabin;
                            trip.lpNo = travelInfo.lpNo;

                            orderIdentityInfo.tripInfoList.Add(trip);
                        }

                    }

                    return true;
                }

                // A failed train query is ignored here, so the search goes on to the ferry query
                // instead of returning an error.
                if (respGGFW != null && (respGGFW.ReturnCode == "0" || respGGFW.ReturnCode == "00"))
                {
                    var travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(respGGFW.Data));
                    if (travelInfo != null) travelInfo.jkType = jkType;

                    if (travelInfo != null)
                    {
                        R_TripsInfo trip = new R_TripsInfo();
                        trip.leaveType = 1;
                        trip.flightNo = travelInfo.travelNo;
                        trip.flightDate = travelInfo.travelDate;
                        trip.leaveDate = travelInfo.travelDate;
                        trip.depPort = travelInfo.depPort;
                        trip.arrPort = travelInfo.arrPort;
                        trip.flightCabin = travelInfo.travelCabin;
                        trip.lpNo = travelInfo.lpNo;

                        orderIdentityInfo.tripInfoList.Add(trip);
                    }

                }
                #endregion

                #region 尝试查海运
                // p is shared with request.Data, so changing p.leaveType here changes the payload
                // serialised in the next call. The TradeType and InterfaceId from the train query
                // are reused.
                p.leaveType = "ferry";
                // parma.leaveType is set to 2 to match the ferry payload before the call.
                parma.leaveType = 2;
                // The ferry trip is added next to any train trip already found, so the list can
                // hold two entries. In that case the port lookup at the end, which needs exactly
                // one trip, is skipped and the method returns true without port data.
                CYInterface_ZHX.Proc.PosProc.General(
                      JsonHelper.ToJson(request),
                      out result,
                      out msgInfo);

                //解析数据到实体结构
                respGGFW = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());

                // As with the train query, a failed ferry query adds nothing and raises no error.
                if (respGGFW != null && (respGGFW.ReturnCode == "0" || respGGFW.ReturnCode == "00"))
                {
                    var travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(respGGFW.Data));
                    if (travelInfo != null) travelInfo.jkType = jkType;

                    if (travelInfo != null)
                    {
                        R_TripsInfo trip = new R_TripsInfo();
                        trip.leaveType = 2;
                        trip.flightNo = travelInfo.travelNo;
                        trip.flightDate = travelInfo.travelDate;
                        trip.leaveDate = travelInfo.travelDate;
                        trip.depPort = travelInfo.depPort;
                        trip.arrPort = travelInfo.arrPort;
                        trip.flightCabin = travelInfo.travelCabin;
                        trip.lpNo = travelInfo.lpNo;
                        orderIdentityInfo.tripInfoList.Add(trip);
                    }
                }

                #endregion 尝试查海运

                #region 查民航
                // Flight is the last resort: it is queried only when neither the train nor the
                // ferry query produced a trip.
                if (!parma.queryMHKY)
                {
                    if (orderIdentityInfo.tripInfoList == null || orderIdentityInfo.tripInfoList.Count == 0)
                    {
                        p.leaveType = "flt";
                        parma.leaveType = 0;

                        // InterfaceId is set back to "4" explicitly, and TradeType stays at the
                        // default set when the request was built, so this flight query goes
                        // through the same trade type as the train and ferry queries.
                        request.InterfaceId = "4";//默认为4
                        CYInterface_ZHX.Proc.PosProc.General(
                             JsonHelper.ToJson(request),
                             out result,
                             out msgInfo);

                        //解析数据到实体结构
                        respGGFW = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
                        if (respGGFW != null && (respGGFW.ReturnCode == "0" || respGGFW.ReturnCode == "00"))
                        {
                            var travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(respGGFW.Data));
                            if (travelInfo != null) travelInfo.jkType = jkType;

                            if (travelInfo != null)
                            {
                                R_TripsInfo trip = new R_TripsInfo();
                                trip.leaveType = 0;
                                trip.flightNo = travelInfo.travelNo;
                                trip.flightDate = travelInfo.travelDate;
                                trip.leaveDate = travelInfo.travelDate;
                                trip.depPort = travelInfo.depPort;
                                trip.arrPort = travelInfo.arrPort;
                                trip.flightCabin = travelInfo.travelCabin;
                                trip.lpNo = travelInfo.lpNo;

                                orderIdentityInfo.tripInfoList.Add(trip);
                            }

                        }
                    }
                }
                else//查民航
                {
                    if(orderIdentityInfo.tripInfoList == null || orderIdentityInfo.tripInfoList.Count == 0)
                    {
                        request.TradeType = "MHKY_OfflineNew";
                        request.InterfaceId = "5";
                        p.leaveType = "flt";
                        parma.leaveType = 0;
                        CYInterface_ZHX.Proc.PosProc.General(
                             JsonHelper.ToJson(request),
                             out result,
                             out msgInfo);

                        //解析数据到实体结构
                        respGGFW = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
                        if (respGGFW == null || (respGGFW.ReturnCode != "0" && respGGFW.ReturnCode != "00"))
                        {
                            msgInfo = ErrorMsg.E2001("未查询到顾客行程信息！" + respGGFW?.ReturnMsg);
                            return false;
                        }
                        else
                        {
                            var travelInfo = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(respGGFW.Data));
                            travelInfo.jkType = jkType;

                            if (travelInfo != null)
                            {
                                R_TripsInfo trip = new R_TripsInfo();
                                trip.leaveType = 0;
                                trip.flightNo = travelInfo.travelNo;
                                trip.flightDate = travelInfo.travelDate;
                                trip.leaveDate = travelInfo.travelDate;
                                trip.depPort = travelInfo.depPort;
                                trip.arrPort = travelInfo.arrPort;
                                trip.flightCabin = travelInfo.travelCabin;
                                trip.lpNo = travelInfo.lpNo;

                                orderIdentityInfo.tripInfoList.Add(trip);
                            }
                            jkType = "1";
                        }
                    }
                }
                #endregion 查民航
            }
            else
            {
                #region 根据查询的离岛类型，赠送交易类型、离岛类型

                // In single-mode search, queryMHKY overrides the caller's leaveType. For example,
                // a request with leaveType 2 and queryMHKY true is sent as a flight query on
                // interface "5", and the trip is recorded with leaveType 0.
                if (parma.queryMHKY)
                {
                    request.TradeType = "MHKY_OfflineNew";
                    request.InterfaceId = "5";
                    p.leaveType = "flt";
                    parma.leaveType = 0;
                    jkType = "1";
                }
                else
                {
                    // This mapping matches the one in QueryFlightInfo; values outside 0 to 2 fail
                    // before any call is made.
                    switch (parma.leaveType)
                    {
                        case 0:
                            p.leaveType = "flt";
                            break;
                        case 1:
                            p.leaveType = "train";
                            break;
                        case 2:
                            p.leaveType = "ferry";
                            break;
                        default:
                            msgInfo = ErrorMsg.E1003("离岛方式无效");
                            return false;
                    }
                }

                #endregion

                #region 写报文
                string newData = JsonHelper.ToJson(request);
                //调接口
                object result = null;
                // In single-mode search a failed call ends the method at once, unlike the
                // all-modes search above.
                if (!CYInterface_ZHX.Proc.PosProc.General(
                            JsonHelper.ToJson(request),
                            out result,
                            out msgInfo))
                {
                    return false;
                }

                //解析数据到实体结构
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());

                // Only one mode is queried here, so a failed response code is reported as an error
                // instead of being skipped.
                if (resp == null || (resp.ReturnCode != "0" && resp.ReturnCode != "00"))
                {
                    msgInfo = ErrorMsg.E2001("未查询到顾客行程信息！" + resp?.ReturnMsg);
                    return false;
                }

                var travelInfoRes = JsonHelper.FromJson<P_TravelInfo>(JsonHelper.ToJson(resp.Data));
                if (travelInfoRes != null) travelInfoRes.jkType = jkType;
                if (travelInfoRes != null)
                {
                    R_TripsInfo trip = new R_TripsInfo();
                    // The trip's mode comes from parma.leaveType, which at this point is either
                    // the caller's value or 0 when MHKY forced a flight query.
                    trip.leaveType = parma.leaveType;
                    trip.flightNo = travelInfoRes.travelNo;
                    trip.flightDate = travelInfoRes.travelDate;
                    trip.leaveDate = travelInfoRes.travelDate;
                    trip.depPort = travelInfoRes.depPort;
                    trip.arrPort = travelInfoRes.arrPort;
                    trip.flightCabin = travelInfoRes.travelCabin;
                    trip.lpNo = travelInfoRes.lpNo;

                    orderIdentityInfo.tripInfoList.Add(trip);
                }
                #endregion
            }

            // Port data is looked up only when exactly one trip was found. With none, for example
            // when all three all-modes queries failed, the method returns true with an empty list
            // and no port. With two, it also returns true without port data.
            if (orderIdentityInfo.tripInfoList.Count == 1)
            {
                // The single trip's mode becomes the order's mode, so callers see the mode
                // actually found even after an all-modes search.
                orderIdentityInfo.leaveType = orderIdentityInfo.tripInfoList[0].leaveType;
                //增加查询口岸
                CommonService.Utils.Common.ConfigData.FREETAX_ConfigInfo fREETAX_ConfigData = null;
                // For jkType "0" the departure port is passed as the third lookup argument, with
                // ferry and train handled separately. For jkType "1" the port is passed as the
                // fourth argument instead.
                if (jkType == "0")
                {
                    if(orderIdentityInfo.tripInfoList[0].leaveType == 2)//海运
                    {

                        // For ferry trips, whether lpNo is empty selects the fifth lookup
                        // argument: "0" when it is empty and "1" when it is present.
                        if (string.IsNullOrEmpty(orderIdentityInfo.tripInfoList[0].lpNo))
                        {//0-专用船
                            fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, orderIdentityInfo.tripInfoList[0].depPort, "", "0", out msgInfo);
                        }
                        else
                        {//1-公共汽轮
                            fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, orderIdentityInfo.tripInfoList[0].depPort, "", "1", out msgInfo);
                        }
                    }

                    else if (orderIdentityInfo.tripInfoList[0].leaveType == 1)
                    {
                        fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, orderIdentityInfo.tripInfoList[0].depPort, "", "", out msgInfo);
                        // If no entry matches the station, the lookup is retried with the fixed
                        // key "火车", so a train trip from any station can still resolve to a shared
                        // train entry.
                        if (fREETAX_ConfigData == null)
                        {
                            fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, "火车", "", "", out msgInfo);
                        }
                    }
                    else
                        fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, orderIdentityInfo.tripInfoList[0].depPort, "", "", out msgInfo);
                }
                else
                {
                    fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX(parma.storeCode, 903, "", orderIdentityInfo.tripInfoList[0].depPort, "", out msgInfo);

                }

                if (fREETAX_ConfigData != null)
                {
                    // Both the content and the id of the config entry are stored as text on the
                    // result, which CheckFlightInfo can later turn back into a port name.
                    orderIdentityInfo.departureCustoms = fREETAX_ConfigData.content.ToString();
                    orderIdentityInfo.departureCustomsId = fREETAX_ConfigData.id.ToString();
                }
                else
                {
                    // The trips already added stay in the list, but the method fails when no port
                    // entry exists for the single trip found.
                    msgInfo = ErrorMsg.E2001("没有查询到此行程的口岸信息！");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 检查行程
        /// </summary>
        /// <param name="parma"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CheckFlightInfo(P_OrderIdentityInfo parma, out MsgInfo msgInfo)
        {
            // The same store and identity checks as in the query methods are applied first.
            if (string.IsNullOrEmpty(parma.storeCode))
            {
                msgInfo = ErrorMsg.E1003("storeCode", "分店编号无效");
                return false;
            }

            if (string.IsNullOrEmpty(parma.idNo) || parma.idType <= 0 || string.IsNullOrEmpty(parma.passengerName))
            {
                msgInfo = ErrorMsg.E1003("证件信息无效");
                return false;
            }

            // A check needs a full trip. leaveDate and flightNo are required, and a negative
            // leaveType is rejected here, whereas QueryFlightInfoNew would treat it as a search
            // over every mode.
            if (string.IsNullOrEmpty(parma.leaveDate) || parma.leaveType < 0 || string.IsNullOrEmpty(parma.flightNo))
            {
                msgInfo = ErrorMsg.E1003("航班信息无效");
                return false;
            }

            //构建参数
            CYInterface_Request request = new CYInterface_Request()
            {
                Jlbh = parma.orderNo,
                Sktno = parma.sktno,
                StoreId = parma.storeCode,
                TradeType = "MHKY_Online",
                InterfaceId = "4",
            };
            // leaveType is first set to the number as text; the switch below always overwrites it
            // with the mode name or returns an error.
            P_OnlineVerify p = new P_OnlineVerify()
            {
                certType = parma.idType.ToString(),
                certNo = parma.idNo,
                pasName = parma.passengerName,
                leaveDate = parma.leaveDate,
                leaveNumber = parma.flightNo,
                leaveType = parma.leaveType.ToString(),
            };
            switch (parma.leaveType)
            {
                case 0:
                    p.leaveType = "flt";
                    break;
                case 1:
                    p.leaveType = "train";
                    break;
                case 2:
                    p.leaveType = "ferry";
                    // For ferry trips the caller's depPort is the fallback. A stored port id is
                    // tried first and the port name second, and a config hit replaces depPort with
                    // the entry's content3 field. When neither lookup finds an entry, the caller's
                    // depPort is sent unchanged.
                    p.depPort = parma.depPort;
                    //口岸编号优先，转换为中文
                    if (!string.IsNullOrEmpty(parma.departureCustomsId))
                    {
                        MsgInfo configMsg;
                        // Lookup errors land in configMsg, which is not used, so a missing config
                        // entry never fails the check.
                        var fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX( parma.storeCode, parma.departureCustomsId, 903, parma.departureCustoms, out configMsg);
                        if (fREETAX_ConfigData != null)
                        {
                            p.depPort = fREETAX_ConfigData.content3;
                        }
                    }
                    else if (!string.IsNullOrEmpty(parma.departureCustoms))
                    {
                        MsgInfo configMsg;
                        var fREETAX_ConfigData = CommonProcTax.GetConfig_FREETAX( parma.storeCode, "", 903, parma.departureCustoms, out configMsg);

                        if (fREETAX_ConfigData != null)
                        {
                            p.depPort = fREETAX_ConfigData.content3;
                        }
                    }

                    break;
                default:
                    msgInfo = ErrorMsg.E1003("离岛方式无效");
                    return false;
            }


            // Data is attached after the switch so that the mapped mode and any converted port are
            // included.
            request.Data = p;

            //写报文
            string newData = JsonHelper.ToJson(request);

            object result = null;

            if (!CYInterface_ZHX.Proc.PosProc.General(
                        JsonHelper.ToJson(request),
                        out result,
                        out msgInfo))
            {
                return false;
            }

            //解析数据到实体结构
            CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
            // Only the response code matters here: a success code returns true and resp.Data is
            // not read.
            if (resp == null || (resp.ReturnCode != "0" && resp.ReturnCode != "00"))
            {
                msgInfo = ErrorMsg.E2001("行程信息检查出错！" + resp?.ReturnMsg);
                return false;
            }
    
            return true;
        }

        /// <summary>
        /// 邮寄验证
        /// </summary>
        /// <param name="SMG_hyid"></param>
        /// <param name="paramInfo"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SendPostVerify(string SMG_hyid, P_SendPostVerify paramInfo, out R_SendPostVerify res, out MsgInfo msgInfo)
        {
            // Both out parameters are cleared first, so a false return from the checks below
            // always comes with msgInfo set and res null.
            res = null;
            msgInfo = null;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E1004();
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("分店无效");
                return false;
            }
            // An empty fltDate is caught by this first check and reported as an invalid sale date,
            // so the same condition in the next check never triggers on its own.
            if (string.IsNullOrEmpty(paramInfo.saleDate) || string.IsNullOrEmpty(paramInfo.fltDate))
            {
                msgInfo = ErrorMsg.E1003("销售日期无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.fltDate) || string.IsNullOrEmpty(paramInfo.fltNumber))
            {
                msgInfo = ErrorMsg.E1003("航班信息无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.pasNipp))
            {
                msgInfo = ErrorMsg.E1003("证件号无效");
                return false;
            }

            // The try block catches exceptions from serialisation, the interface call and parsing,
            // and reports them as E1002 with the exception attached.
            try
            {
                //构建参数
                CYInterface_Request request = new CYInterface_Request()
                {
                    Jlbh = paramInfo.orderNo,
                    Sktno = paramInfo.sktno,
                    StoreId = paramInfo.storeCode,
                    TradeType = "MHKY_SendPostVerify",
                    InterfaceId = "7",
                };

                // The caller's parameter object is sent as the payload as-is, so every field it
                // holds is serialised into the request.
                request.Data = paramInfo;

                //写报文
                string newData = JsonHelper.ToJson(request);

                object result = null;
                if (!CYInterface_ZHX.Proc.PosProc.General(
                            JsonHelper.ToJson(request),
                            out result,
                            out msgInfo))
                {
                    return false;
                }

                //解析数据到实体结构
                CYInterface_Resp resp = JsonHelper.FromJson<CYInterface_Resp>(result.ToString());
                // A response that fails to parse or carries any code other than "0" or "00" is
                // reported with the interface message appended.
                if (resp == null || (resp.ReturnCode != "0" && resp.ReturnCode != "00"))
                {
                    msgInfo = ErrorMsg.E2001("离岛旅客邮寄验证出错！" + resp?.ReturnMsg);
                    return false;
                }

                // res is not checked after parsing, so a true return can come with res null when
                // the interface sends no Data.
                res = JsonHelper.FromJson<R_SendPostVerify>(JsonHelper.ToJson(resp.Data));
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("离岛旅客邮寄验证失败！", "", ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 口岸接口
        /// </summary>
        /// <param name="parma"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static bool KAB_InterFace(CYInterface_Request parma, out CYInterface_Resp resp)
        {
            // resp is created first so that every failure path can return ReturnCode "-1" with a
            // message. This method reports errors only through resp, never through a MsgInfo
            // parameter.
            resp = new CYInterface_Resp();

            // bodyRes receives the raw result of the HNKAB call.
            object bodyRes = null;

            // Each of these four checks fails before any configuration is read or any call is
            // made.
            if (parma == null)
            {
                resp.ReturnCode = "-1";
                resp.ReturnMsg = "参数无效";
                return false;
            }

            if (string.IsNullOrEmpty(parma.StoreId))
            {
                resp.ReturnCode = "-1";
                resp.ReturnMsg = "分店号无效";
                return false;
            }
            if (string.IsNullOrEmpty(parma.TradeType))
            {
                resp.ReturnCode = "-1";
                resp.ReturnMsg = "交易类型无效";
                return false;
            }
            if (parma.Data == null)
            {
                resp.ReturnCode = "-1";
                resp.ReturnMsg = "业务数据无效";
                return false;
            }

            // When the TEST_KAB application setting equals "Y" in any letter case, for example
            // "y", the method returns true at once with an empty resp and no interface call.
            string test = System.Configuration.ConfigurationManager.AppSettings["TEST_KAB"];
            if (!string.IsNullOrEmpty(test) && test.ToUpper().Equals("Y"))
            {
                return true;
            }
            try
            {
                MsgInfo msgInfo = null;
                // The whole request, envelope included, goes to the HNKAB interface; this is the
                // only method in the class that calls it.
                if (!CYInterface_HNKAB.Proc.PosProc.General(
                      JsonHelper.ToJson(parma),
                      out bodyRes,
                      out msgInfo))
                {
                    resp.ReturnCode = "-1";
                    // The interface layer's message text is copied into resp so the caller sees it
                    // without a MsgInfo.
                    resp.ReturnMsg = msgInfo.msg;
                    return false;
                }

                // bodyRes is converted through a JSON round trip instead of the ToString parse
                // used by the ZHX methods.
                resp = JsonHelper.FromJson<CYInterface_Resp>(JsonHelper.ToJson(bodyRes));
                if (resp == null)
                {
                    resp = new CYInterface_Resp();
                    resp.ReturnCode = "-1";
                    resp.ReturnMsg = "口岸接口调用失败";

                    return false;
                }
                // A non-success code returns false but keeps the interface's own ReturnCode and
                // ReturnMsg in resp for the caller.
                if (resp.ReturnCode != "00" && resp.ReturnCode != "0")
                {
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                // The exception is logged before the response is replaced with the generic
                // failure.
                LogHelper.Error("口岸接口异常！", ex);

                // This guard makes sure the caller receives a non-null resp even on the exception
                // path.
                if (resp == null)
                {
                    resp = new CYInterface_Resp();
                }
                resp.ReturnCode = "-1";
                resp.ReturnMsg = "口岸接口调用异常";

                return false;
            }

            // A true return means the interface answered with code "0" or "00", or that the test
            // setting skipped the call.
            return true;
        }
    }
}
