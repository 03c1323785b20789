/*
 * Looks up staff records for a store: single persons by code or id, their POS permissions,
 * colleagues in the same shift or department, and a cashier's maximum discount rate. Each method
 * builds its SQL in a StringBuilder with named bind parameters, runs it through DbHelper.SelectAll
 * and maps the rows with the DbUtils getters. The two bool-returning person lookups first read the
 * USE_POSITION setting from ConfigProc. When that setting is "1", they check the work type against
 * RYXX_TYPE before reading details from RYXX joined to BM. GetPerson with a register number can
 * finish by calling the Person-returning overload and then add the shop name from ShopProc.
 * Failures are reported through MsgInfo: E2002 when nothing matches, E1002 or E2001 for
 * exceptions.
 */
using System;
using System.Data;
using CommonService;
using CommonService.Utils.Db;
using System.Text;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.PubData;
using static CommonService.Utils.Common.ConfigData;
using System.Collections.Generic;

namespace BaseService.Common
{

    /// <summary>
    /// 人员信息
    /// </summary>
    public class PersonProc
    {


        /// <summary>
        /// 取人员信息
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="personCode">人员代码</param>
        /// <param name="personid">人员Id</param>
        /// <param name="persontype">人员职业</param>
        /// <param name="password">密码</param>
        /// <param name="person">人员信息</param>
        /// <param name="permit_zg">验证人员授权性质: 1:授权验证人员  2: 主管授权验证人员  3: 营业员</param>
        /// <returns></returns>
        public static Boolean GetPerson1(String fdbh, String personCode, int personid, String persontype,
                                        String password, out Person person, out MsgInfo msgInfo, int permit_zg = -1)
        {
            // Here person is never null on return, even on failure; the GetPerson overloads start
            // from null instead.
            person = new Person();
            msgInfo = null;
            StringBuilder sBuilder = new StringBuilder();
            try
            {
                // qxlx stays true unless the position check against RYXX_TYPE succeeds. It then
                // decides whether the permit_zg 2 detail query still has to filter by WORK_TYPE.
                Boolean qxlx = true;

                Object param = new Object();
                //使用多岗位
                List<ConfigInfo> configList = ConfigProc.GetConfig(fdbh, out msgInfo, (int)ConfigData_Index.USE_POSITION);
                // Multi-position mode is on only when the first config entry's value is exactly
                // "1". A null list skips the check, while an empty list throws on the index and
                // ends in the E1002 catch.
                if (configList != null && configList[0].value == "1")
                {
                    sBuilder.Length = 0;
                    sBuilder.Append("select A.PERSON_ID,A.WORK_TYPE");
                    sBuilder.Append(" from RYXX_TYPE A");

                    // RYXX is joined only when the lookup is by code, the same condition as the
                    // else-if below. A positive personid takes precedence over personCode. With
                    // neither given, the query only asks whether anyone holds that work type.
                    if (personid <= 0 && !String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(",RYXX B");
                    }

                    sBuilder.Append(" where A.WORK_TYPE=:WORK_TYPE ");
                    if (personid > 0)
                    {
                        sBuilder.Append(" AND A.PERSON_ID=:PERSON_ID");
                    }
                    else if (!String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(" AND B.RYDM=:RYDM ");
                        sBuilder.Append(" AND B.PERSON_ID=A.PERSON_ID");
                    }


                    // The parameter object carries all three values, whichever of the filters were
                    // appended.
                    param = new { PERSON_ID = personid, RYDM = personCode, WORK_TYPE = persontype };

                    DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                    // No matching position row ends the lookup with E2002 and tip 20012.
                    if (dt == null || !(dt.Rows.Count > 0))
                    {
                        //人员代码对应的职位授权信息不存
                        msgInfo = ErrorMsg.E2002("GetPerson", ("没有找到人员(" + personCode + " " + personid + " )"), TipsMsg.GetTipInfo("20012"));
                        return false;
                    }
                    else
                    {
                        qxlx = false;
                    }
                }


                // permit_zg 2 is the only value that changes the detail query. Any other value,
                // including the default -1, uses the branch that never filters on work type.
                if (permit_zg == 2)
                {
                    sBuilder.Length = 0;

                    sBuilder.Append("select R.PERSON_ID,R.PERSON_NAME,R.DEPTID,R.WORK_TYPE,R.RYDM,B.BMDM,B.DEPT_NAME,R.SHOPID");
                    sBuilder.Append(" from RYXX R,BM B ");
                    sBuilder.Append(" where R.DEPTID=B.DEPTID");

                    // The work type is checked here only when multi-position mode did not already
                    // confirm it through RYXX_TYPE.
                    if (qxlx)
                    {
                        sBuilder.Append(" AND R.WORK_TYPE=:WORK_TYPE");
                    }

                    // A department whose FDBH is -1 matches every store, so its staff can be found
                    // from any store. Only people with STATUS 1 are returned.
                    sBuilder.Append(" and (B.FDBH=:FDBH or B.FDBH=-1)");
                    sBuilder.Append(" and R.STATUS=1");

                    if (!String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(" AND R.RYDM=:RYDM ");
                    }
                    if (personid > 0)
                    {
                        sBuilder.Append(" AND  R.PERSON_ID=:PERSON_ID ");
                    }


                    param = new { RYDM = personCode, PERSON_ID = personid, WORK_TYPE = persontype, FDBH = fdbh };
                }
                else
                {
                    sBuilder.Length = 0;

                    sBuilder.Append("select R.PERSON_ID,R.PERSON_NAME,R.DEPTID,R.WORK_TYPE,R.RYDM,B.BMDM,B.DEPT_NAME,R.SHOPID");
                    sBuilder.Append(" from RYXX R,BM B ");
                    sBuilder.Append(" where R.DEPTID=B.DEPTID");

                    if (!String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(" AND R.RYDM=:RYDM ");
                    }
                    if (personid > 0)
                    {
                        sBuilder.Append(" AND  R.PERSON_ID=:PERSON_ID ");
                    }

                    sBuilder.Append(" and (B.FDBH=:FDBH or B.FDBH=-1)");
                    sBuilder.Append(" and R.STATUS=1");


                    param = new { RYDM = personCode, PERSON_ID = personid, FDBH = fdbh };
                }



                // Only the first row is used. If code and id are both empty, the filters reduce to
                // store and status (plus work type where it is applied), and the first row
                // returned is taken.
                DataTable dt1 = DbHelper.SelectAll(sBuilder.ToString(), param);

                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    person.PersonId = DbUtils.GetInt(dt1.Rows[0]["PERSON_ID"]);
                    person.PersonName = DbUtils.GetString(dt1.Rows[0]["PERSON_NAME"]);
                    person.PersonCode = DbUtils.GetString(dt1.Rows[0]["RYDM"]);
                    person.PersonDeptId = DbUtils.GetInt(dt1.Rows[0]["DEPTID"]);
                    person.PersonDeptCode = DbUtils.GetString(dt1.Rows[0]["BMDM"]);
                    person.PersonDeptName = DbUtils.GetString(dt1.Rows[0]["DEPT_NAME"]);
                    person.ShopID = DbUtils.GetInt(dt1.Rows[0]["SHOPID"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("GetPerson", ("没有找到人员(" + personCode + " " + personid + " )"), TipsMsg.GetTipInfo("20012"));
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Any exception, including one from the config lookup, returns false with E1002
                // and tip 20013; person keeps whatever fields were set before it.
                msgInfo = ErrorMsg.E1002("GetPerson", "", ex, TipsMsg.GetTipInfo("20013"));

                return false;
            }

            return true;



        }


        /// <summary>
        /// 取人员信息
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="sktno"></param>
        /// <param name="personCode"></param>
        /// <param name="personid"></param>
        /// <param name="persontype"></param>
        /// <param name="person"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>

        public static Boolean GetPerson(String fdbh, String sktno, String personCode, int personid, String persontype,
                                      out Person person, out MsgInfo msgInfo)
        {
            // Unlike GetPerson1, person stays null on every failure path. The permit_zg that
            // widens the work type comes from the register record rather than from a parameter.
            person = null;
            msgInfo = null;
            StringBuilder sBuilder = new StringBuilder();
            try
            {
                Boolean qxlx = true;

                Object param = new Object();

                VELLAVAN vellavan;
                //是否是主管授权
                VELLAVANProc.GetVELLAVANInfo(sktno, fdbh, out vellavan, out msgInfo);
                //使用多岗位
                List<ConfigInfo> configList = ConfigProc.GetConfig(fdbh, out msgInfo, (int)ConfigData_Index.USE_POSITION);
                if (configList != null && configList[0].value == "1")
                {
                    sBuilder.Length = 0;
                    sBuilder.Append("select A.PERSON_ID,A.WORK_TYPE");
                    sBuilder.Append(" from RYXX_TYPE A");

                    if (personid <= 0 && !String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(",RYXX B");
                    }

                    
                    // When the register is not in permit_zg 2 mode and type "1" is asked for, work
                    // types 1 and 2 are both accepted, so a person of type 2 also passes a type 1
                    // check. Otherwise the given type must match exactly.
                    if (vellavan != null && vellavan.permit_zg != 2 && persontype == "1")
                    {
                        sBuilder.Append(" where A.WORK_TYPE in(1,2) ");
                    }
                    else
                    {
                        sBuilder.Append(" where A.WORK_TYPE=:WORK_TYPE ");
                    }
                    

                    if (personid > 0)
                    {
                        sBuilder.Append(" AND A.PERSON_ID=:PERSON_ID");
                    }
                    else if (!String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(" AND B.RYDM=:RYDM ");
                        sBuilder.Append(" AND B.PERSON_ID=A.PERSON_ID");
                    }


                    param = new { PERSON_ID = personid, RYDM = personCode, WORK_TYPE = persontype };

                    DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                    if (dt == null || !(dt.Rows.Count > 0))
                    {
                        //人员代码对应的职位授权信息不存
                        msgInfo = ErrorMsg.E2002("GetPerson", ("没有找到人员(" + personCode + " " + personid + " )"), TipsMsg.GetTipInfo("20012"));
                        return false;
                    }
                    else
                    {
                        // After a successful position check, control falls through to the overload
                        // call below, which reads the details without any work-type filter.
                        qxlx = false;
                    }
                }
                else
                {

                    // Without multi-position mode, the work type is checked directly on RYXX, with
                    // the same widening to 1 or 2 as above.
                    sBuilder.Length = 0;

                    sBuilder.Append("select R.PERSON_ID,R.PERSON_NAME,R.DEPTID,R.WORK_TYPE,R.RYDM,B.BMDM,B.DEPT_NAME,R.SHOPID");
                    sBuilder.Append(" from RYXX R,BM B ");
                    sBuilder.Append(" where R.DEPTID=B.DEPTID");

                    if (!String.IsNullOrEmpty(personCode))
                    {
                        sBuilder.Append(" AND R.RYDM=:RYDM ");
                    }

                    if (personid > 0)
                    {
                        sBuilder.Append(" AND  R.PERSON_ID=:PERSON_ID ");
                    }

                    if (vellavan != null && vellavan.permit_zg != 2 && persontype == "1")
                    {
                        sBuilder.Append(" AND R.WORK_TYPE in(1,2) ");
                    }
                    else
                    {
                        sBuilder.Append(" AND R.WORK_TYPE=:WORK_TYPE ");
                    }
                    

                    sBuilder.Append(" and (B.FDBH=:FDBH or B.FDBH=-1)");
                    sBuilder.Append(" and R.STATUS=1");

                    param = new { PERSON_ID = personid, RYDM = personCode, WORK_TYPE = persontype, FDBH = fdbh };

                    DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                    // No row means E2002 with tip 20012. Otherwise the first row becomes the
                    // result and the method returns at once, so this path neither calls the
                    // overload below nor looks up the shop name.
                    if (dt == null || !(dt.Rows.Count > 0))
                    {
                        msgInfo = ErrorMsg.E2002("GetPerson", ("没有找到人员(" + personCode + " " + personid + " )"), TipsMsg.GetTipInfo("20012"));
                        return false;
                    }
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        person = new Person
                        {
                            PersonId = DbUtils.GetInt(dt.Rows[0]["PERSON_ID"]),
                            PersonName = DbUtils.GetString(dt.Rows[0]["PERSON_NAME"]),
                            PersonCode = DbUtils.GetString(dt.Rows[0]["RYDM"]),
                            PersonDeptId = DbUtils.GetInt(dt.Rows[0]["DEPTID"]),
                            PersonDeptCode = DbUtils.GetString(dt.Rows[0]["BMDM"]),
                            PersonDeptName = DbUtils.GetString(dt.Rows[0]["DEPT_NAME"]),
                            ShopID = DbUtils.GetInt(dt.Rows[0]["SHOPID"])
                        };

                        return true;
                    }

                    qxlx = false;
                }

                    // This call is reached only after the RYXX_TYPE check has passed. persontype
                    // is passed as empty so the overload adds no WORK_TYPE filter; a null result,
                    // with the overload's msgInfo, means failure.
                    person = GetPerson(fdbh, personCode, personid, "",out msgInfo);
                    if (person == null)
                    {
                        return false;
                    }

                    // The shop name is filled in only when CommonUtils.CheckVersionBig("1.13") is
                    // true and ShopProc finds the shop. A missing shop still returns true, with
                    // msgInfo left as GetShopInfo set it.
                    if (CommonUtils.CheckVersionBig("1.13"))
                    {
                        ShopInfo shopInfo = ShopProc.GetShopInfo(person.ShopID, out msgInfo);
                        if (shopInfo != null)
                        {
                            person.ShopName = shopInfo.shopName;
                        }
                    }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetPerson", "", ex, TipsMsg.GetTipInfo("20013"));
                return false;
            }

            return true;
        }



        /// <summary>
        /// 取人员信息
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="personCode">人员代码</param>
        /// <param name="personid">人员Id</param>
        /// <param name="persontype">人员职业</param>
        /// <param name="msgInfo"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public static Person GetPerson(String fdbh,String personCode, int personid, String persontype,
                                        out MsgInfo msgInfo, int ddly = 0)
        {

            //是否是电商
            String projectCode = VELLAVANProc.GetProjectCode();

            // Returns the matched Person or null. Null always comes with msgInfo set: E2002 with
            // tip 20012 when nothing matches, E1002 with tip 20013 on an exception.
            Person person = null;
            msgInfo = null;
            StringBuilder sBuilder = new StringBuilder();
            try
            {
                Object param = new Object();


                sBuilder.Length = 0;

                sBuilder.Append("select R.PERSON_ID,R.PERSON_NAME,R.DEPTID,R.WORK_TYPE,R.RYDM,B.BMDM,B.DEPT_NAME,R.SHOPID");
                sBuilder.Append(" from RYXX R,BM B ");
                sBuilder.Append(" where R.DEPTID=B.DEPTID");

                // Every filter is optional. An empty personCode, a personid of zero or less and an
                // empty persontype each drop their condition, so a call with none of them matches
                // anyone allowed by the store and status filters.
                if (!String.IsNullOrEmpty(personCode))
                {
                    sBuilder.Append(" AND R.RYDM=:RYDM ");
                }

                if (personid > 0)
                {
                    sBuilder.Append(" AND  R.PERSON_ID=:PERSON_ID ");
                }
                if (!String.IsNullOrEmpty(persontype))
                {
                    sBuilder.Append(" and R.WORK_TYPE=:WORK_TYPE ");
                }
                // ddly 8 removes both the store-department restriction and the STATUS=1
                // requirement, so people of any store and any status can match; every other value
                // keeps both.
                if (ddly != 8)
                {
                    sBuilder.Append(" and (B.FDBH=:FDBH or B.FDBH=-1)");
                }
                if (ddly != 8)
                {
                    sBuilder.Append(" and R.STATUS=1");
                }


                param = new { RYDM = personCode, PERSON_ID = personid, WORK_TYPE = persontype, FDBH = fdbh };


               

                // This query also passes fdbh to SelectAll, unlike the other queries in this
                // class.
                DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param,fdbh);
                

                // Only the first row is mapped. With loose filters several rows may match, and
                // which one comes first is left to the database.
                if (dt != null && dt.Rows.Count > 0)
                {
                    person = new Person
                    {
                        PersonId = DbUtils.GetInt(dt.Rows[0]["PERSON_ID"]),
                        PersonName = DbUtils.GetString(dt.Rows[0]["PERSON_NAME"]),
                        PersonCode = DbUtils.GetString(dt.Rows[0]["RYDM"]),
                        PersonDeptId = DbUtils.GetInt(dt.Rows[0]["DEPTID"]),
                        PersonDeptCode = DbUtils.GetString(dt.Rows[0]["BMDM"]),
                        PersonDeptName = DbUtils.GetString(dt.Rows[0]["DEPT_NAME"]),
                        ShopID = DbUtils.GetInt(dt.Rows[0]["SHOPID"])
                    };
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("GetPerson", ("没有找到人员(" + personCode + " " + personid + " )"), TipsMsg.GetTipInfo("20012"));
                    return person;
                }


            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("GetPerson", "", ex, TipsMsg.GetTipInfo("20013"));

                return person;
            }

            return person;



        }





        /// <summary>
        /// 取人员权限信息
        /// </summary>
        /// <param name="fdbh"></param>
        /// <param name="personid">人员id</param>
        /// <param name="personpermissionslist">人员权限列表</param>
        /// <returns></returns>
        public static Boolean GetPersonPermissions(String fdbh,int personid, out List<permissionsItem> personpermissionslist, out MsgInfo msgInfo)
        {
            // The list is never null on return; it is empty when no rows matched.
            personpermissionslist = new List<permissionsItem>();
            msgInfo = null;
            StringBuilder sBuilder = new StringBuilder();

            try
            {
                Object param = new Object();

                // For the same MSG_ID, LX 0 rows take priority over LX 1: the second half keeps an
                // LX 1 row only when the person has no LX 0 row with that MSG_ID. For example, if
                // MSG_ID 5 has an LX 0 row with VALUE 1 and an LX 1 row with VALUE 0, only the
                // VALUE 1 row is returned. UNION also drops fully identical rows.
                sBuilder.Append(" select A.MSG_ID,A.VALUE,A.CAPTION,A.LX from XTCZY_POSQX A where A.PERSON_ID =:PERSON_ID AND A.lx = 0 ");
                sBuilder.Append(" union ");
                sBuilder.Append(" select A.MSG_ID,A.VALUE,A.CAPTION,A.LX from XTCZY_POSQX A where A.PERSON_ID =:PERSON_ID AND A.lx = 1 ");
                sBuilder.Append(" and NOT exists (select 1 from XTCZY_POSQX B where B.PERSON_ID = :PERSON_ID and B.lx = 0 AND A.MSG_ID = B.MSG_ID) ") ;

                // One property binds all three :PERSON_ID placeholders.
                param = new { PERSON_ID = personid };

                DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        permissionsItem permissionInfo = new permissionsItem();

                        permissionInfo.msgId = DbUtils.GetString(dt.Rows[i]["MSG_ID"]);
                        permissionInfo.value = DbUtils.GetString(dt.Rows[i]["VALUE"]);
                        permissionInfo.caption = DbUtils.GetString(dt.Rows[i]["CAPTION"]);
                        permissionInfo.lx = DbUtils.GetString(dt.Rows[i]["LX"]);
                        personpermissionslist.Add(permissionInfo);
                    }
                }
                else
                {
                    // A person with no permission rows counts as a failure, returning false with
                    // E2002 and tip 20014.
                    msgInfo = ErrorMsg.E2002("GetPersonPermissions", ("没有找到人员权限(" + personid + " )"), TipsMsg.GetTipInfo("20014"));
                    return false;
                }





            }
            catch (Exception ex)
            {
                // Exceptions return false with E1002 and tip 20015; rows added before the failure
                // stay in the list.
                msgInfo = ErrorMsg.E1002("GetPersonPermissions", "", ex, TipsMsg.GetTipInfo("20015"));

                return false;
            }

            return true;



        }





        /// <summary>
        /// 取同班次人员列表
        /// </summary>
        /// <param name="izg"></param>
        /// <param name="deptid"></param>
        /// <param name="shopid">班次id</param>
        /// <param name="personlist">人员列表</param>
        /// <returns></returns>
        public static Boolean GetPersonList(Int32 izg, string deptid, int shopid, out List<BasePerson> personlist, out MsgInfo msgInfo)
        {
            // personlist stays null only when an exception occurs. Otherwise it is a list,
            // possibly empty, and the method returns true whether or not anyone matched.
            personlist = null;
            msgInfo = null;
            StringBuilder sBuilder = new StringBuilder();

            try
            {
                Object param = new Object();

                // izg 0 selects everyone in the given shift (SHOPID). Any other value selects
                // people with WORK_TYPE 2 in the given department, with deptid bound as a string.
                if (izg == 0)
                {
                    sBuilder.Append("select A.PERSON_ID,A.PERSON_NAME,A.RYDM,A.DEPTID ,B.DEPT_NAME,A.SHOPID,B.BMDM");
                    sBuilder.Append(" from RYXX A,BM B ");
                    // Both branches keep only people with STATUS 1 whose department row has STATUS
                    // 0.
                    sBuilder.Append("where A.DEPTID=B.DEPTID AND B.STATUS=0 AND A.SHOPID=:SHOPID  AND A.STATUS=1 ");

                    param = new { SHOPID = shopid };
                }
                else
                {
                    sBuilder.Append("select A.PERSON_ID,A.PERSON_NAME,A.RYDM,A.DEPTID ,B.DEPT_NAME,A.SHOPID,B.BMDM");
                    sBuilder.Append(" from RYXX A,BM B ");
                    sBuilder.Append(" where A.DEPTID=B.DEPTID AND B.STATUS=0 AND WORK_TYPE=2 AND A.DEPTID=:DEPTID  AND A.STATUS=1 ");

                    param = new { DEPTID = deptid };
                }


                DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);
                personlist = new List<BasePerson>();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        BasePerson person = new BasePerson();

                        person.personId = DbUtils.GetInt(dt.Rows[i]["PERSON_ID"]);
                        person.personName = DbUtils.GetString(dt.Rows[i]["PERSON_NAME"]);
                        person.personCode = DbUtils.GetString(dt.Rows[i]["RYDM"]);
                        person.personDeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);
                        person.personDeptName = DbUtils.GetString(dt.Rows[i]["DEPT_NAME"]);
                        person.shopId = DbUtils.GetInt(dt.Rows[i]["SHOPID"]);
                        person.personDeptCode = DbUtils.GetString(dt.Rows[i]["BMDM"]);

                        personlist.Add(person);
                    }
                }
               

            }
            catch (Exception ex)
            {
                // Exceptions return false with E1002 and tip 20021, leaving personlist null.
                msgInfo = ErrorMsg.E1002("GetPersonList", "", ex, TipsMsg.GetTipInfo("20021"));
                return false;
            }
            return true;
        }



        /// <summary>
        /// 取人员的收银员折扣率(权限中配置的最大折扣权限)
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="maxCashierDiscountRate">收银员折扣率</param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static Boolean GetCashierDiscountRate(int personId, out String maxCashierDiscountRate, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // An empty string means the person has no XTCZY_POSQX_ZK row. That case still returns
            // true, so callers have to check the string rather than the result.
            maxCashierDiscountRate = "";
            try
            {
                StringBuilder sBuilder = new StringBuilder();
                Object param = new Object();



                sBuilder.Length = 0;
                sBuilder.Append("SELECT CANMAXZKL from XTCZY_POSQX_ZK WHERE PERSON_ID=:PERSON_ID");
                param = new { PERSON_ID = personId };
                DataTable dt = DbHelper.SelectAll(sBuilder.ToString(), param);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is read. The float is turned into text with the current
                    // culture's default formatting, so the decimal separator follows that culture.
                    maxCashierDiscountRate = DbUtils.GetFloat(dt.Rows[0]["CANMAXZKL"]).ToString();
                }

            }
            catch (Exception ex)
            {

                // Exceptions are logged, turned into E2001 and return false, with the rate left as
                // an empty string.
                LogHelper.Error("GetCashierDiscountRate", "取GetCashierDiscountRate失败", ex);
                msgInfo = ErrorMsg.E2001("GetCashierDiscountRate", "取GetCashierDiscountRate失败", "");
                return false;
            }

            return true;
        }

    }
}
