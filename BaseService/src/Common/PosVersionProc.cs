/*
 * Answers a POS version request. It first checks that the request and its sktno, storeCode and
 * version are present. It then reads the POS_VERSION rows for that sktno in the store's scope or
 * the global (-1) scope. Rows with INX 0 are returned only when their VERSION_NEW is newer than
 * the client's version according to CompareVersion; other rows are added without a check. A video
 * list is attached first under a project-code or version condition. False means missing input or
 * an exception; finding no rows still returns true with msgInfo set.
 */
using BaseService.Common.DB;
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Data;
using System.Text;

namespace BaseService.Common
{
    /// <summary>
    /// POS版本处理
    /// </summary>
    public class PosVersionProc
    {
        /// <summary>
        /// POS版本更新处理
        /// </summary>
        public static bool GetVERSION(CommonService.PubData.P_VERSION paramInfo, out R_VERSION resultInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // resultInfo is created before validation, so callers receive an empty R_VERSION even
            // when false is returned.
            resultInfo = new R_VERSION();
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("GetVERSION", "数据缺失", TipsMsg.GetTipInfo("20032"));
                return false;
            }
            if (paramInfo.sktno == null)
            {
                msgInfo = ErrorMsg.E2001("GetVERSION", "sktno数据缺失", TipsMsg.GetTipInfo("20032"));
                return false;
            }
            if (paramInfo.storeCode == null)
            {
                msgInfo = ErrorMsg.E2001("GetVERSION", "storeCode数据缺失", TipsMsg.GetTipInfo("20032"));
                return false;
            }
            if (paramInfo.version == null)
            {
                msgInfo = ErrorMsg.E2001("GetVERSION", "version数据缺失", TipsMsg.GetTipInfo("20032"));
                return false;
            }

            try
            {
                if (VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.玖玖玖.ToString() || CommonUtils.CheckVersionBig("1.31"))
                {
                    // msgInfo from the video lookup may later be replaced by the no-rows message
                    // or by the catch.
                    resultInfo.videoList = POSDATA_VIDEO_DB.GetPOSDATA_VIDEO(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                }
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Append(@"select USER_VERSION,PASSWORD_VERSION,URL_VERSION,VERSION_NEW,INX,FILENAME");
                // LX is selected and read under the same CheckVersionBig("1.05") test. If the two
                // results ever differed, reading a missing LX column would throw into the catch.
                if (CommonUtils.CheckVersionBig("1.05"))
                {
                    SqlBuilder.Append(@",LX");
                }
                SqlBuilder.Append(@"  from POS_VERSION WHERE SKTNO=:SKTNO and (FDBH=:FDBH or FDBH=-1)");
                paramValues = new { SKTNO = paramInfo.sktno, FDBH = paramInfo.storeCode };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);

                if (data != null && data.Rows.Count > 0)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        VERSION item = new VERSION();
                        item.url = DbUtils.GetString(data.Rows[i]["URL_VERSION"]);
                        item.user = DbUtils.GetString(data.Rows[i]["USER_VERSION"]);
                        item.password = DbUtils.GetString(data.Rows[i]["PASSWORD_VERSION"]);
                        item.version = DbUtils.GetString(data.Rows[i]["VERSION_NEW"]);
                        item.inx = DbUtils.GetInt(data.Rows[i]["INX"]);
                        item.filename = DbUtils.GetString(data.Rows[i]["FILENAME"]);
                        if (CommonUtils.CheckVersionBig("1.05"))
                        {
                            item.lx = DbUtils.GetInt(data.Rows[i]["LX"]);
                        }
                        if (item.inx == 0)
                        {
                            // Versions are compared part by part as numbers between the dots, e.g.
                            // "1.3.1" is newer than "1.2.10". A version with other non-digit
                            // characters throws and fails the call.
                            string nowVersion = item.version;
                            string reqVersion = paramInfo.version;
                            if (CompareVersion(nowVersion, reqVersion) > 0)
                            {
                                resultInfo.files.Add(item);
                            }
                        }
                        else
                        {
                            resultInfo.files.Add(item);
                        }
                    }
                }
                else
                {
                    // The no-rows case is only logged at Info level. files keeps whatever the
                    // R_VERSION constructor gave it.
                    CommonService.LogHelper.Info("GetVERSION", "没有查到版本信息(" + paramInfo.sktno + " )", "", "");
                    msgInfo = ErrorMsg.E2002("GetVERSION", "没有查到版本信息(" + paramInfo.sktno + " )", TipsMsg.GetTipInfo("20033"));
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetVERSION", "", ex, TipsMsg.GetTipInfo("20034"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns negative, zero or positive in the manner of CompareTo. A part that is missing on
        /// one side, or empty, counts as 0, so "1.2" equals "1.2.0" and "1..3" equals "1.0.3".
        /// </summary>
        private static int CompareVersion(string a, string b)
        {
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            // The loop runs to the longer list and stops at the first differing part. For example,
            // "2.0.1" against "2.0" compares 1 with 0 at the third part and returns a positive
            // value.
            for (int k = 0; k < Math.Max(pa.Length, pb.Length); k++)
            {
                // Each part is parsed with double.Parse, so "1.10" against "1.9" compares 10 with
                // 9 and counts as newer.
                double x = k < pa.Length && pa[k].Length > 0 ? double.Parse(pa[k]) : 0;
                double y = k < pb.Length && pb[k].Length > 0 ? double.Parse(pb[k]) : 0;
                if (x != y)
                {
                    return x.CompareTo(y);
                }
            }
            return 0;
        }
    }
}
