/*
 * Reads several lookup tables and maps each row into small result objects. Most methods run one
 * unfiltered SELECT and copy the columns into a list. GetKCDDList instead follows a store to the
 * FDDEF entry its PSZX points to. GetSHQYList turns a flat table of region codes into a four-level
 * tree by comparing code prefixes. Every method returns null with msgInfo null when its query
 * yields no rows. On an exception each method logs it, sets msgInfo and returns whatever it had
 * built. Nothing is cached, so each call queries the database.
 */
using CommonService;
using CommonService.Cache;
using CommonService.PubData;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BaseService.Common
{
    /// <summary>
    /// Stateless static helpers; each call builds its own SQL and parameter object.
    /// </summary>
    public class JdProc
    {
        /// <summary>
        /// 取库存地点列表
        /// </summary>
        /// <param name="storeId">门店ID</param>
        /// <param name="msgInfo">错误信息</param>
        /// <returns></returns>
        public static KCDD GetKCDDList(string storeId, out MsgInfo msgInfo)
        {
            KCDD result = null;
            msgInfo = null;
            try
            {
                // 取库存地点，门店取对应的配送中心
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                SqlBuilder.Append(" SELECT B.DEPTID,FD.FDBH,FD.FDMC");
                SqlBuilder.Append(" from FDDEF F ,FDDEF FD,BM B");
                SqlBuilder.Append(" WHERE B.DEPTID = FD.DEPTID  ");
                // F is the store row selected by FDBH. FD is any FDDEF row whose DEPTID equals the
                // store's PSZX and whose FDLXDM is 0. BM is joined on that DEPTID, so a department
                // without a BM row yields no result.
                SqlBuilder.Append(" AND FD.FDLXDM = 0 AND F.FDBH=:FDBH AND F.PSZX  = FD.DEPTID");
                paramValues = new { FDBH = storeId };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                // With no matching row the result stays null. A store whose PSZX points at nothing
                // therefore gets null, not an empty object.
                if (data != null && data.Rows.Count > 0)
                {
                    result = new KCDD();
                    // Only the first row is used; DEPTID and FDMC are the centre's.
                    result.deptid = DbUtils.GetInt(data.Rows[0]["DEPTID"]);
                    result.fdmc = DbUtils.GetString(data.Rows[0]["FDMC"]);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its details, while msgInfo gets only the generic
                // message.
                CommonService.LogHelper.Error("GetKCDDList", "取库存地点异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetKCDDList", "取库存地点异常", "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 取收货方式
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<SHFS> GetSHFSList(string storeId, out MsgInfo msgInfo)
        {
            List<SHFS> result = null;
            msgInfo = null;
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                SqlBuilder.Append("select ID,NAME,THSX,CHFS,WLSX from SHFS");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    result = new List<SHFS>();
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        SHFS item = new SHFS();
                        item.id = DbUtils.GetInt(data.Rows[i]["ID"]);
                        item.name = DbUtils.GetString(data.Rows[i]["NAME"]);
                        // These three columns go through DbUtils.GetInt before being converted to
                        // text, so each comes out as whatever Convert.ToString gives for that
                        // value.
                        item.thsx = Convert.ToString(DbUtils.GetInt(data.Rows[i]["THSX"]));
                        item.chfs = Convert.ToString(DbUtils.GetInt(data.Rows[i]["CHFS"]));
                        item.wlsx = Convert.ToString(DbUtils.GetInt(data.Rows[i]["WLSX"]));
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("GetSHFSList", "取收货方式异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetSHFSList", "取收货方式异常", ""); ;
                return result;
            }
            return result;
        }

        /// <summary>
        /// 取收货区域
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static R_PlatformArealistQueryRes GetSHQYList(string storeId, out MsgInfo msgInfo)
        {
            R_PlatformArealistQueryRes result = null;
            msgInfo = null;
            // districtList holds the flat rows as read. The tree is built separately in
            // result.districtList, which uses different item types.
            List<listQueryRes> districtList = new List<listQueryRes>();
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                SqlBuilder.Append("select JLBH,CODE,QYMC from SHQY");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        listQueryRes item = new listQueryRes();
                        item.JLBH = DbUtils.GetInt(data.Rows[i]["JLBH"]);
                        item.CODE = DbUtils.GetString(data.Rows[i]["CODE"]);
                        item.NAME = DbUtils.GetString(data.Rows[i]["QYMC"]);
                        districtList.Add(item);
                    }
                }
                // An empty table returns null before any tree building starts.
                if (districtList.Count > 0)
                {
                    result = new R_PlatformArealistQueryRes();
                }
                if (result == null)
                {
                    return result;
                }
                foreach (listQueryRes item in districtList)
                {
                    // Level one: a code whose characters 2 to 5 are "0000" is a province keyed by
                    // its first two characters, e.g. "110000" gives "11". Every code must have at
                    // least six characters, or Substring throws into the catch. A later row with
                    // the same prefix is skipped, so the first row in query order supplies the
                    // name and JLBH.
                    string code = item.CODE.Substring(0, 2);
                    if (item.CODE.Substring(2, 4) != "0000")
                    {
                        continue;
                    }
                    bool have = false;
                    foreach (PlatformlistQueryRes hav in result.districtList)
                    {
                        if (hav.code.Substring(0, 2) == code)
                        {
                            have = true;
                            break;
                        }
                    }
                    if (!have)
                    {
                        PlatformlistQueryRes item1 = new PlatformlistQueryRes();
                        item1.code = code;
                        item1.name = item.NAME;
                        item1.jlbh = item.JLBH;
                        result.districtList.Add(item1);
                    }
                }
                // 市
                foreach (PlatformlistQueryRes item in result.districtList)
                {
                    // Level two: under each province, every row whose characters 2 and 3 are not
                    // "00" yields a city keyed by its first four characters, e.g. "110105" gives
                    // "1101". The first such row in query order supplies the name and JLBH, and it
                    // need not be the "xxxx00" row. Rows whose province has no "xx0000" row never
                    // enter the tree.
                    List<PlatformlistQueryCity> citys = new List<PlatformlistQueryCity>();
                    string pcode = item.code;
                    foreach (listQueryRes item1 in districtList)
                    {
                        if (item1.CODE.Substring(0, 2) == pcode)
                        {
                            if (item1.CODE.Substring(2, 2) == "00")
                            {
                                continue;
                            }
                            bool have = false;
                            foreach (PlatformlistQueryCity hav in citys)
                            {
                                if (hav.code.Substring(0, 4) == item1.CODE.Substring(0, 4))
                                {
                                    have = true;
                                    break;
                                }
                            }
                            if (!have)
                            {
                                PlatformlistQueryCity citysitem = new PlatformlistQueryCity();
                                citysitem.code = item1.CODE.Substring(0, 4);
                                citysitem.name = item1.NAME;
                                citysitem.parent = pcode;
                                citysitem.jlbh = item1.JLBH;
                                citys.Add(citysitem);
                            }
                        }
                    }
                    item.citys = citys;
                }
                // 区域

                foreach (PlatformlistQueryRes item in result.districtList)
                {
                    foreach (PlatformlistQueryCity item1 in item.citys)
                    {
                        // Level three: rows under a city become areas. A six-character code ending
                        // in "00" is the city's own row and is skipped. Other six-character codes
                        // are added whole, with no duplicate check. A longer code is skipped when
                        // characters 4 to 6 are "000". Otherwise it is cut to seven characters and
                        // added once per prefix, e.g. "110105001000" gives "1101050".
                        List<PlatformlistQueryAreas> areas = new List<PlatformlistQueryAreas>();
                        string pcode = item1.code;
                        foreach (listQueryRes item2 in districtList)
                        {
                            if (item2.CODE.Substring(0, 4) == pcode)
                            {
                                if (item2.CODE.Length == 6)
                                {
                                    if (item2.CODE.Substring(4, 2) == "00")
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (item2.CODE.Substring(4, 3) == "000")
                                    {
                                        continue;
                                    }
                                }
                                bool have = false;
                                if (item2.CODE.Length == 6)
                                {
                                }
                                else
                                {
                                    // Only the seven-character prefixes are checked for
                                    // duplicates. The empty branch above leaves have false, so
                                    // six-character codes are always added.
                                    foreach (PlatformlistQueryAreas hav in areas)
                                    {
                                        if (hav.code.Substring(0, 7) == item2.CODE.Substring(0, 7))
                                        {
                                            have = true;
                                            break;
                                        }
                                    }
                                }
                                if (!have)
                                {
                                    PlatformlistQueryAreas areasitem = new PlatformlistQueryAreas();
                                    if (item2.CODE.Length == 6)
                                    {
                                        areasitem.code = item2.CODE;
                                    }
                                    else
                                    {
                                        areasitem.code = item2.CODE.Substring(0, 7);
                                    }
                                    areasitem.name = item2.NAME;
                                    areasitem.parent = pcode;
                                    areasitem.jlbh = item2.JLBH;
                                    areas.Add(areasitem);
                                }
                            }
                        }
                        item1.areas = areas;
                    }

                }
                //街区

                foreach (PlatformlistQueryRes item in result.districtList)
                {
                    foreach (PlatformlistQueryCity item1 in item.citys)
                    {
                        foreach (PlatformlistQueryAreas item2 in item1.areas)
                        {
                            // Level four: rows longer than seven characters whose first seven
                            // match the area code become streets, with no duplicate check. A
                            // six-character area code can never equal a seven-character prefix, so
                            // such areas get an empty street list.
                            List<PlatformlistQueryStreets> streets = new List<PlatformlistQueryStreets>();
                            string pcode = item2.code;
                            foreach (listQueryRes item3 in districtList)
                            {
                                if (item3.CODE.Length > 7 && item3.CODE.Substring(0, 7) == pcode)
                                {
                                    // Codes with "000" at characters 7 to 9 are area rows and are
                                    // skipped. A matching code of eight or nine characters makes
                                    // Substring throw into the catch.
                                    if (item3.CODE.Substring(7, 3) == "000")
                                    {
                                        continue;
                                    }
                                    PlatformlistQueryStreets streetsitem = new PlatformlistQueryStreets();
                                    streetsitem.code = item3.CODE;
                                    streetsitem.name = item3.NAME;
                                    streetsitem.jlbh = item3.JLBH;
                                    streetsitem.parent = pcode;
                                    streets.Add(streetsitem);
                                }
                            }
                            item2.streets = streets;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // On failure the tree is returned as built so far. It is null only if the error
                // came before the first row was read.
                CommonService.LogHelper.Error("GetSHQYList", "取收货区域异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetSHQYList", "取收货区域异常", ""); ;
                return result;
            }
            return result;
        }

        /// <summary>
        /// 取收货路线列表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<SHLX> GetSHLXList(string storeId, out MsgInfo msgInfo)
        {
            List<SHLX> result = null;
            msgInfo = null;
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                SqlBuilder.Append("select NAME,LXFY from SHLX");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    result = new List<SHLX>();
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        SHLX item = new SHLX();
                        item.name = DbUtils.GetString(data.Rows[i]["NAME"]);
                        // LXFY is read with GetFloat and formatted by Convert.ToString, which
                        // follows the current culture, so the decimal separator depends on the
                        // server's settings.
                        item.money = Convert.ToString(DbUtils.GetFloat(data.Rows[i]["LXFY"]));
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("GetSHLXList", "取收货路线异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetSHLXList", "取收货路线异常", ""); ;
                return result;
            }
            return result;
        }
        /// <summary>
        /// 取安装区域列表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<AZQY> GetAZQYList(string storeId, out MsgInfo msgInfo)
        {
            List<AZQY> result = null;
            msgInfo = null;
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                SqlBuilder.Append("select ID,MC from AZQY");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    result = new List<AZQY>();
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        AZQY item = new AZQY();
                        // ID is read with DbUtils.GetInt and then converted to text before being
                        // stored in item.id.
                        item.id = Convert.ToString(DbUtils.GetInt(data.Rows[i]["ID"]));
                        item.name = DbUtils.GetString(data.Rows[i]["MC"]);
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("GetAZQYList", "取安装区域异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetAZQYList", "取安装区域异常", ""); ;
                return result;
            }
            return result;
        }
        /// <summary>
        /// 取安装方式列表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<AZFS> GetAZFSList(string storeId, out MsgInfo msgInfo)
        {
            List<AZFS> result = null;
            msgInfo = null;
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                // Same pattern as GetAZQYList, reading ID and NAME from AZFS.
                SqlBuilder.Append("select ID,NAME from AZFS");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    result = new List<AZFS>();
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        AZFS item = new AZFS();
                        item.id = Convert.ToString(DbUtils.GetInt(data.Rows[i]["ID"]));
                        item.name = DbUtils.GetString(data.Rows[i]["NAME"]);
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("GetAZQYList", "取安装方式异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetAZQYList", "取安装方式异常", ""); ;
                return result;
            }
            return result;
        }

        /// <summary>
        /// 取送货时段
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<SHSD> GetSHSDList(string storeId, out MsgInfo msgInfo)
        {
            List<SHSD> result = null;
            msgInfo = null;
            try
            {
                StringBuilder SqlBuilder = new StringBuilder();
                object paramValues = new object();
                SqlBuilder.Length = 0;
                // Same pattern again, reading ID and NAME from SHSDDEF.
                SqlBuilder.Append("select ID,NAME from SHSDDEF");
                paramValues = new { };
                DataTable data = DbHelper.SelectAll(SqlBuilder.ToString(), paramValues);
                if (data != null && data.Rows.Count > 0)
                {
                    result = new List<SHSD>();
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        SHSD item = new SHSD();
                        item.id = Convert.ToString(DbUtils.GetInt(data.Rows[i]["ID"]));
                        item.name = DbUtils.GetString(data.Rows[i]["NAME"]);
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Error("GetAZQYList", "取送货时段异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetAZQYList", "取送货时段异常", ""); ;
                return result;
            }
            return result;
        }
    }
}
