/*
 * Reads duty-free port configuration from the LDKACONFIG, CUSTOMSPORT and DEPOSITDEF tables, and
 * keeps a per-order queue of pending data in KAB_OFFLINE. The config lookups report problems
 * through an out MsgInfo and return null on failure. Only GetConfig_LDKA and GetZGHGDM go through
 * CacheProc; the other lookups query on every call. The KAB_OFFLINE methods log and return false
 * or null instead of throwing. Save_KAB_OfflineData writes a row with STATUS 0 and FSCS 0, and
 * each Update_KAB_OfflineData call raises FSCS by one. Select_KAB_OfflineData serves rows with
 * FSCS up to 3, and Select_KAB_OfflineDataOne serves status-1 rows with FSCS from 4 to 9 that are
 * more than about four hours old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CommonService.Cache;

using OrderService.Data;
using static OrderService.Data.Tax_Data;

using static CommonService.Utils.Common.ConfigData;


///功能：NU公共处理过程
namespace OrderService.Common
{
    /// <summary>
    /// Has only static methods and no fields. The only state shared between calls is the CacheProc
    /// entries under the names "GetConfig_LDKA" and "GetZGHGDM".
    /// </summary>
    public class CommonProcTax
    {
        /// <summary>
        /// 获取LDKACONFIG
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="ldkadm"></param>
        /// <param name="ldkaid"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static LDKA_ConfigInfo GetConfig_LDKA(string storeCode, string ldkadm, string ldkaid, out MsgInfo msgInfo)
        {
            LDKA_ConfigInfo data = null;
            msgInfo = null;
            //缓存
            data = CacheProc.GetCache<LDKA_ConfigInfo>("GetConfig_LDKA", new string[] { storeCode + "-" + ldkadm + "-" + ldkaid });
            // A cache hit returns at once with msgInfo still null. Not-found results are never
            // cached, so each miss queries the database again.
            if (data != null)
            {
                return data;
            }
            StringBuilder strSql = new StringBuilder();

            object DbParas = new object();

            try
            {
                //获取LDKA_CONFIG
                strSql.Length = 0;
                strSql.Append("select A.LDKAID,A.ZGCUSTPORTID,A.KACUSTPORTID,A.LIMITTIME");
                strSql.Append(" from LDKACONFIG A,CUSTOMSPORT B ");
                strSql.Append(" where A.LDKAID=B.ID");
                // Each of the optional filters is added only when its argument is non-empty. With
                // both empty, only the store filter remains and any of the store's rows can match.
                if (!string.IsNullOrEmpty(ldkadm))
                {
                    strSql.Append(" AND B.CONTENT=:CONTENT ");
                }
                if (!string.IsNullOrEmpty(ldkaid))
                {
                    strSql.Append(" AND B.ID=:LDKAID ");
                }
                strSql.Append(" AND A.FDBH=:FDBH");
                // The anonymous object always carries all three names, but only the placeholders
                // added above are written into the SQL.
                DbParas = new { CONTENT = ldkadm, FDBH = storeCode, LDKAID = ldkaid };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                // Only the first row is read, and this query has no ORDER BY.
                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new LDKA_ConfigInfo();

                    // LDKAID and ZGCUSTPORTID are read as 64-bit integers and then turned into
                    // digit strings. KACUSTPORTID is read directly as a string.
                    data.LDKAID = DbUtils.GetInt64(dt.Rows[0]["LDKAID"]).ToString();
                    data.ZGHGID = DbUtils.GetInt64(dt.Rows[0]["ZGCUSTPORTID"]).ToString();
                    data.KAHGID = DbUtils.GetString(dt.Rows[0]["KACUSTPORTID"]).ToString();
                    data.LIMITTIME = DbUtils.GetInt(dt.Rows[0]["LIMITTIME"]);
                }

                if (data != null)
                {
                    CacheProc.AddCache("GetConfig_LDKA", 360, data, new string[] { storeCode + "-" + ldkadm + "-" + ldkaid });
                }
                else
                {
                    // When no row is found, the method returns null with an E2001 message. An
                    // exception instead gives null with an E1002 message, which lets a caller tell
                    // the two cases apart.
                    msgInfo = ErrorMsg.E2001("获取离岛口岸配置", "未找到此离岛口岸配置！", "");
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("获取离岛口岸配置失败", "", ex, "");
                return data;
            }

            return data;
        }
        /// <summary>
        /// 获取门店海关
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static string GetZGHGDM(string storeCode, out MsgInfo msgInfo)
        {
            string data = null;
            msgInfo = null;
            //缓存
            data = CacheProc.GetCache<string>("GetZGHGDM", new string[] { storeCode });
            if (data != null)
            {
                return data;
            }
            StringBuilder strSql = new StringBuilder();

            object DbParas = new object();

            try
            {
                //获取门店海关
                strSql.Append("select DISTINCT B.CONTENT ");
                strSql.Append(" from LDKACONFIG A, CUSTOMSPORT B ");
                strSql.Append(" where A.ZGCUSTPORTID = B.ID AND FDBH=:FDBH ");

                DbParas = new { FDBH = storeCode };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                if (dt != null && dt.Rows.Count > 0)
                {
                    data = DbUtils.GetString(dt.Rows[0]["CONTENT"]);
                }

                // An empty CONTENT is treated like a missing row: it is not cached, and an E2001
                // message is set.
                if (!string.IsNullOrEmpty(data))
                {
                    CacheProc.AddCache("GetZGHGDM", 360, data, new string[] { storeCode });
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("获取门店海关配置失败!");
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("获取门店海关配置失败", "", ex, "");
                return data;
            }

            return data;
        }
        /// <summary>
        /// 获取FREETAX_CONFIG
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="id"></param>
        /// <param name="content"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static FREETAX_ConfigInfo GetConfig_FREETAX(string fdbh, string id, int lx, string content, out MsgInfo msgInfo)
        {
            // Nothing is cached here. When no row matches, the method returns null with msgInfo
            // still null; only an exception sets a message.
            FREETAX_ConfigInfo data = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();

            object DbParas = new object();

            try
            {
                //获取FREETAX_CONFIG
                strSql.Append("select LX,ID,NAME,CNAME,CONTENT,CONTENT1,CONTENT3,CONTENT4,CONTENT5,CONTENT6");
                strSql.Append(" from CUSTOMSPORT ");
                // The always-true "1=1" lets each optional filter below begin with AND, whichever
                // ones are present.
                strSql.Append(" where 1=1 ");
                // A value of -100 or lower leaves the LX filter off. For example, -100 searches
                // every type, while 0 adds LX=0.
                if (lx > -100)
                {
                    strSql.Append(" AND LX=:LX ");
                }
                if (!string.IsNullOrEmpty(content))
                {
                    strSql.Append(" AND CONTENT=:CONTENT ");
                }
                if (!string.IsNullOrEmpty(id))
                {
                    strSql.Append(" AND ID=:ID ");
                }
                // Sorting by ID makes the returned first row the lowest ID among the matches.
                strSql.Append(" ORDER BY ID ");

                DbParas = new { LX = lx, CONTENT = content, ID = id };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                // Every selected column is copied from the first row only; any further matching
                // rows are ignored.
                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new FREETAX_ConfigInfo();
                    data.lx = DbUtils.GetInt(dt.Rows[0]["LX"]);
                    data.id = DbUtils.GetInt64(dt.Rows[0]["ID"]);
                    data.name = DbUtils.GetString(dt.Rows[0]["NAME"]);
                    data.cname = DbUtils.GetString(dt.Rows[0]["CNAME"]);
                    data.content = DbUtils.GetString(dt.Rows[0]["CONTENT"]);
                    data.content1 = DbUtils.GetString(dt.Rows[0]["CONTENT1"]);
                    data.content3 = DbUtils.GetString(dt.Rows[0]["CONTENT3"]);
                    data.content4 = DbUtils.GetString(dt.Rows[0]["CONTENT4"]);
                    data.content5 = DbUtils.GetString(dt.Rows[0]["CONTENT5"]);
                    data.content6 = DbUtils.GetString(dt.Rows[0]["CONTENT6"]);

                }
            }
            catch (Exception ex)
            {
                data = null;
                msgInfo = ErrorMsg.E1002("获取免税店配置失败", "", ex, "");
                return data;
            }

            return data;
        }

        /// <summary>
        /// 获取FREETAX_CONFIG
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="lx"></param>
        /// <param name="content4"></param>
        /// <param name="content5"></param>
        /// <param name="content6"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static FREETAX_ConfigInfo GetConfig_FREETAX(string fdbh, int lx, string content4, string content5, string content6, out MsgInfo msgInfo)
        {
            // Same lookup and result mapping as the overload above, with the same -100 sentinel
            // for lx. The optional filters here are on CONTENT4, CONTENT5 and CONTENT6 instead of
            // CONTENT and ID.
            FREETAX_ConfigInfo data = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();

            object DbParas = new object();

            try
            {
                //获取FREETAX_CONFIG
                strSql.Append("select LX,ID,NAME,CNAME,CONTENT,CONTENT1,CONTENT3,CONTENT4,CONTENT5,CONTENT6");
                strSql.Append(" from CUSTOMSPORT ");
                strSql.Append(" where 1=1 ");
                if (lx > -100)
                {
                    strSql.Append(" AND LX=:LX ");
                }
                if (!string.IsNullOrEmpty(content4))
                {
                    strSql.Append(" AND CONTENT4=:CONTENT4 ");
                }

                if (!string.IsNullOrEmpty(content5))
                {
                    strSql.Append(" AND CONTENT5=:CONTENT5 ");
                }

                if (!string.IsNullOrEmpty(content6))
                {
                    strSql.Append(" AND CONTENT6=:CONTENT6 ");
                }
                strSql.Append(" ORDER BY ID ");

                // All four values are always passed, while the SQL references only those whose
                // filters were added.
                DbParas = new { LX = lx, CONTENT4 = content4, CONTENT5 = content5, CONTENT6 = content6 };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new FREETAX_ConfigInfo();
                    data.lx = DbUtils.GetInt(dt.Rows[0]["LX"]);
                    data.id = DbUtils.GetInt64(dt.Rows[0]["ID"]);
                    data.name = DbUtils.GetString(dt.Rows[0]["NAME"]);
                    data.cname = DbUtils.GetString(dt.Rows[0]["CNAME"]);
                    data.content = DbUtils.GetString(dt.Rows[0]["CONTENT"]);
                    data.content1 = DbUtils.GetString(dt.Rows[0]["CONTENT1"]);
                    data.content3 = DbUtils.GetString(dt.Rows[0]["CONTENT3"]);
                    data.content4 = DbUtils.GetString(dt.Rows[0]["CONTENT4"]);
                    data.content5 = DbUtils.GetString(dt.Rows[0]["CONTENT5"]);
                    data.content6 = DbUtils.GetString(dt.Rows[0]["CONTENT6"]);

                }
            }
            catch (Exception ex)
            {
                data = null;
                msgInfo = ErrorMsg.E1002("获取免税店配置失败", "", ex, "");
                return data;
            }

            return data;
        }

        /// <summary>
        /// 获取DepositDef
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="flightNo"></param>
        /// <param name="departureCustomsId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static DepositDef GetDepositDef(string fdbh, string flightNo, string departureCustomsId, out MsgInfo msgInfo)
        {
            // Returns null with no message when no mapping matches. It returns null with an E1002
            // message on any exception, including a bad flight number.
            DepositDef data = null;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();

            object DbParas = new object();

            try
            {
                //获取邮寄配置
                strSql.Append("select B.ISPOST,B.ISSTORE ,A.NAME,A.CNAME");
                strSql.Append(" from CUSTOMSPORT A,DEPOSITDEF B ");
                strSql.Append(" where A.ID=B.AIRID ");
                strSql.Append(" AND B.PLACEID=:PLACEID ");
                strSql.Append(" AND A.NAME=:NAME ");

                // PLACEID is the first two characters of the flight number; for example, "HU7181"
                // gives "HU". A null or one-character flight number throws here, and the catch
                // below turns that into null with a message.
                DbParas = new { PLACEID = flightNo.Substring(0, 2), NAME = departureCustomsId};
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new DepositDef();
                    data.ISPOST = DbUtils.GetInt(dt.Rows[0]["ISPOST"]);
                    data.ISSTORE = DbUtils.GetInt(dt.Rows[0]["ISSTORE"]);
                    data.FlightName = DbUtils.GetString(dt.Rows[0]["CNAME"]);
                }
            }
            catch (Exception ex)
            {
                data = null;
                msgInfo = ErrorMsg.E1002("获取邮寄配置失败", "", ex, "");
                return data;
            }

            return data;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="url"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public static bool Save_KAB_OfflineData(string orderNo, string url,int type, string dataStr)
        {
            try
            {
                // Deleting first keeps one row per order number and type. The delete's false
                // result for "nothing to delete" is ignored, so a first save still inserts.
                Delete_KAB_OfflineData(orderNo, type);
                //插入
                StringBuilder strSql = new StringBuilder();
                object DbParas = new object();

                strSql.Length = 0;
                strSql.Append("insert into KAB_OFFLINE(ORDERNO,STATUS,TYPE,JYSJ,INFO,FSCS)");
                strSql.Append("values (:ORDERNO,:STATUS,:TYPE,:JYSJ,:INFO,:FSCS)");
                // Each new row starts as STATUS 0 with FSCS 0, stamped with the current time. JYSJ
                // drives the ordering and age checks in the select methods.
                DbParas = new { ORDERNO = orderNo, STATUS = 0, TYPE = type, JYSJ = DateTime.Now, INFO = dataStr, FSCS=0 };

                int resultCount = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), DbParas);

                // Success means exactly one inserted row; any other count is logged and returns
                // false.
                if (1 != resultCount)
                {
                    LogHelper.Info("口岸脱机保存错误!" + orderNo, "口岸脱机保存错误");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Info("口岸脱机保存异常!" + orderNo, ex.Message);
                return false;
            }
        }
        public static bool Update_KAB_OfflineData(string orderNo,int status, int type = -1)
        {
            try
            {
                //更新
                StringBuilder strSql = new StringBuilder();
                object DbParas = new object();

                strSql.Length = 0;
                strSql.Append("update KAB_OFFLINE SET STATUS=:STATUS");
                // Each update adds one to FSCS whatever the new status is. The select methods use
                // that counter to move a row from one retry window to the next.
                strSql.Append(",FSCS=(FSCS+1)");
                strSql.Append("where ORDERNO=:ORDERNO ");
                // A type of -1 leaves the type filter off, so every type of row for the order is
                // updated. Any other value updates only the row of that type. The result counts as
                // success only when exactly one row changes.
                if (type != -1)
                {
                    strSql.Append(" AND TYPE =:TYPE");
                }
                // TYPE is passed even when it is -1 and the SQL has no TYPE placeholder.
                DbParas = new { ORDERNO = orderNo, STATUS = status, TYPE = type};

                int resultCount = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), DbParas);

                if (1 != resultCount)
                {
                    LogHelper.Info("口岸脱机更新错误!" + orderNo, "口岸脱机更新错误");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Info("口岸脱机更新异常!" + orderNo, ex.Message);
                return false;
            }
        }
        public static bool Delete_KAB_OfflineData(string orderNo, int type)
        {
            StringBuilder strSql = new StringBuilder();
            // Unlike the other methods, this one adds no extra filter: both the order number and
            // the type must match.
            object DbParas = null;
            try
            {
                strSql.Length = 0;
                strSql.Append(" delete from KAB_OFFLINE");
                strSql.Append(" where ORDERNO =:ORDERNO");
                strSql.Append(" AND TYPE =:TYPE");
                DbParas = new
                {
                    ORDERNO = orderNo,
                    TYPE = type
                };

                int resultCount = DbHelper.DeleteSqlWithTran(strSql.ToString(), DbParas);

                // Zero deleted rows returns false, just like an error.
                if (resultCount <= 0)
                {
                    LogHelper.Info("口岸脱机删除错误!" + orderNo, "口岸脱机删除错误");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("口岸脱机删除异常!" + orderNo, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static List<KAB_Offline> Select_KAB_OfflineData(string orderNo, int type, int status)
        {
            List <KAB_Offline> data = null;
            StringBuilder strSql = new StringBuilder();
            object DbParas = null;
            try
            {
                //查询
                strSql.Append("select ORDERNO,TYPE,INFO");
                strSql.Append(" from KAB_OFFLINE ");
                // Rows updated at most three times are returned. For example, after a save and
                // three updates FSCS is 3 and the row is still listed. A fourth update makes it 4,
                // and the row moves to Select_KAB_OfflineDataOne's window.
                strSql.Append(" where FSCS<=3");
                if (!string.IsNullOrEmpty(orderNo))
                {
                    strSql.Append(" AND ORDERNO=:ORDERNO");
                }
                // Type -1 means any type. The status filter is always applied, with no sentinel to
                // turn it off.
                if (type != -1)
                {
                    strSql.Append(" AND TYPE =:TYPE");
                }
                strSql.Append(" AND STATUS =:STATUS");
                // Oldest rows come first by their save time.
                strSql.Append(" ORDER BY JYSJ");
                DbParas = new
                {
                    ORDERNO = orderNo,
                    TYPE = type,
                    STATUS=status
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                // With no rows, or after an exception, the result is null rather than an empty
                // list, so callers must check for null.
                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new List<KAB_Offline>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        KAB_Offline clt = new KAB_Offline { orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]), dataStr = DbUtils.GetString(dt.Rows[i]["INFO"]), type= DbUtils.GetInt(dt.Rows[i]["TYPE"])};
                        data.Add(clt);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("口岸脱机查询异常!" + orderNo, ex.Message);
                return data;
            }
            return data;
        }
        public static List<KAB_Offline> Select_KAB_OfflineDataOne()
        {
            List<KAB_Offline> data = null;
            StringBuilder strSql = new StringBuilder();
            object DbParas = null;
            try
            {
                //查询
                strSql.Append("select ORDERNO,TYPE,INFO");
                strSql.Append(" from KAB_OFFLINE ");
                // This picks up rows past the first window: FSCS from 4 to 9, and only with STATUS
                // 1.
                strSql.Append(" where FSCS>3 and FSCS<10");
                strSql.Append(" AND STATUS =1");
                // The age test is written per database dialect. MySQL divides the seconds elapsed
                // by 3600; the other branch multiplies the difference in days by 24. Either way
                // the hours are rounded before comparing with 4, so 4.4 hours rounds to 4 and is
                // excluded, while 4.6 rounds to 5 and is included.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    strSql.Append(" AND ROUND(TIMESTAMPDIFF(SECOND,JYSJ,NOW()) / 3600)>4");
                }
                else
                {
                    strSql.Append(" AND ROUND(TO_NUMBER(sysdate-JYSJ) * 24)>4");
                }
                // Rows with the fewest updates come first, and ties go to the oldest save time.
                strSql.Append(" ORDER BY FSCS,JYSJ");
                // The parameter object is empty because this SQL has no placeholders.
                DbParas = new
                {
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), DbParas);

                if (dt != null && dt.Rows.Count > 0)
                {
                    data = new List<KAB_Offline>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        KAB_Offline clt = new KAB_Offline { orderNo = DbUtils.GetString(dt.Rows[i]["ORDERNO"]), dataStr = DbUtils.GetString(dt.Rows[i]["INFO"]), type = DbUtils.GetInt(dt.Rows[i]["TYPE"]) };
                        data.Add(clt);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("历史口岸脱机查询异常!", ex.Message);
                return data;
            }
            return data;
        }
    }
}
