// Stand-in for the maker's client library CYInterface_ZHX (the ZHX 航班/身份平台 connector). The remote platform
// can't be reached from here, so this is a small working replacement of it: it takes the typed requests that
// OrderService.Common.InterFaceProc sends (CYInterface_Request with TradeType MHKY_Offline / MHKY_OfflineNew /
// GGFW_Offline and P_OfflineVerify, MHKY_Online and P_OnlineVerify, MHKY_SendPostVerify and P_SendPostVerify,
// InterfaceId 2 for the flight of a traveller) and answers a CYInterface_Resp in JSON from the trips it holds in
// its own table ZHX_TRIP (stubs/CYInterface_ZHX/CYInterface_ZHX.sql): rows a user or a test gives it.
using System;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using static CommonService.PubData.CYInterfaceData;

namespace CYInterface_ZHX.Proc
{
    public class PosProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            msgInfo = null;
            CYInterface_Resp resp = new CYInterface_Resp { ReturnCode = "1" };
            try
            {
                CYInterface_Request req = JsonHelper.FromJson<CYInterface_Request>(reqObj.ToString());
                string data = JsonHelper.ToJson(req.Data);
                switch (req.TradeType)
                {
                    case "MHKY_Offline":
                    case "MHKY_OfflineNew":
                    case "GGFW_Offline":
                        P_OfflineVerify off = JsonHelper.FromJson<P_OfflineVerify>(data);
                        DataRow trip = FindTrip(off.certNo, off.leaveType, "", "");
                        if (trip == null)
                        {
                            resp.ReturnMsg = "未查到旅客行程";
                        }
                        else if (!string.IsNullOrEmpty(off.pasName) && off.pasName != DbUtils.GetString(trip["PASNAME"]))
                        {
                            resp.ReturnMsg = "旅客姓名与证件不符";
                        }
                        else
                        {
                            resp.Data = new P_TravelInfo
                            {
                                travelNo = DbUtils.GetString(trip["TRAVELNO"]),
                                travelDate = DbUtils.GetString(trip["TRAVELDATE"]),
                                travelCabin = DbUtils.GetString(trip["TRAVELCABIN"]),
                                depPort = DbUtils.GetString(trip["DEPPORT"]),
                                arrPort = DbUtils.GetString(trip["ARRPORT"]),
                                pasName = DbUtils.GetString(trip["PASNAME"]),
                                certNo = DbUtils.GetString(trip["CERTNO"]),
                                lpNo = DbUtils.GetString(trip["LPNO"])
                            };
                            resp.ReturnCode = "0";
                        }
                        break;
                    case "MHKY_Online":
                        P_OnlineVerify on = JsonHelper.FromJson<P_OnlineVerify>(data);
                        trip = FindTrip(on.certNo, on.leaveType, on.leaveNumber, on.leaveDate);
                        if (trip == null || (!string.IsNullOrEmpty(on.pasName) && on.pasName != DbUtils.GetString(trip["PASNAME"]))
                            || (!string.IsNullOrEmpty(on.depPort) && on.depPort != DbUtils.GetString(trip["DEPPORT"])))
                        {
                            resp.ReturnMsg = "旅客没有此行程";
                        }
                        else
                        {
                            resp.ReturnCode = "0";
                        }
                        break;
                    case "MHKY_SendPostVerify":
                        P_SendPostVerify post = JsonHelper.FromJson<P_SendPostVerify>(data);
                        trip = FindTrip(post.pasNipp, "flt", post.fltNumber, post.fltDate);
                        resp.Data = new R_SendPostVerify { flag = trip == null ? "N" : "Y", flagDate = DateTime.Now.ToString("yyyyMMddHHmmss") };
                        if (trip == null)
                        {
                            resp.ReturnMsg = "未查到旅客航班";
                        }
                        else
                        {
                            resp.ReturnCode = "0";
                        }
                        break;
                    default:
                        if (req.InterfaceId != ((int)CYInterfaceId.ZHX).ToString())
                        {
                            msgInfo = ErrorMsg.E2001("ZHX 平台不支持的交易类型:" + req.TradeType);
                            resp.ReturnMsg = msgInfo.msg;
                            resObj = JsonHelper.ToJson(resp);
                            return false;
                        }
                        off = JsonHelper.FromJson<P_OfflineVerify>(data);
                        trip = FindTrip(off.certNo, "flt", "", "");
                        if (trip == null)
                        {
                            resp.ReturnMsg = "未查到旅客航班";
                        }
                        else
                        {
                            resp.Data = new R_ZHXData
                            {
                                type = 1,
                                flightNo = DbUtils.GetString(trip["TRAVELNO"]),
                                flightDate = DbUtils.GetString(trip["TRAVELDATE"]),
                                deptAirportCode = DbUtils.GetString(trip["DEPPORT"]),
                                destAirportCode = DbUtils.GetString(trip["ARRPORT"])
                            };
                            resp.ReturnCode = "0";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("ZHX 平台请求无效:" + ex.Message);
                resp.ReturnMsg = msgInfo.msg;
                resObj = JsonHelper.ToJson(resp);
                return false;
            }
            resObj = JsonHelper.ToJson(resp);
            return true;
        }

        /// <summary>
        /// The traveller's trip of a kind (flt / train / ferry), the given one, else the next one from today.
        /// </summary>
        private static DataRow FindTrip(string certNo, string leaveType, string travelNo, string travelDate)
        {
            if (!string.IsNullOrEmpty(travelDate) && travelDate.Length == 8)
            {
                travelDate = travelDate.Substring(0, 4) + "-" + travelDate.Substring(4, 2) + "-" + travelDate.Substring(6, 2);
            }
            if (!string.IsNullOrEmpty(travelDate) && travelDate.Length > 10)
            {
                travelDate = travelDate.Substring(0, 10);
            }
            string sql = "select CERTNO,PASNAME,TRAVELNO,TRAVELDATE,TRAVELCABIN,DEPPORT,ARRPORT,LPNO from ZHX_TRIP"
                + " where CERTNO=:CERTNO and LEAVETYPE=:LEAVETYPE"
                + (string.IsNullOrEmpty(travelNo) ? "" : " and TRAVELNO=:TRAVELNO")
                + (string.IsNullOrEmpty(travelDate) ? " and TRAVELDATE>=:TODAY" : " and TRAVELDATE=:TRAVELDATE")
                + " order by TRAVELDATE";
            DataTable dt = DbHelper.SelectAll(sql, new
            {
                CERTNO = certNo,
                LEAVETYPE = leaveType,
                TRAVELNO = travelNo,
                TRAVELDATE = travelDate,
                TODAY = DateTime.Now.ToString("yyyy-MM-dd")
            });
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
    }
}
