/*
 * Reads store, payment-method, pickup-point and delivery settings from the database for an
 * ordering front end, and builds the parameter object a payment library consumes. Most lookups
 * assemble SQL with named :parameters, run it through DbHelper.SelectAll, map the rows onto data
 * objects and, for the store config, store list, payment methods, pickup points and delivery
 * types, keep the result in CacheProc under a per-method key so later calls skip the query. The
 * nearest-store methods take their rows from GetMdInfoList and compare the distances
 * CommonUtils.GetTwoPointDistance returns. GetPayBaseInfo1 and GetPayBaseInfo collect name/value
 * items, copy each onto a matching PayBaseInfo property by reflection through ChangeType, and
 * gather those flagged appbj "1" into a sorted dictionary. Most errors are caught and logged, and
 * the caller gets a null or partly filled result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.Cache;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using static OrderService.Data.SMG_Data;
using static OrderService.Data.SMG_DataReqAndRes;
using PaymentLib;
using PromotionService;
using CommonService.PubData;
using System.Reflection;

namespace OrderService.Common
{
    /// <summary>
    /// Only static members and no fields, so every call reads either CacheProc or the database and
    /// calls share nothing but the cache.
    /// </summary>
    public class CommonProcSmg
    {
        #region 取门店定义配置信息
        /// <summary>
        /// 取门店定义配置信息
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <returns></returns>
        public static OrderService.Data.SMG_Data.MDDY_CFG GetMDDY_CFG(string storeCode)
        {
            OrderService.Data.SMG_Data.MDDY_CFG item = null;

            // The cache key is the method tag plus storeCode, so each store has its own entry. A
            // hit returns at once and skips both queries below, including the CRM URL lookup.
            item = CommonService.Cache.CacheProc.GetCache<OrderService.Data.SMG_Data.MDDY_CFG>("GetMDDY_CFGInfo", storeCode);
            if (item != null)
            {
                return item;
            }

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                // Setting Length to 0 empties the builder; the same builder is reused for the CRM
                // URL query further down, which is why it is cleared again there.
                strSql.Length = 0;
                strSql.Append(" SELECT SKTNO ,SKY,WXMERID,MDDM,YYY,PID,SZSP_ZLM,SZSP_JEM,SZSP_PLU,CRM_TYPE,ZTXXBJ");
                strSql.Append(" ,SZSP_GZ,KPQKXSBJ,BJ_NEEDBAG,DLSPXSBJ,KCKZFS,SPCXFS,XSJLCSKFSBJ,DBMXSBJ,ZTPSBJ,MDDM_CRM");
                strSql.Append(" ,MDMC,YYSJ1,YYSJ2,PHONE");
                strSql.Append(" FROM B2C_MDDY WHERE 1=1 ");
                // Only stores whose XSBJ is 1 are read, so a store with any other status is never
                // found here and the method returns null for it.
                strSql.Append(" AND XSBJ=" + 1);
                // With an empty storeCode no MDID filter is written, so the query covers every
                // active store and the first row the database returns is mapped. The MDID
                // parameter is still supplied below either way.
                if (!string.IsNullOrEmpty(storeCode))
                {
                    strSql.Append(" and MDID=:MDID");
                }
                prams = new
                {
                    MDID = storeCode
                };

                // Only row 0 is read. If several rows match, the rest are ignored, so the result
                // depends on the order the database returns them in.
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new OrderService.Data.SMG_Data.MDDY_CFG();
                    // Column names differ from property names: SKY fills skydm, WXMERID fills
                    // mchid, YYY fills yyydm and PID fills appId.
                    item.sktno = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    item.skydm = DbUtils.GetString(dt.Rows[0]["SKY"]);
                    item.mchid = DbUtils.GetString(dt.Rows[0]["WXMERID"]);
                    item.mddm = DbUtils.GetString(dt.Rows[0]["MDDM"]);
                    item.mdmc = DbUtils.GetString(dt.Rows[0]["MDMC"]);
                    item.yysj1 = DbUtils.GetString(dt.Rows[0]["YYSJ1"]);
                    item.yysj2 = DbUtils.GetString(dt.Rows[0]["YYSJ2"]);
                    item.yyydm = DbUtils.GetString(dt.Rows[0]["YYY"]);
                    item.appId = DbUtils.GetString(dt.Rows[0]["PID"]);
                    item.SZSP_ZLM = DbUtils.GetString(dt.Rows[0]["SZSP_ZLM"]);
                    item.SZSP_JEM = DbUtils.GetString(dt.Rows[0]["SZSP_JEM"]);
                    item.SZSP_PLU = DbUtils.GetInt(dt.Rows[0]["SZSP_PLU"]);
                    item.CRM_TYPE = DbUtils.GetInt(dt.Rows[0]["CRM_TYPE"]);
                    item.ZTXXBJ = DbUtils.GetInt(dt.Rows[0]["ZTXXBJ"]);
                    item.SZSP_GZ = DbUtils.GetInt(dt.Rows[0]["SZSP_GZ"]);
                    item.KPQKXSBJ = DbUtils.GetInt(dt.Rows[0]["KPQKXSBJ"]);
                    // Each flag mapped to bool is true only when the column reads exactly 1; a
                    // value of 2 or -1 gives false.
                    item.bj_shoppingbag = DbUtils.GetInt(dt.Rows[0]["BJ_NEEDBAG"]) == 1;
                    item.DLSPXSBJ = DbUtils.GetInt(dt.Rows[0]["DLSPXSBJ"]) == 1;
                    item.KCKZFS = DbUtils.GetInt(dt.Rows[0]["KCKZFS"]);
                    item.SPCXFS = DbUtils.GetInt(dt.Rows[0]["SPCXFS"]);
                    item.XSJLCSKFSBJ = DbUtils.GetInt(dt.Rows[0]["XSJLCSKFSBJ"]) == 1;
                    item.DBMXSBJ = DbUtils.GetInt(dt.Rows[0]["DBMXSBJ"]) == 1;
                    item.ZTPSBJ = DbUtils.GetInt(dt.Rows[0]["ZTPSBJ"]) == 1;
                    item.mddm_Crm = DbUtils.GetString(dt.Rows[0]["MDDM_CRM"]);
                }
            }
            catch (Exception ex)
            {
                // The method returns whatever item holds now: null if the query failed, or a
                // partly filled object if a column read threw. Nothing is cached, so the next call
                // queries again.
                LogHelper.Error("小程序相关配置查找异常！", ex);
                return item;
            }

            if (item != null)
            {
                //若CRM为CRM1.0计算URL赋值对象
                if (item.CRM_TYPE == 1)
                {
                    // CRM_TYPE 1 needs a second query for the CRM URL; stores with any other
                    // CRM_TYPE keep CRM_URL unset.
                    try
                    {
                        // SKTCRMCFG is joined to the store row on SKTNO, and the URL of the first
                        // matching row is taken. Without storeCode the join is not narrowed to one
                        // store.
                        strSql.Length = 0;
                        strSql.Append(" SELECT A.URL");
                        strSql.Append(" from SKTCRMCFG A,B2C_MDDY B WHERE A.SKTNO = b.SKTNO ");
                        if (!string.IsNullOrEmpty(storeCode))
                            strSql.Append(" and B.MDID = :MDID");

                        prams = new
                        {
                            MDID = storeCode
                        };

                        DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            item.CRM_URL = DbUtils.GetString(dt.Rows[0]["URL"]);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure here returns the store config without CRM_URL and skips the
                        // cache, so the next call runs both queries again.
                        LogHelper.Info("GetMDDY_CFG", "门店定义查找异常", e.Message, "");
                        return item;
                    }
                }
            }
           
            // Only a found store is cached. A store code with no active row gives null and is
            // queried afresh on every call.
            if (item != null)
            {
                CacheProc.AddCache("GetMDDY_CFGInfo", 240, item, storeCode);
            }

            return item;
        }
        #endregion

        #region 获取门店列表信息
        /// <summary>
        /// 获取门店列表信息
        /// </summary>
        /// <returns></returns>
        public static List<int> GetMDDYInfo()
        {
            List<int> item = null;

            // The cache key is an empty string, so one list is shared by all callers of this
            // method.
            item = CommonService.Cache.CacheProc.GetCache<List<int>>("GetMDDYInfo", "");
            if (item != null)
            {
                return item;
            }

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" SELECT MDID ");
                strSql.Append(" FROM B2C_MDDY WHERE XSBJ=1");
                // No parameters are bound; the filter XSBJ=1 is written directly into the SQL.
                DataTable dt = DbHelper.SelectAll(strSql.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new List<int>();
                    // Rows whose MDID reads 0 or below are skipped, so the list can come out empty
                    // even when rows exist. An empty list is not null, so it is still cached
                    // below.
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        int mdid = DbUtils.GetInt(dt.Rows[i]["MDID"]);
                        if (mdid > 0)
                        {
                            item.Add(mdid);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // On a query or mapping error nothing is cached and the return is null or the IDs
                // gathered before the error.
                LogHelper.Error("门店查找异常！", ex);
                return item;
            }
            if (item != null)
            {
                CacheProc.AddCache("GetMDDYInfo", 240, item, "");
            }
            return item;
        }
        #endregion

        #region 获取最近门店信息
        /// <summary>
        /// 获取最近门店信息（1：小程序_控式 ；2：小程序_面式 ；）
        /// </summary>
        /// <param name="localtype">1：小程序_控式 ；2：小程序_面式 ；</param>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <returns></returns>
        public static R_B2CStoreInfo GetNearMd(string localtype, string longitude, string latitude,out MsgInfo msgInfo)
        {
            R_B2CStoreInfo item = null;
            msgInfo = null;
            //1:门店状态正常
            string xsbj = "1";
            double dLongitude = 0;
            double dLatitude = 0;
            // Coordinates must parse as doubles with longitude above 0 and latitude at least 0.
            // For example "-73.9" as longitude is rejected, while "0" as latitude passes. A
            // failure ends the call with E2001 and no store.
            if (string.IsNullOrEmpty(longitude)
                || string.IsNullOrEmpty(latitude)
                || (!double.TryParse(longitude, out dLongitude))
                || (!double.TryParse(latitude, out dLatitude))
                || dLongitude <= 0
                || dLatitude < 0)
            {
                msgInfo = ErrorMsg.E2001("无效的经纬度");
                return item;
            }
            try
            {
                // Empty storeCode and empty name with xsbj "1" make GetMdInfoList return every
                // active store with its coordinates as text.
                List<MdData> mdDataList = GetMdInfoList("", xsbj,"");
                if ( (mdDataList != null && mdDataList.Count > 0))
                {
                    double dDis = 99999999;
                    double mdDIs = 99999999;
                    string diss = string.Empty;
                    for (int i = 0; i <= mdDataList.Count - 1; i++)
                    {
                        R_B2CStoreInfo temp = new R_B2CStoreInfo()
                        {
                            id = mdDataList[i].mdid,
                            name = mdDataList[i].mdmc,
                            address = mdDataList[i].address,
                            phone = mdDataList[i].phone,
                            distance = "0",
                            city = mdDataList[i].city,
                            cityCode = mdDataList[i].cityCode
                        };
                        // Both points are passed latitude first, then longitude. The store
                        // coordinates were turned into strings by GetMdInfoList and are parsed
                        // back here.
                        mdDIs = CommonUtils.GetTwoPointDistance(dLatitude, dLongitude, double.Parse(mdDataList[i].lat), double.Parse(mdDataList[i].lng));
                        // The distance is kept unrounded as text on the candidate and parsed again
                        // for the comparison below.
                        temp.distance = mdDIs.ToString();
                        // The first store seeds the minimum. After that a store replaces it only
                        // when strictly closer, so on a tie the earlier store in list order stays;
                        // distances 5.2, 3.1 and 3.1 keep the second store.
                        if (item == null)
                        {
                            item = new R_B2CStoreInfo();
                            item = temp;
                        }
                        else
                        {
                            if (double.Parse(temp.distance) < double.Parse(item.distance))
                            {
                                item = temp;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception sets E2002 but item still holds the nearest store found before it,
                // so callers need to check msgInfo and not only whether the result is null.
                msgInfo = ErrorMsg.E2002("GetNearMd", "服务器繁忙，请稍后重试。", "");
                LogHelper.Error("附近门店查找异常！GetNearMd", ex);
            }

            return item;
        }
        #endregion


        #region 获取最近门店列表信息
        /// <summary>
        /// 获取最近门店列表信息（1：小程序_控式 ；2：小程序_面式 ；）
        /// </summary>
        /// <param name="localtype">1：小程序_控式 ；2：小程序_面式 ；</param>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <returns></returns>
        public static List<R_B2CStoreInfo> GetNearMdList(string localtype, string longitude, string latitude, out MsgInfo msgInfo)
        {
            List<R_B2CStoreInfo> item = null;
            msgInfo = null;
            //1:门店状态正常
            string xsbj = "1";
            double dLongitude = 0;
            double dLatitude = 0;
            bool bLocalOk = false;
            // Unlike GetNearMd, bad or missing coordinates do not end the call. bLocalOk only
            // decides whether distances are computed; when it is false every store keeps the
            // distance "0".
            if (string.IsNullOrEmpty(longitude)
                || string.IsNullOrEmpty(latitude)
                || (!double.TryParse(longitude, out dLongitude))
                || (!double.TryParse(latitude, out dLatitude))
                || dLongitude <= 0
                || dLatitude < 0)
            {
                bLocalOk = false;
            }
            else
            {
                bLocalOk = true;
            }
            try
            {
                List<MdData> mdDataList = GetMdInfoList("", xsbj, "");
                if ((mdDataList != null && mdDataList.Count > 0))
                {
                    // The list keeps the order GetMdInfoList returned and is not sorted by
                    // distance here.
                    item = new List<R_B2CStoreInfo>();
                    for (int i = 0; i <= mdDataList.Count - 1; i++)
                    {
                        R_B2CStoreInfo temp = new R_B2CStoreInfo()
                        {
                            id = mdDataList[i].mdid,
                            name = mdDataList[i].mdmc,
                            address = mdDataList[i].address,
                            phone = mdDataList[i].phone,
                            distance = "0",
                            city = mdDataList[i].city,
                            cityCode = mdDataList[i].cityCode
                        };
                        if (bLocalOk)
                        {
                            // "F0" rounds to a whole number with no decimals, so a distance of
                            // 1234.6 is sent as "1235" and 0.4 as "0".
                            temp.distance = CommonUtils.GetTwoPointDistance(dLatitude, dLongitude, double.Parse(mdDataList[i].lat), double.Parse(mdDataList[i].lng)).ToString("F0");
                        }
                        item.Add(temp);
                    }

                }
            }
            catch (Exception ex)
            {
                // On error the result may hold the stores added before the failure, together with
                // E2002 in msgInfo.
                msgInfo = ErrorMsg.E2002("GetNearMdList", "服务器繁忙，请稍后重试。", "");
                LogHelper.Error("门店列表查找异常！GetNearMdList", ex);
            }

            return item;
        }
        #endregion


        #region 取门店信息列表(含当前门店)
        /// <summary>
        /// 取门店信息列表(含当前门店)
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <param name="xsbj">1=启用</param>
        /// <returns></returns>
        public static List<MdData> GetMdInfoList(string storeCode, string xsbj,string mdmc)
        {
            // This lookup is not cached; each call queries B2C_MDDY.
            List<MdData> retItem = null;

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" select MDID,MDDM,MDMC,PHONE,LNG,LAT,ADDRESS,XSBJ,CITY,QYDM ");
                strSql.Append(" FROM B2C_MDDY ");
                strSql.Append(" WHERE 1=1");
                // Each of the three filters is optional. With all three empty every store row is
                // returned whatever its status.
                if (!string.IsNullOrEmpty(xsbj))
                {
                    strSql.Append(" AND XSBJ=:XSBJ");
                }
                if (!string.IsNullOrEmpty(mdmc))
                {
                    // The name is wrapped in % on both sides below, so it matches anywhere in
                    // MDMC. AppendLine adds a newline, which SQL treats as whitespace.
                    strSql.AppendLine(" AND MDMC like :MDMC");
                }
                if (!string.IsNullOrEmpty(storeCode))
                {
                    // storeCode may list several IDs separated by commas. Each piece is trimmed
                    // and kept only when every character is a digit, so " 12, 3a ,7" becomes
                    // "12,7" and is written into the IN list.
                    string mdidList = string.Join(",", storeCode.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0 && s.All(char.IsDigit)));
                    strSql.AppendLine(" AND MDID in (" + mdidList + ") ");
                }

                // Both XSBJ and MDMC are supplied even when their clauses were not written. With
                // an empty name MDMC becomes "%%".
                prams = new
                {
                    XSBJ = xsbj,
                    MDMC = "%" + mdmc + "%"
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    retItem = new List<MdData>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        MdData item = new MdData();
                        // mdid goes through GetInt and back to text, and lng and lat are stored as
                        // double text that GetNearMd and GetNearMdList parse again.
                        item.mdid = DbUtils.GetInt(dt.Rows[i]["MDID"]).ToString();
                        item.mdmc = DbUtils.GetString(dt.Rows[i]["MDMC"]);
                        item.phone = DbUtils.GetString(dt.Rows[i]["PHONE"]);
                        item.address = DbUtils.GetString(dt.Rows[i]["ADDRESS"]);
                        item.city = DbUtils.GetString(dt.Rows[i]["CITY"]);
                        item.cityCode = DbUtils.GetString(dt.Rows[i]["QYDM"]);
                        item.lng = DbUtils.GetDouble(dt.Rows[i]["LNG"]).ToString();
                        item.lat = DbUtils.GetDouble(dt.Rows[i]["LAT"]).ToString();

                        retItem.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // retItem is created before the row loop, so an error during mapping returns the
                // rows read so far, and an error in the query returns null.
                LogHelper.Error("门店列表查找异常！GetMdInfoList", ex);
                return retItem;
            }
            return retItem;
        }
        #endregion

        #region 首页信息
        /// <summary>
        /// 首页信息
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <param name="ddly">订单来源</param>
        /// <returns></returns>
        public static R_InfoRes GetInfoList(string storeCode, string ddly,out MsgInfo msgInfo)
        {
            msgInfo = null;
            // A store code is required; an empty one gives E2001 before any query.
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("请选择当前门店");
                return null;
            }
            R_InfoRes item = null;
            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                string infoString = "";
                strSql.Length = 0;
                strSql.Append(" SELECT NR,URL FROM XCXXSNR");
                strSql.Append(" WHERE FDBH=:FDBH");
                prams = new
                {
                    FDBH=storeCode,
                };

                // Only the first XCXXSNR row for the store is used: NR holds several entries
                // separated by '|', and URL holds a single value.
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new R_InfoRes();
                    infoString = DbUtils.GetString(dt.Rows[0]["NR"]);
                    item.infoUrl = DbUtils.GetString(dt.Rows[0]["URL"]);
                }
                // infoString is non-empty only when a row was found, so item already exists
                // whenever this block runs. Splitting "a|b||c" gives four entries, one of them
                // empty, and each becomes an Info.
                if (!string.IsNullOrEmpty(infoString))
                {
                    item.infoList = new List<Info>();
                    string[] infoList = infoString.Split('|');
                    foreach (var info in infoList)
                    {
                        Info temp = new Info();
                        temp.info = info;
                        item.infoList.Add(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns item as it stands with msgInfo left null, so the caller
                // sees the same result as when the store has no row.
                return item;
            }
            return item;
        }
        #endregion

        #region 门店简介和部门简介
        /// <summary>
        /// 门店简介和部门简介
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <param name="deptCode">部门代码</param>
        /// <returns></returns>
        public static R_ShopAndBMInfoRes GetShopOrBMInfo(string storeCode, string deptCode, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // Both codes are required and the store is checked first, so with both empty the
            // message asks for the store.
            if (string.IsNullOrEmpty(storeCode))
            {
                msgInfo = ErrorMsg.E2001("请选择当前门店");
                return null;
            }
            else if (string.IsNullOrEmpty(deptCode))
            {
                msgInfo = ErrorMsg.E2001("部门信息输入有误");
                return null;
            }
            R_ShopAndBMInfoRes item = null;
            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                // SHOPIMAGE joins BM on DEPTID and is filtered by BMDM alone; storeCode only has
                // to pass the check above. The first matching row is mapped.
                strSql.Append(" SELECT A.LOGO,A.BACKGROUND,A.DESCRIBE,B.DEPT_NAME FROM SHOPIMAGE A,BM B");
                strSql.Append(" WHERE A.DEPTID=B.DEPTID AND B.BMDM=:BMDM");
                prams = new
                {
                    BMDM = deptCode,
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new R_ShopAndBMInfoRes();  
                    item.logoUrl= DbUtils.GetString(dt.Rows[0]["LOGO"]);
                    item.imageUrl = DbUtils.GetString(dt.Rows[0]["BACKGROUND"]);
                    item.desc = DbUtils.GetString(dt.Rows[0]["DESCRIBE"]);
                    item.deptName = DbUtils.GetString(dt.Rows[0]["DEPT_NAME"]);
                }
            }
            catch (Exception ex)
            {
                // An exception returns item as it stands with msgInfo left null, the same as when
                // no row matches.
                return item;
            }
            return item;
        }
        #endregion

        #region 取门店收款方式
        /// <summary>
        /// 取门店收款方式
        /// </summary>
        /// <param name="storeCode">门店代码</param>
        /// <returns></returns>
        public static List<SMG_PayItem> GetSKFSList(string storeCode, string ddly = "")
        {
            List<SMG_PayItem> item = null;

            // The key joins storeCode and ddly with "&", so one store has a separate entry per
            // source, for example "101&13" and "101&12".
            item = CommonService.Cache.CacheProc.GetCache<List<SMG_PayItem>>("GetSKFSList", storeCode+"&"+ddly);
            if (item != null)
            {
                return item;
            }

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" select B.CODE,B.NAME,B.TYPE,A.PS_BJ,A.ZT_BJ,A.DD_BJ ");
                strSql.Append(" FROM SKFS_SMG A,SKFS B");
                strSql.Append(" WHERE A.CODE = B.CODE");
                // ddly decides which codes are allowed. Sources 13 and 3 keep only codes listed in
                // BFCONFIG record 860, sources 12 and 2 only those in 861, and any other value,
                // including the default empty string, drops codes listed in 860, 861 or 862.
                if (ddly == 13.ToString() || ddly == 3.ToString()) //微信
                {
                    strSql.Append(" AND A.CODE in(select cur_val from BFCONFIG where jlbh in(" + 860 + "))");

                }
                else if (ddly == 12.ToString() || ddly == 2.ToString()) //支付宝
                {
                    strSql.Append(" AND A.CODE in(select cur_val from BFCONFIG where jlbh in(" + 861 + "))");

                }
                else
                {
                    strSql.Append(" AND A.CODE not in(select cur_val from BFCONFIG where jlbh in(" + 862 + "," + 860 + "," + 861 + "))");
                }
                // Without storeCode the payment methods of every store are returned, so the same
                // code can appear more than once.
                if (!string.IsNullOrEmpty(storeCode))
                {
                    strSql.Append(" and A.FDBH=:FDBH");
                }
                prams = new
                {
                    FDBH = storeCode
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new List<SMG_PayItem>();
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        // id and paycode both come from CODE, and the three flag columns are kept
                        // as ints and not turned into bools.
                        SMG_PayItem skfs = new SMG_PayItem()
                        {

                            id = DbUtils.GetInt(dt.Rows[i]["CODE"]).ToString(),
                            paycode = DbUtils.GetInt(dt.Rows[i]["CODE"]).ToString(),
                            paytype = DbUtils.GetInt(dt.Rows[i]["TYPE"]).ToString(),
                            name = DbUtils.GetString(dt.Rows[i]["NAME"]),
                            ps_bj = DbUtils.GetInt(dt.Rows[i]["PS_BJ"]),
                            zt_bj = DbUtils.GetInt(dt.Rows[i]["ZT_BJ"]),
                            dd_bj = DbUtils.GetInt(dt.Rows[i]["DD_BJ"])
                        };
                        item.Add(skfs);
                    }
                }

                // An empty result leaves item null, so nothing is cached and the query runs again
                // on the next call.
                if (item != null)
                {
                    CacheProc.AddCache("GetSKFSList", 240, item, storeCode + "&" + ddly);
                }

            }
            catch (Exception ex)
            {
                // Caching sits inside the try, so an error while mapping returns the rows read so
                // far without caching them.
                LogHelper.Error("小程序相关收款方式查找异常！", ex);
                return item;
            }

            return item;
        }
        #endregion

        #region 可以自提点信息
        /// <summary>
        /// 自提点信息
        /// </summary>
        /// <param name="storeCode">门店代码</param>
        /// <returns></returns>
        public static List<SelfShopInfo> GetSelfShopInfoList(string storeCode, int selfShopId = -1)
        {
            List<SelfShopInfo> item = null;

            // The key is storeCode and the ID joined by "&", so "1" with ID 23 and "12" with ID 3
            // give different entries.
            item = CommonService.Cache.CacheProc.GetCache<List<SelfShopInfo>>("GetSelfShopInfoList", storeCode + "&" + selfShopId);
            if (item != null)
            {
                return item;
            }

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" SELECT ID,NAME,KSSJ,JSSJ,DESC1");
                strSql.Append(" FROM ZTDXXDEF");
                strSql.Append(" WHERE FDBH=:FDBH");
                // With the default of -1 every pickup point of the store is returned. Any ID of 0
                // or more narrows the query to that one row.
                if (selfShopId > -1)
                {
                    strSql.Append(" AND ID=:ID");
                }
                // ID is supplied even when the ID clause was not written.
                prams = new
                {
                    FDBH = storeCode,
                    ID = selfShopId
                };

                // Every pickup point is also filtered by FDBH, so an empty storeCode matches only
                // rows whose FDBH equals the bound empty value.
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new List<SelfShopInfo>();
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        SelfShopInfo ztdDef = new SelfShopInfo()
                        {
                            id = DbUtils.GetInt(dt.Rows[i]["ID"]).ToString(),
                            name = DbUtils.GetString(dt.Rows[i]["NAME"]),
                            startTime = DbUtils.GetString(dt.Rows[i]["KSSJ"]),
                            endTime = DbUtils.GetString(dt.Rows[i]["JSSJ"]),
                            desc = DbUtils.GetString(dt.Rows[i]["DESC1"])
                        };
                        item.Add(ztdDef);
                    }
                }

                // Only a non-null list is cached, under the same key used for the lookup at the
                // top of the method.
                if (item != null)
                {
                    CacheProc.AddCache("GetSelfShopInfoList", 240, item, storeCode + "&" + selfShopId);
                }

            }
            catch (Exception ex)
            {
                // The log message carries the pickup ID. The return is null if the query failed,
                // or the rows read so far if mapping failed.
                LogHelper.Error("自提点信息（" + selfShopId + "）查找异常！", ex);
                return item;
            }

            return item;
        }
        #endregion

        #region 配送方式信息
        /// <summary>
        /// 配送方式信息
        /// </summary>
        /// <param name="storeCode">门店代码</param>
        /// <returns></returns> 
        public static List<DeliveryType> GetDeliveryTypeInfoList(string storeCode, int pslx = -100)
        {
            List<DeliveryType> item = null;

            // The key joins storeCode and pslx by "&", as for the pickup points.
            // pslx -100 means every delivery type.
            item = CommonService.Cache.CacheProc.GetCache<List<DeliveryType>>("GetDeliveryTypeInfoList", storeCode + "&" + pslx);
            if (item != null)
            {
                return item;
            }

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" SELECT SHLX,NAME,KDNAME,KDDM,DESC1");
                strSql.Append(" FROM PSFSDEF ");
                strSql.Append(" WHERE FDBH=:FDBH");
                // Any pslx other than -100 becomes an SHLX filter, negative values included.
                if (pslx != -100)
                {
                    strSql.Append(" AND SHLX=:SHLX");
                }
                // SHLX is supplied even when the SHLX clause was not written.
                prams = new
                {
                    FDBH = storeCode,
                    SHLX = pslx
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    item = new List<DeliveryType>();
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        // SHLX is read as an int deliveryType. KDNAME and KDDM give the carrier
                        // name and code as text.
                        DeliveryType psFsDef = new DeliveryType()
                        {
                            deliveryType = DbUtils.GetInt(dt.Rows[i]["SHLX"]),
                            deliveryTypeName = DbUtils.GetString(dt.Rows[i]["NAME"]),
                            deliveryCompanyName = DbUtils.GetString(dt.Rows[i]["KDNAME"]),
                            deliveryCompanyCode = DbUtils.GetString(dt.Rows[i]["KDDM"]),
                            deliveryDesc = DbUtils.GetString(dt.Rows[i]["DESC1"])
                        };
                        item.Add(psFsDef);
                    }
                }

                // Only a non-null list is cached, so a store with no delivery types is queried on
                // every call.
                if (item != null)
                {
                    CacheProc.AddCache("GetDeliveryTypeInfoList", 240, item, storeCode + "&" + pslx);
                }

            }
            catch (Exception ex)
            {
                // The log message carries pslx. The return is null or the rows read before the
                // error.
                LogHelper.Error("配送方式信息（" + pslx + "）查找异常！", ex);
                return item;
            }

            return item;
        }
        #endregion


        #region 支付接口基础信息
        /// <summary>
        /// 取支付接口基础信息
        /// </summary>
        /// <param name="skfsCode">收款方式编号</param>
        /// <param name="storeId">门店代码</param>
        /// <returns></returns>
        public static PayBaseInfo GetPayBaseInfo1(string skfsCode, string storeId)
        {
            PayBaseInfo payBaseInfo = null;
            //1：支付通道1
            //0：总部
            int payChannel = 0;

            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                // BFCONFIG record 1 holds the channel selector that picks one of the fixed
                // settings blocks below.
                strSql.Append(" select CUR_VAL from BFCONFIG where JLBH =1");
                prams = new
                {
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    payChannel = DbUtils.GetInt(dt.Rows[0]["CUR_VAL"]);
                }


                #region items赋值
                // Each item is a name/value pair. A name that matches a PayBaseInfo property,
                // ignoring case, is copied onto it, and appbj "1" also puts the pair into AppPram.
                List<PayBaseFkfsItem> items = new List<PayBaseFkfsItem>();

                PayBaseFkfsItem item = null;

                #region 支付通道1

                // payChannel is read from BFCONFIG record 1. 1, 0 and 2 each pick a fixed block of
                // settings. Any other value leaves items empty, and PayBaseInfo then carries only
                // the URLs below.
                if (payChannel == 1)
                {
                    //**********************不加入SortedDictionary**********************
                    //商户号
                    item = new PayBaseFkfsItem();
                    // MerId and Sign carry appbj "0": they can set matching PayBaseInfo properties
                    // but stay out of AppPram.
                    item.name = "MerId";
                    item.value = "YOUR_MCH_ID_1";
                    item.appbj = "0";
                    items.Add(item);

                    //签名
                    item = new PayBaseFkfsItem();
                    item.name = "Sign";
                    // A missing appSettings key gives null. ChangeType calls ToString on its
                    // value, so if Sign matches a property the key has to exist or the call ends
                    // in the catch below.
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel1_Sign"];
                    item.appbj = "0";
                    items.Add(item);
                    //********************************************************************

                    //小程序ID
                    item = new PayBaseFkfsItem();
                    item.name = "Appid";
                    item.value = "YOUR_APP_ID_1";
                    item.appbj = "1";
                    items.Add(item);
                    item = new PayBaseFkfsItem();
                    //微信支付类型
                    item.name = "Trade_type";
                    item.value = "JSAPI";
                    item.appbj = "1";
                    items.Add(item);
                    //小程序类型
                    item = new PayBaseFkfsItem();
                    item.name = "UsedType";
                    item.value = "MINIAPP";
                    item.appbj = "1";
                    items.Add(item);
                    //证书路径
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPath";
                    // SignCertPath and SignCertPwd carry appbj "1", so the certificate file path
                    // and its password reach the payment library through AppPram.
                    item.value = @"C:\certContoso证书p12\apiclient_cert.p12";
                    item.appbj = "1";
                    items.Add(item);
                    //证书密码
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPwd";
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel1_SignCertPwd"];
                    item.appbj = "1";
                    items.Add(item);


                }

                #endregion

                #region 总部

                // The three channel blocks use the same names and appbj flags and differ only in
                // the values.
                if (payChannel == 0)
                {
                    //**********************不加入SortedDictionary**********************
                    //商户号
                    item = new PayBaseFkfsItem();
                    item.name = "MerId";
                    item.value = "YOUR_MCH_ID_0";
                    item.appbj = "0";
                    items.Add(item);

                    //签名
                    item = new PayBaseFkfsItem();
                    item.name = "Sign";
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel0_Sign"];
                    item.appbj = "0";
                    items.Add(item);
                    //********************************************************************

                    //小程序ID
                    item = new PayBaseFkfsItem();
                    item.name = "Appid";
                    item.value = "YOUR_APP_ID_0";
                    item.appbj = "1";
                    items.Add(item);
                    item = new PayBaseFkfsItem();
                    //微信支付类型
                    item.name = "Trade_type";
                    item.value = "JSAPI";
                    item.appbj = "1";
                    items.Add(item);
                    //小程序类型
                    item = new PayBaseFkfsItem();
                    item.name = "UsedType";
                    item.value = "MINIAPP";
                    item.appbj = "1";
                    items.Add(item);
                    //证书路径
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPath";
                    item.value = @"C:\certFabrikam证书p12\apiclient_cert.p12";
                    item.appbj = "1";
                    items.Add(item);
                    //证书密码
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPwd";
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel0_SignCertPwd"];
                    item.appbj = "1";
                    items.Add(item);


                }

                #endregion

                #region 支付通道2

                if (payChannel == 2)
                {
                    //**********************不加入SortedDictionary**********************
                    //商户号
                    item = new PayBaseFkfsItem();
                    item.name = "MerId";
                    item.value = "YOUR_MCH_ID_2";
                    item.appbj = "0";
                    items.Add(item);

                    //签名
                    item = new PayBaseFkfsItem();
                    item.name = "Sign";
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel2_Sign"];
                    item.appbj = "0";
                    items.Add(item);
                    //********************************************************************

                    //小程序ID
                    item = new PayBaseFkfsItem();
                    item.name = "Appid";
                    item.value = "YOUR_APP_ID_2";
                    item.appbj = "1";
                    items.Add(item);
                    item = new PayBaseFkfsItem();
                    //微信支付类型
                    item.name = "Trade_type";
                    item.value = "JSAPI";
                    item.appbj = "1";
                    items.Add(item);
                    //小程序类型
                    item = new PayBaseFkfsItem();
                    item.name = "UsedType";
                    item.value = "MINIAPP";
                    item.appbj = "1";
                    items.Add(item);
                    //证书路径
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPath";
                    item.value = @"C:\certTailspin证书p12\apiclient_cert.p12";
                    item.appbj = "1";
                    items.Add(item);
                    //证书密码
                    item = new PayBaseFkfsItem();
                    item.name = "SignCertPwd";
                    item.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel2_SignCertPwd"];
                    item.appbj = "1";
                    items.Add(item);


                }

                #endregion
                #endregion

                #region 支付接口基础信息赋值
                // BankType and the fixed WeChat Pay endpoints are set before the item loop. An
                // item whose name matched one of these properties would overwrite it there.
                payBaseInfo = new PayBaseInfo();
                payBaseInfo.BankType = BankType.WXMINI;
                payBaseInfo.FrontEndUrl = "";
                payBaseInfo.RefoundUri = "https://api.mch.weixin.qq.com/secapi/pay/refund";
                payBaseInfo.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                payBaseInfo.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                payBaseInfo.CloseOrderUri = "https://api.mch.weixin.qq.com/pay/closeorder";
                payBaseInfo.SchRefundUri = "https://api.mch.weixin.qq.com/pay/refundquery";
                //小程序支付特有参数
                SortedDictionary<string, string> appPram = new SortedDictionary<string, string>();
                // For each item every public instance property is scanned, and the match ignores
                // case, so the name "Appid" would fill a property called AppId or APPID.
                for (int i = 0; i < items.Count; i++)
                {
                    //反射赋值
                    PropertyInfo[] ps = typeof(PayBaseInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (PropertyInfo p in ps)
                    {
                        if (p.Name.ToUpper() == items[i].name.ToUpper())
                        {
                            // ChangeType turns the text into the property's type, for example an
                            // enum name into the enum value.
                            var val = ChangeType(items[i].value, p.PropertyType);
                            p.SetValue(payBaseInfo, val, null); //加入

                        }
                    }
                    //加入支付类SortedDictionary
                    if (items[i].appbj == "1")
                    {
                        // SortedDictionary.Add throws on a key that is already present, so each
                        // appbj "1" name may occur only once in items.
                        appPram.Add(items[i].name, items[i].value);
                    }
                }
                payBaseInfo.AppPram = appPram;
                #endregion
            }
            catch (Exception ex)
            {

                // payBaseInfo is null unless the error came after it was created, in which case it
                // is returned partly filled.
                LogHelper.Error("GetPayBaseInfo异常！", ex);
                return payBaseInfo;
            }


            return payBaseInfo;
        }

        /// <summary>
        /// Builds payment settings from B2C_FKFSITEM rows for the payment method or the source's
        /// configured default, then appends the values of the channel chosen by PayChannels (its
        /// signing key and certificate password from the site's appSettings PayChannelN_Sign and
        /// PayChannelN_SignCertPwd).
        /// ddly 13 or 3 is WeChat and 12 or 2 is Alipay, the same mapping as in GetSKFSList.
        /// </summary>
        public static PayBaseInfo GetPayBaseInfo(string skfsCode, string storeId, string ddly)
        {
            PayBaseInfo payBaseInfo = null;
            //1：支付通道1
            //0：总部
            int payChannel = 0;
            List<PayBaseFkfsItem> items = null;


            StringBuilder strSql = new StringBuilder();

            object prams = new object();
            try
            {
                strSql.Length = 0;
                // B2C_FKFSITEM supplies the base items, and the WHERE clause is assembled from the
                // branches below.
                strSql.Append(" select ID,NAME,VALUE,APPBJ from B2C_FKFSITEM WHERE");
                // An empty skfsCode falls back to the default method ID in BFCONFIG record 860 for
                // sources 13 and 3, or 861 for 12 and 2. That subquery is compared with =, so it
                // has to return a single value.
                if (string.IsNullOrEmpty(skfsCode))
                {
                    //扫码必须指定
                    if (ddly == 13.ToString() || ddly == 3.ToString()) //微信
                    {
                        strSql.Append(" ID=(select cur_val from BFCONFIG where jlbh in(" + 860 + "))"); //1.0 无cur_val

                    }
                    else if (ddly == 12.ToString() || ddly == 2.ToString()) //支付宝
                    {
                        strSql.Append(" ID=(select cur_val from BFCONFIG where jlbh in(" + 861 + "))"); //1.0 无cur_val

                    }
                }
                else
                {
                    strSql.Append(" ID=:ID");
                }
                //1.0无（为参数表配置参数）
                if (!string.IsNullOrEmpty(storeId))
                {
                    // Rows with FDBH 0 apply to every store and are read together with the store's
                    // own rows; without storeId only those shared rows are read. A name defined at
                    // both levels gives two items.
                    strSql.Append(" AND (FDBH=0 OR FDBH=:FDBH)");
                }
                else
                {
                    strSql.Append(" AND FDBH=0");
                }
                //------------------------------------------
                prams = new
                {
                    ID = skfsCode,
                    FDBH = storeId
                };

                DataTable dt = DbHelper.SelectAll(strSql.ToString(), prams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    items = new List<PayBaseFkfsItem>();
                    for (int i = 0; i <= dt.Rows.Count - 1; i++)
                    {
                        PayBaseFkfsItem item = new PayBaseFkfsItem()
                        {
                            id = DbUtils.GetInt(dt.Rows[i]["ID"]).ToString(),
                            name = DbUtils.GetString(dt.Rows[i]["NAME"]),
                            value = DbUtils.GetString(dt.Rows[i]["VALUE"]),
                            appbj = DbUtils.GetInt(dt.Rows[i]["APPBJ"]).ToString()
                        };
                        //可以提出支付通道，用来赋值门店代号的
                        if (item.name == "PayChannels")
                        {
                            payChannel = int.Parse(item.value);
                        }
                        else {
                            items.Add(item);
                        }
                      
                    }
                }

            }
            catch (Exception ex)
            {

                LogHelper.Error("取GetPayBaseInfo异常！", ex);
                return payBaseInfo;
            }
            // items is null when no rows matched. The call then returns null without adding any
            // channel values.
            if (items == null)
            {
                return payBaseInfo;
            }

            #region 扫码参数配置
            //扫码需补充一个支付宝基础信息
            PayBaseFkfsItem item1 = null;
            // The values below are appended to whatever rows came from B2C_FKFSITEM. When the
            // query fails or returns no rows, null is returned before this point.
            if (payChannel == 1)
            {

                item1 = new PayBaseFkfsItem();
                item1.name = "MerId";
                item1.value = "YOUR_MCH_ID_1";
                item1.appbj = "0";
                items.Add(item1);

                item1 = new PayBaseFkfsItem();
                item1.name = "Sign";
                item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel1_Sign"];
                item1.appbj = "0";
                items.Add(item1);
                // For channel 1, WeChat sources get the mini-program ID and certificate, Alipay
                // sources get four key file paths, and any other ddly gets only MerId and Sign.
                if (ddly == 13.ToString() || ddly == 3.ToString()) //微信
                {
                    //小程序ID
                    item1 = new PayBaseFkfsItem();
                    item1.name = "Appid";
                    item1.value = "YOUR_APP_ID_1";
                    item1.appbj = "1";
                    items.Add(item1);

                    //证书路径
                    item1 = new PayBaseFkfsItem();
                    item1.name = "SignCertPath";
                    item1.value = @"C:\certContoso证书p12\apiclient_cert.p12";
                    item1.appbj = "1";
                    items.Add(item1);
                    //证书密码
                    item1 = new PayBaseFkfsItem();
                    item1.name = "SignCertPwd";
                    item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel1_SignCertPwd"];
                    item1.appbj = "1";
                    items.Add(item1);
                }
                else if (ddly == 12.ToString() || ddly == 2.ToString()) //支付宝
                {
                    //支付宝公钥证书路径
                    item1 = new PayBaseFkfsItem();
                    // These four key file paths carry appbj "1", so they reach the payment library
                    // only through AppPram.
                    item1.name = "ALIPAY_PUBLIC_KEY";
                    item1.value = "C:\\certContoso证书pem\\alipay_public_key.pem";
                    item1.appbj = "1";
                    items.Add(item1);
                    //应用私钥证书路径
                    item1 = new PayBaseFkfsItem();
                    item1.name = "ALIPAY_PRIVATE_KEY";
                    item1.value = "C:\\certContoso证书pem\\alipay_private_key.pem";
                    item1.appbj = "1";
                    items.Add(item1);
                    //应用公钥证书路径
                    item1 = new PayBaseFkfsItem();
                    item1.name = "APP_PUBLIC_KEY";
                    item1.value = "C:\\certContoso证书pem\\public_key.pem";
                    item1.appbj = "1";
                    items.Add(item1);
                    //应用私钥证书路径
                    item1 = new PayBaseFkfsItem();
                    item1.name = "APP_PRIVATE_KEY";
                    item1.value = "C:\\certContoso证书pem\\private_key.pem";
                    item1.appbj = "1";
                    items.Add(item1);
                }
            }
            // Channels 0 and 2 add the WeChat-style Appid and certificate items whatever ddly is.
            if (payChannel == 0)
            {
                //**********************不加入SortedDictionary**********************
                //商户号
                item1 = new PayBaseFkfsItem();
                item1.name = "MerId";
                item1.value = "YOUR_MCH_ID_0";
                item1.appbj = "0";
                items.Add(item1);

                //签名
                item1 = new PayBaseFkfsItem();
                item1.name = "Sign";
                item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel0_Sign"];
                item1.appbj = "0";
                items.Add(item1);
                //********************************************************************

                //小程序ID
                item1 = new PayBaseFkfsItem();
                item1.name = "Appid";
                item1.value = "YOUR_APP_ID_0";
                item1.appbj = "1";
                items.Add(item1);
                //证书路径
                item1 = new PayBaseFkfsItem();
                item1.name = "SignCertPath";
                item1.value = @"C:\certFabrikam证书p12\apiclient_cert.p12";
                item1.appbj = "1";
                items.Add(item1);
                //证书密码
                item1 = new PayBaseFkfsItem();
                item1.name = "SignCertPwd";
                item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel0_SignCertPwd"];
                item1.appbj = "1";
                items.Add(item1);
            }
            if (payChannel == 2)
            {
                //**********************不加入SortedDictionary**********************
                //商户号
                item1 = new PayBaseFkfsItem();
                item1.name = "MerId";
                item1.value = "YOUR_MCH_ID_2";
                item1.appbj = "0";
                items.Add(item1);

                //签名
                item1 = new PayBaseFkfsItem();
                item1.name = "Sign";
                item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel2_Sign"];
                item1.appbj = "0";
                items.Add(item1);
                //********************************************************************

                //小程序ID
                item1 = new PayBaseFkfsItem();
                item1.name = "Appid";
                item1.value = "YOUR_APP_ID_2";
                item1.appbj = "1";
                items.Add(item1);
                //证书路径
                item1 = new PayBaseFkfsItem();
                item1.name = "SignCertPath";
                item1.value = @"C:\certTailspin证书p12\apiclient_cert.p12";
                item1.appbj = "1";
                items.Add(item1);
                //证书密码
                item1 = new PayBaseFkfsItem();
                item1.name = "SignCertPwd";
                item1.value = System.Configuration.ConfigurationManager.AppSettings["PayChannel2_SignCertPwd"];
                item1.appbj = "1";
                items.Add(item1);
            }

            // Trade_type and UsedType are appended for every channel, including Alipay sources and
            // channel values other than 0, 1 and 2.
            item1 = new PayBaseFkfsItem();
            //微信支付类型
            item1.name = "Trade_type";
            item1.value = "JSAPI";
            item1.appbj = "1";
            items.Add(item1);
            //小程序类型
            item1 = new PayBaseFkfsItem();
            item1.name = "UsedType";
            item1.value = "MINIAPP";
            item1.appbj = "1";
            items.Add(item1);

            //扫码参数配置
            #endregion
            #region 支付接口基础信息赋值
            payBaseInfo = new PayBaseInfo();
            //扫码
            if (ddly == 13.ToString() || ddly == 3.ToString()) //微信
            {
                // Only WeChat sources get the WeChat Pay endpoints. Alipay sources get BankType
                // alone, and any other ddly leaves both BankType and the endpoints unset.
                payBaseInfo.BankType = BankType.WXMINI; //赋值是否小程序
                payBaseInfo.RefoundUri = "https://api.mch.weixin.qq.com/secapi/pay/refund";
                payBaseInfo.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                payBaseInfo.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                payBaseInfo.CloseOrderUri = "https://api.mch.weixin.qq.com/pay/closeorder";
                payBaseInfo.SchRefundUri = "https://api.mch.weixin.qq.com/pay/refundquery";
            }
            else if (ddly == 12.ToString() || ddly == 2.ToString()) //支付宝
            {
                payBaseInfo.BankType = BankType.ALIPAY_PAY;
            }
            //小程序支付特有参数
            SortedDictionary<string, string> appPram = new SortedDictionary<string, string>();
            // This is the same copy as in GetPayBaseInfo1, but it runs outside the try, so a
            // conversion error or a repeated appbj "1" name reaches the caller as an exception.
            for (int i = 0; i < items.Count; i++)
            {
                //反射赋值
                PropertyInfo[] ps = typeof(PayBaseInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo p in ps)
                {
                    if (p.Name.ToUpper() == items[i].name.ToUpper())
                    {
                        var val = ChangeType(items[i].value, p.PropertyType);
                        p.SetValue(payBaseInfo, val, null); //加入

                    }
                }
                //加入支付类SortedDictionary
                if (items[i].appbj == "1")
                {
                    appPram.Add(items[i].name, items[i].value);
                }
            }
            // AppPram holds only the appbj "1" items, ordered by key, whether they came from the
            // table or were appended above.
            payBaseInfo.AppPram = appPram;
            #endregion
            return payBaseInfo;
        }
        #endregion
        #region 支付特有处理
        /// <summary>
        /// 反射赋值时转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static object ChangeType(object value, Type t)
        {
            // value must not be null, since ToString is called on it first. An empty string maps
            // to DateTime.MinValue, 0 or false for those three types; for any other type it goes
            // on to the conversions below.
            if (String.IsNullOrEmpty(value.ToString()))
            {
                if (t == typeof(System.DateTime))
                {
                    return DateTime.MinValue;
                }
                else if (t == typeof(System.Int32))
                {
                    return 0;
                }
                else if (t == typeof(System.Boolean))
                {
                    return false;
                }
            }
            //直接判断 是否为枚举，象支付方式是枚举类型
            if (t.BaseType == typeof(System.Enum))
            {
                return Enum.Parse(t, value.ToString());
            }
            else if (t == typeof(System.Text.Encoding))
            {
                // Encoding properties take an encoding name, for example "utf-8".
                return System.Text.Encoding.GetEncoding(value.ToString());
            }
            else
            {
                // Every other type uses Convert.ChangeType, so "15" becomes the int 15. An empty
                // string for a type not handled above, such as decimal, throws a FormatException
                // here.
                return System.Convert.ChangeType(value, t);
            }
        }
        #endregion

    }
}
