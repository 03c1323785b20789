/*
 * Loads the active video entries for one store and register from POSDATA_VIDEO and turns each row
 * into an R_VIDEO. The query binds the store code, the register number and a fixed status of 1,
 * and sorts by INX. Rows come back through DbHelper.SelectAll and are converted with the DbUtils
 * getters.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BaseService.Common.DB
{
    /// <summary>
    /// 获取视频信息
    /// </summary>
   public class POSDATA_VIDEO_DB
    {
        /// <summary>
        /// 获取视频信息
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="sktno"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<R_VIDEO> GetPOSDATA_VIDEO(string storeCode, string sktno, out MsgInfo msgInfo)
        {
            // The list stays null unless at least one row is found, so null also means "no
            // videos". msgInfo is set only when an exception occurs.
            msgInfo = null;
            List<R_VIDEO> list = null;
            try
            {
                StringBuilder sBuilder = new StringBuilder();
                Object param = new Object();

                sBuilder.Length = 0;
                sBuilder.Append("SELECT FILENAME,URL,INX,SCSJ from POSDATA_VIDEO ");
                sBuilder.Append(" WHERE FDBH=:FDBH AND SKTNO=:SKTNO");
                // Only rows with STATUS 1 are returned, and they come back in INX order.
                sBuilder.Append(" AND STATUS=:STATUS ORDER BY INX");

                param = new
                {
                    FDBH = storeCode,
                    SKTNO = sktno,
                    STATUS = 1,
                };

                DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<R_VIDEO>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        R_VIDEO model = new R_VIDEO();
                        model.fileName = DbUtils.GetString( dt.Rows[i]["FILENAME"]);
                        model.url = DbUtils.GetString(dt.Rows[i]["URL"]);
                        model.inx = DbUtils.GetInt(dt.Rows[i]["INX"]);
                        // SCSJ becomes fixed-width text of 19 characters: four-digit year,
                        // zero-padded month, day, hour on a 24-hour clock, minutes and seconds.
                        model.uploadTime = DbUtils.GetDateTime(dt.Rows[i]["SCSJ"]).ToString("yyyy-MM-dd HH:mm:ss");
                        model.updateSign = false;
                        list.Add(model);
                    }
                }
            }
            catch (Exception ex)
            {

                // Any failure, in the query or while mapping a row, is logged and turned into an
                // E2001 message. The list is still returned, so it may be null or hold only the
                // rows mapped before the error.
                LogHelper.Error("GetPOSDATA_VIDEO", "获取视频信息失败", ex);
                msgInfo = ErrorMsg.E2001("GetPOSDATA_VIDEO", "获取视频信息失败", "");
                return list;
            }

            return list;
        }
    }
}
