/*
 * Reads a register's settings from VELLAVAN and related tables, caches them, and tracks which
 * device, operator and department hold each register in POS_MONITOR. GetVELLAVANInfo builds a
 * VELLAVAN object using one of two query shapes, chosen by the ConfigGroup setting, and stores it
 * in the SKTINFO cache under a store&register key. GetProjectCode and CheckVellavanAndShopBinding
 * both go through it. CheckVellavanStatus claims a register at login: it checks POS_MONITOR, then
 * updates or inserts the register's row with STATUS 1. UpdateVellavanStatus refreshes that row's
 * timestamp, CheckVELLAVANLogin reads the row back, and GetMac binds a register to a network
 * address in STATION on first use and compares against it later. Most methods catch their own
 * exceptions and report them through a false return and a MsgInfo; GetProjectCode returns an empty
 * string instead, and GetCSMCDM only logs.
 */
using System;
using System.Data;
using System.Text;

using CommonService;
using CommonService.Cache;
using CommonService.PubData;
using CommonService.Utils.Db;
using CommonService.Utils.Common;

namespace BaseService.Common
{
	/// <summary>
	/// Static routines for a register (VELLAVAN): load and cache its settings, record which device and
	/// department hold it in POS_MONITOR, and check its network address and login state.
	/// </summary>
	public class VELLAVANProc
	{
		/// <summary>
		/// Loads register settings into vellavan. bj of 0 lets a cached entry be returned; any other
		/// value forces a database read, and the fresh result still replaces the cache entry.
		/// </summary>
		public static bool GetVELLAVANInfo(string sktno, string fdbh, out VELLAVAN vellavan, out MsgInfo msgInfo, int bj = 0)
		{
			vellavan  = null;
			msgInfo = null;

			// An empty register number fails at once with msgInfo still null, so a false return
			// does not always come with a message.
			if (string.IsNullOrEmpty(sktno))
			{
				return false;
			}

			if (bj == 0)
			{
				// The cache key joins store and register with '&': store "S01" and register "003"
				// give "S01&003". An empty store, as GetProjectCode passes, gives "&003", which is
				// a separate entry from any store-specific one.
				vellavan = CacheProc.GetCache<VELLAVAN>("SKTINFO",  new string[] {fdbh+"&"+sktno});
				if (vellavan != null)
				{
					return true;
				}
			}

			string projectCode = "";
			// Resolving the project code can itself call GetVELLAVANInfo with an empty store code. That
			// inner call gets past its own GetProjectCode only through the project-code cache or
			// the PROJECTCODE setting. If neither has a value, each call starts another, and
			// nothing in this method stops it.
			projectCode = VELLAVANProc.GetProjectCode("");

			StringBuilder strSql = new StringBuilder();

			try
			{
				
				object param = new object();
			
				string strConfig = global::System.Configuration.ConfigurationManager.AppSettings["ConfigGroup"];
				// ConfigGroup chooses the query shape. A non-empty value other than "Y" reads the
				// permission columns straight from VELLAVAN. A missing value or "Y" reads the register
				// group and its items instead.
				if (!string.IsNullOrEmpty(strConfig) && strConfig.ToUpper() != "Y")
				{
					strSql.Append("select A.CAN_GZ,A.CAN_BAR,A.CAN_ZG,A.QSFS,A.CAN_ZK,A.CAN_TH,A.CAN_BB");

					// A null CSMCDM becomes -1, and the csmcCode > 0 test below treats that as no
					// department, so only a positive code triggers the BM lookup.
					strSql.Append("," + DbUtils.GetNvl("nvl(A.CSMCDM, -1)") + " CSMCDM");
					strSql.Append(",A.FDBH,B.FDMC");

					// CAN_MS and FIELD1-3 are selected only when CheckVersionBig("1.05") is true,
					// and the matching read below uses the same test. The two must stay in step,
					// because reading a column the query did not select throws and ends in the
					// catch, which returns false.
					if (CommonUtils.CheckVersionBig("1.05"))
					{
						strSql.Append(",A.CAN_MS ");
						strSql.Append(",B.FIELD1,B.FIELD2,B.FIELD3"); //20160819 2.9版本 增加返回门店基本信息
					}

					strSql.Append("  FROM VELLAVAN A,FDDEF B");
					strSql.Append(" WHERE A.FDBH=B.FDBH ");   
				   
					if(!string.IsNullOrEmpty(fdbh))  //20161123 门店为空，则不查询门店关联
					{
						strSql.Append(" AND A.FDBH=:FDBH");
					}

					strSql.Append(" AND A.SKTNO= :SKTNO");

					param = new { SKTNO = sktno, FDBH = fdbh };
			 
					DataTable dtGZ = DbHelper.SelectAll(strSql.ToString(), param,fdbh);

					// Only the first row is read. When no store is given and several stores share
					// the register number, the query has no ORDER BY, so which row comes first is
					// up to the database.
					if (dtGZ != null && dtGZ.Rows.Count > 0)
					{
						vellavan = new VELLAVAN();
						vellavan.sktno           = sktno;
						vellavan.permit_gz       = DbUtils.GetInt(dtGZ.Rows[0]["CAN_GZ"]);
						vellavan.permit_bar      = DbUtils.GetInt(dtGZ.Rows[0]["CAN_BAR"]);
						vellavan.permit_zg       = DbUtils.GetInt(dtGZ.Rows[0]["CAN_ZG"]);
						vellavan.qsfs            = DbUtils.GetInt(dtGZ.Rows[0]["QSFS"]);
						vellavan.permit_zk       = DbUtils.GetInt(dtGZ.Rows[0]["CAN_ZK"]);
						vellavan.permit_th       = DbUtils.GetInt(dtGZ.Rows[0]["CAN_TH"]);
						vellavan.permit_bb       = DbUtils.GetInt(dtGZ.Rows[0]["CAN_BB"]);
						if (CommonUtils.CheckVersionBig("1.05"))
						{
							vellavan.permit_freetax = DbUtils.GetInt(dtGZ.Rows[0]["CAN_MS"]);
							vellavan.msdbh = DbUtils.GetString(dtGZ.Rows[0]["FIELD1"]);
							vellavan.msdmc = DbUtils.GetString(dtGZ.Rows[0]["FIELD2"]);
							vellavan.msdbm = DbUtils.GetString(dtGZ.Rows[0]["FIELD3"]); //20160819 2.9版本 增加返回门店基本信息
						}
						
						vellavan.csmcCode		= DbUtils.GetInt(dtGZ.Rows[0]["CSMCDM"]);
						vellavan.possrvid        = 0;
						vellavan.mcName          = DbUtils.GetString(dtGZ.Rows[0]["FDMC"]);  //20161123 增加返回门店名
						vellavan.ztcxms          = "2"; //款台折扣默认是“2 订单级折扣”
						string novipSptype = global::System.Configuration.ConfigurationManager.AppSettings["NOVIP_SPTYPE"];
						vellavan.novip_sptype    = novipSptype; //会员类型

						//存在的话优先获取csmc的名称
						if (vellavan.csmcCode > 0)
						{
							// mcName already holds the store name from FDDEF. A department name
							// found in BM replaces it; when BM has no row, the store name stays.
							strSql.Length = 0;
							strSql.Append("select DEPT_NAME from BM WHERE DEPTID=:DEPTID");
							
							param = new { DEPTID = vellavan.csmcCode };

							dtGZ = DbHelper.SelectAll(strSql.ToString(), param);
							if (dtGZ != null && dtGZ.Rows.Count > 0)
							{
								vellavan.mcName = DbUtils.GetString(dtGZ.Rows[0]["DEPT_NAME"]);
							}
						}

					}
					else
					{
						msgInfo = ErrorMsg.E2002("GetVELLAVANInfo", "没有查到款台(" + sktno + " )", TipsMsg.GetTipInfo("20006"));
						return false;
					}

				}
				else
				{
					// In the group branch, settings come from the SKTGROUP row plus the
					// SKTGROUPITEM rows read further down, not from the CAN_* columns. The
					// permission fields therefore keep the VELLAVAN object's starting values
					// unless a matching item row sets them.
					strSql.Length = 0;
					strSql.Append("SELECT B.ID,B.CRMID,B.NAME,B.CCL,B.SXH,B.ZFSX,B.FDBH,C.FDMC,C.FIELD1,C.FIELD2,C.FIELD3");

					// TONGTU passes the nvl text with the -1 default in quotes, and every other
					// project passes an unquoted -1. The middle case also selects PRIVOLIXCFGID as
					// PRIVOLIXID. Its condition must match the one guarding the PRIVOLIXID read
					// below, which excludes TONGTU just as this else-if does.
					if(!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.TONGTU.ToString())
						strSql.Append("," + DbUtils.GetNvl("nvl(A.CSMCDM, \"-1\")") + " CSMCDM");
					else if((!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.CQ.ToString())  ||
						(!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.NOVIP.ToString()) || CommonUtils.CheckVersionBig("1.38"))
					{
						strSql.Append("," + DbUtils.GetNvl("nvl(A.CSMCDM, -1)") + " CSMCDM,A.PRIVOLIXCFGID AS PRIVOLIXID");
					}
					else
					{
						strSql.Append("," + DbUtils.GetNvl("nvl(A.CSMCDM, -1)") + " CSMCDM");
					}

					strSql.Append(" FROM VELLAVAN A,SKTGROUP B,FDDEF C");
					strSql.Append(" WHERE A.SKTNO=:SKTNO ");
                    strSql.Append(" AND A.GROUPID=B.ID  ");
					strSql.Append(" AND C.FDBH=A.FDBH  "); //20161123 增加门店信息
                    if (!string.IsNullOrEmpty(fdbh)) //20161123 门店为空，则不查询门店关联
                    {
                        strSql.Append(" AND C.FDBH= :FDBH ");
                    }

					param = new { SKTNO = sktno, FDBH = fdbh };

					DataTable dtGZ = DbHelper.SelectAll(strSql.ToString(), param);

					if (dtGZ != null && dtGZ.Rows.Count > 0)
					{
						vellavan = new VELLAVAN();
						vellavan.sktno       = sktno;
						vellavan.groupId     = DbUtils.GetString(dtGZ.Rows[0]["ID"]);
						vellavan.crmId       = DbUtils.GetString(dtGZ.Rows[0]["CRMID"]); //20161030 增加v系统crmID
						vellavan.groupName   = DbUtils.GetString(dtGZ.Rows[0]["NAME"]);
						vellavan.mcName      = DbUtils.GetString(dtGZ.Rows[0]["FDMC"]);
						vellavan.storeCode	= DbUtils.GetString(dtGZ.Rows[0]["FDBH"]); //20160819 2.9版本 增加门店基本信息
						vellavan.msdbh		= DbUtils.GetString(dtGZ.Rows[0]["FIELD1"]); //20160819 2.9版本 增加返回门店基本信息
						vellavan.msdmc		= DbUtils.GetString(dtGZ.Rows[0]["FIELD2"]);
						vellavan.msdbm		= DbUtils.GetString(dtGZ.Rows[0]["FIELD3"]); //20160819 2.9版本 增加返回门店基本信息
						vellavan.csmcCode	= DbUtils.GetInt(dtGZ.Rows[0]["CSMCDM"]);

						if(projectCode != ProjectCode.TONGTU.ToString() && ((!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.CQ.ToString())  ||
						   (!string.IsNullOrEmpty(projectCode) && projectCode == ProjectCode.NOVIP.ToString()) || CommonUtils.CheckVersionBig("1.38")))
						{
							// Key:SKT表绑定的收款方式 Desc:用于收银员修改收款方式授权
							vellavan.privoLixCfgId   = DbUtils.GetInt(dtGZ.Rows[0]["PRIVOLIXID"]);
						}

						//存在的话优先获取csmc的名称
						if (vellavan.csmcCode > 0 && !string.IsNullOrEmpty(projectCode) && projectCode != ProjectCode.TONGTU.ToString())
						{
							// Here the department lookup also needs a non-empty project code other
							// than TONGTU. With no project code, the store name from FDDEF is kept
							// even when CSMCDM is positive.
							strSql.Length = 0;
							strSql.Append("select DEPT_NAME from BM WHERE DEPTID=:DEPTID");
							param = new { DEPTID = vellavan.csmcCode };

							dtGZ = DbHelper.SelectAll(strSql.ToString(), param);
							if (dtGZ != null && dtGZ.Rows.Count > 0)
							{
								vellavan.mcName = DbUtils.GetString(dtGZ.Rows[0]["DEPT_NAME"]);
							}
						}
					}
					else
					{
						msgInfo = ErrorMsg.E2002("GetVELLAVANInfo", "没有查到款台(" + sktno + " )", TipsMsg.GetTipInfo("20006"));
						return false;
					}

			        // The second query reads the group's item rows, joined to POS_DATA on type and
			        // id, keeping only POS_DATA rows with STATUS 1. SXLX becomes lx, SXVAL becomes
			        // id, and CONTENT is the value each test below looks at.
			        strSql.Length = 0;

			        strSql.Append(" SELECT C.SXLX,C.SXVAL,C.CONTENT,D.MC FROM VELLAVAN A,SKTGROUP B,SKTGROUPITEM C,POS_DATA D ");
			        strSql.Append(" WHERE A.SKTNO=:SKTNO ");
			        strSql.Append(" AND A.GROUPID=B.ID  AND C.SXVAL=D.ID AND C.SXLX=D.LX AND A.GROUPID= C.ID");
			        strSql.Append(" AND D.STATUS=1 ");

					param = new { SKTNO = sktno };

					dtGZ = DbHelper.SelectAll(strSql.ToString(), param);

			        // With no item rows, nothing below runs: novip_sptype stays unset in this
			        // branch and every setting keeps its value from the first query.
			        if (dtGZ != null && dtGZ.Rows.Count > 0)
			        {
						sktconfig configData = null;
						// Every row is checked against every test, and rows are applied in query
						// order, which has no ORDER BY. When two rows hit the same field, the last
						// one read wins; for example, lx 2 id 4 followed by lx 2 id 5 leaves
						// permit_freetax at 0.
						for (int i = 0; i < dtGZ.Rows.Count; i++)
						{
							configData       = new sktconfig();
							configData.lx      = DbUtils.GetString(dtGZ.Rows[i]["SXLX"]);
							configData.id      = DbUtils.GetString(dtGZ.Rows[i]["SXVAL"]);
							configData.value   = DbUtils.GetString(dtGZ.Rows[i]["CONTENT"]);
							configData.name    = DbUtils.GetString(dtGZ.Rows[i]["MC"]);

							//免税配置
							if (configData.lx == "2" && configData.id == "4")
							{
								vellavan.permit_freetax = 1; 
							}

							if (configData.lx == "2" && configData.id == "5")
							{
								vellavan.permit_freetax = 0;
							}
			               
							//返利2  超市和便利店，完全两个部门;便利店不能打折（没有促销单），所以需要单独设置允许自营超市
							if (configData.lx == "2" && configData.id == "2")
							{
								// Value "2" turns on both permit_supermarket and permit_bar, and
								// value "1" turns on only permit_bar. Any other value leaves both
								// as they were, so this row can grant but never revoke.
								if (configData.value == "2")
								{
									LogHelper.Info(" vellavan.permit_supermarket = 1", "");
									vellavan.permit_supermarket = 1;
									vellavan.permit_bar = 1;
								}
								else if(configData.value == "1")
								{
									LogHelper.Info(" vellavan.permit_bar = 1", ""); 
									vellavan.permit_bar = 1;
								}
							}

							//返利1 统一折扣							                
							if (configData.lx == "2" && configData.id == "1")
							{
								// int.TryParse writes 0 when parsing fails, so a non-numeric or
								// empty CONTENT such as "abc" sets permit_gz to 0 rather than
								// leaving it alone. The same holds for each TryParse item below.
								int.TryParse(configData.value, out vellavan.permit_gz);
							}
							//返利6 允许拆书下单  
							if (configData.lx == "2" && configData.id == "6")
							{
								int.TryParse(configData.value, out vellavan.permit_cy);
							}
			                
							//免税2                 
							if (configData.lx == "3" && configData.id == "2")
							{
								int.TryParse(configData.value, out vellavan.permit_zg);
							}
			                
							//17.POS机信息-收款方式  (小票打印显示第5行用)
							if (configData.lx == "5" && configData.id == "2")
							{
								vellavan.slfs = configData.value;
							}

							//17.POS机信息-收款方式禁止项(小票打印显示第5行用)
							if (configData.lx == "5" && configData.id == "15")
							{
								vellavan.skfsControlTkjeList = configData.value;
							}

							//18.购物车-把商品加入购物车的方法; 0:从扫描区加入；1:从点零成列的方式加入
							if (configData.lx == "7" && configData.id == "8")
							{
								// Only the exact value "0" gives false; any other content, empty
								// included, gives true.
								if (configData.value == "0")
								{
									vellavan.goodsToShopCart_DL = false;
								}
								else
								{
									vellavan.goodsToShopCart_DL = true;
								}
							}

							//20.接单机-接单时限 ; 待接单订单的有效时长，单位：分钟。先到先得原则
							if (configData.lx == "7" && configData.id == "10")
							{
								vellavan.receiveOrderLimitTime = configData.value;
							}

							//21.营销-满金积分 ; 满金积分
							if (configData.lx == "8" && configData.id == "4")
							{
								vellavan.msjfbj = configData.value;
							}

							//22.营销-预售积分 ; 预售积分
							if (configData.lx == "8" && configData.id == "5")
							{
								vellavan.ysjfbj = configData.value;
							}

							//23.营销-专场管理 ; 专场优惠专用款台是否满足条件 0不满足，1满足
							if (configData.lx == "8" && configData.id == "6")
							{
								vellavan.ztcxms = configData.value;
							}
			                
							//24.营销-款台绑定门店商铺 如果为空，则获取对应门店下默认商铺
							if (configData.lx == "8" && configData.id == "12")
							{
								// An empty value keeps whatever vellavanAndShopBind held before.
								if (!string.IsNullOrEmpty(configData.value))
									vellavan.vellavanAndShopBind = configData.value;
							}


							// This re-reads the same app setting for every row. The result is the
							// same as the one-time read in the direct-VELLAVAN branch.
							string novipSptype = global::System.Configuration.ConfigurationManager.AppSettings["NOVIP_SPTYPE"];
							vellavan.novip_sptype    = novipSptype; //会员类型

							// 27.项目控制配置项 () ; 获取会员信息的时候是否验证会员绑号
							if (configData.lx == "8" && configData.id == "8")
							{
								int.TryParse(configData.value, out vellavan.checkVipBuyerInfo);
							}

							//28.项目控制配置项 () ; 充值起始日期
							if (configData.lx == "8" && configData.id == "10")
							{
								vellavan.jzrqcl = configData.value;
							}

							//29.项目控制配置项 () ; 打印电子发票前置值类型：门店=0  商铺=1
							if (configData.lx == "8" && configData.id == "14")
							{
								int.TryParse(configData.value, out vellavan.dzfp_ch_Type);
							}


							//56.POS机信息-无积分会员类型  ; 无积分会员类型
							if (configData.lx == "9" && configData.id == "12")
							{
								vellavan.inputVipType_noCent = configData.value; //2.8 新增
							}

							//57.POS机信息-部门对应的CRM渠道 ; 
							if (configData.lx == "9" && configData.id == "13")
							{
								int.TryParse(configData.value, out vellavan.crmChannel); //2.8 新增
							}

							//59.POS机信息-根据顾客查询二维码时对应的渠道 ; 
							if (configData.lx == "9" && configData.id == "15")
							{
								int.TryParse(configData.value, out vellavan.queryCrmByErcode_Channel); //2.85新增
							}
							//60.POS机信息-经销商版本调用CRM时候渠道号
							if (configData.lx == "9" && configData.id == "18")
							{
								int.TryParse(configData.value, out vellavan.postCRMwithVIP); //2.85新增
							}

							//项目代码
							if (configData.lx == "99" && configData.id == "5")
							{
								// A project code from item 99/5 takes priority. The code resolved
								// at the start is used only when no such row leaves projectCode
								// filled.
								vellavan.projectCode = configData.value;
							}

							//加入敲定单SKT配置项
							vellavan.sktconfigList.Add(configData);
						}
			        }

                }

				// vellavan is null here only when an exception happened before it was assigned, because
				// both not-found paths return early.
				if (vellavan is object)
				{
					if (string.IsNullOrEmpty(vellavan.projectCode))
					{
						vellavan.projectCode = projectCode;
					}
					// Cached for 20, under the same store&register key that was read at the start.
					CacheProc.AddCache("SKTINFO", 20, vellavan,  new string[] {fdbh+"&"+sktno});
				}
			}
			catch (Exception ex)
			{
				// Any database or conversion error ends here. vellavan may already be assigned and
				// stays in the out parameter, but it is not cached, and the caller gets false.
				msgInfo = ErrorMsg.E1002("GetVELLAVANInfo", "", ex, TipsMsg.GetTipInfo("20007"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// 0,正常返回
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="fdbh"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool CheckVellavanStatus(string sktno, string fdbh, int personId, string version, out MsgInfo msgInfo)
		{
			// Passes empty terminalNo and checkBM. When CheckVersionBig("1.15") is true, the
			// device and department checks are skipped, and a register already at STATUS 1 is
			// refused because the terminal number is empty, unless TESTSKT is Y.
			int ret    = -1;
			msgInfo    = null;
			return CheckVellavanStatus(sktno, fdbh, personId, version, "", "", out msgInfo);
		}

		/// <summary>
		/// 0,正常返回
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="fdbh"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool CheckVellavanStatus(string sktno, string fdbh, int personId, string version,string terminalNo,string checkBM, out MsgInfo msgInfo)
		{
			int ret    = -1;
			msgInfo    = null;

			StringBuilder strSql = new StringBuilder();

			try
			{
				object param = new object();
		   
				DataTable dt;

				string deptId = "";

			    // Device check: if POS_MONITOR records this terminal under a different register,
			    // the login is blocked. Only the first matching row is compared, so a terminal
			    // seen under no register, or under this one, passes.
			    if (CommonUtils.CheckVersionBig("1.15"))
			    {
					if (!string.IsNullOrEmpty(terminalNo))
					{
						strSql.Length = 0;
						strSql.Append("select STATUS,MAC,SKTNO from POS_MONITOR where MAC=:MAC ");
				   
						 param = new { MAC = terminalNo };

						dt = DbHelper.SelectAll(strSql.ToString(), param);
						if (dt != null && dt.Rows.Count > 0)
						{
							string csktno = DbUtils.GetString(dt.Rows[0]["SKTNO"]);

							if (csktno != sktno)
							{
								msgInfo = ErrorMsg.E2002("CheckVellavanStatus", "此设备已经被其他款台(" + csktno + ")占用", TipsMsg.GetTipInfo("20016"));
								return false;
							}
						}
					}
			    }

				strSql.Length = 0;
				strSql.Append("select STATUS");

			    if (CommonUtils.CheckVersionBig("1.15"))
			    {
					strSql.Append(" ,MAC,BMDM");
			    }

				strSql.Append(" from POS_MONITOR where SKTNO=:SKTNO and FDBH=:FDBH ");
			   
				param = new { SKTNO = sktno, FDBH = fdbh };

				dt = DbHelper.SelectAll(strSql.ToString(), param);
				// If a row exists for this register and store, it is validated and then claimed
				// with an update. If there is none, a new row is inserted already at STATUS 1.
				if (dt != null && dt.Rows.Count > 0)
				{
					// TESTSKT set to Y, in any case, skips the occupied and department checks but
					// still runs the update, so the register is taken over whatever its STATUS.
					string bTestVellavanNormal = global::System.Configuration.ConfigurationManager.AppSettings["TESTSKT"];
					if (!string.IsNullOrEmpty(bTestVellavanNormal) && bTestVellavanNormal.ToUpper() == "Y")
					{
						//跳过验证
					}
					else
					{
						int iStatus = DbUtils.GetInt(dt.Rows[0]["STATUS"]);
						// STATUS 1 means the register is held. On the newer schema, a re-login is
						// allowed only when the terminal number matches the stored MAC or no MAC
						// was stored. For example, stored "AA:BB" with terminal "AA:BB" passes,
						// while terminal "CC:DD" is refused. On the older schema, any held
						// register is refused.
						if (iStatus == 1)
						{
							//版本1.15新增mac地址限制
						    if (CommonUtils.CheckVersionBig("1.15"))
						    {
								string mac = DbUtils.GetString(dt.Rows[0]["MAC"]);
								if (string.IsNullOrEmpty(terminalNo))
								{
									msgInfo = ErrorMsg.E2002("CheckVellavanStatus", "款台已被占用(" + sktno + " )", TipsMsg.GetTipInfo("20016"));
									return false;
								}

								if (!string.IsNullOrEmpty(terminalNo) && !string.IsNullOrEmpty(mac) && mac != terminalNo)
								{
									msgInfo = ErrorMsg.E2002("CheckVellavanStatus", "款台已被占用(" + sktno + " )", TipsMsg.GetTipInfo("20016"));
									return false;
								}
						    }
						    else
						    {
								msgInfo = ErrorMsg.E2002("CheckVellavanStatus", "款台已被占用(" + sktno + " )", TipsMsg.GetTipInfo("20016"));
								return false;
						    }
						    
						}

					   // IndexOf is a substring test: checkBM "101,102" with BMDM "102" passes,
					   // and so does an empty BMDM, which is found at position 0 in any string.
					   if(!string.IsNullOrEmpty(checkBM) && CommonUtils.CheckVersionBig("1.15"))
					   {
							deptId = DbUtils.GetString(dt.Rows[0]["BMDM"]);
							if (checkBM.IndexOf(deptId) < 0)
							{
								msgInfo = ErrorMsg.E2002("CheckVellavanStatus", "款台(" + sktno + ")已被其他部门占用", TipsMsg.GetTipInfo("20016"));
								return false;
							}
					   }
					}

					// The update writes BMDM only while deptId is still empty. That happens when
					// no department check ran (no checkBM, or TESTSKT on) or the stored BMDM was
					// empty. After a check that passed against a stored department, that stored
					// value is kept.
					strSql.Length = 0;
					strSql.Append(" update POS_MONITOR set STATUS=1,PERSON_ID=:PERSON_ID,CAL_VERSION=:CAL_VERSION");

				    if (CommonUtils.CheckVersionBig("1.15"))
				    {
						strSql.Append(" ,MAC=:MAC");
						if (string.IsNullOrEmpty(deptId))
						{
							strSql.Append(",BMDM=:BMDM");
						}
				    }

					strSql.Append(" where SKTNO=:SKTNO and FDBH=:FDBH");
				   
					param = new { PERSON_ID = personId, CAL_VERSION = version, MAC = terminalNo, BMDM = checkBM, SKTNO = sktno, FDBH = fdbh };

					

					// Any return other than 1 is reported as a failed update.
					ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);

					if (ret != 1)
					{
						msgInfo = ErrorMsg.E2001("CheckVellavanStatus", "UpdateSKTSTATUS失败！", TipsMsg.GetTipInfo("20017"));
						return false;
					}
				}
				else
				{
					strSql.Length = 0;
					strSql.Append(" insert into POS_MONITOR(SKTNO,FDBH,STATUS,CAL_VERSION,PERSON_ID,GXSJ");

				    if (CommonUtils.CheckVersionBig("1.15"))
				    {
						strSql.Append(",MAC,BMDM");
				    }

					strSql.Append(")values(:SKTNO,:FDBH,:STATUS,:CAL_VERSION,:PERSON_ID,:GXSJ");

				    if (CommonUtils.CheckVersionBig("1.15"))
				    {
						strSql.Append(",:MAC,:BMDM");
				    }

					strSql.Append(")");
				   
					// GXSJ takes the server's local clock. MAC and BMDM are bound even when the
					// older schema leaves them out of the column list.
					param = new { SKTNO = sktno, FDBH = fdbh, STATUS = 1, CAL_VERSION = version, PERSON_ID = personId, GXSJ = DateTime.Now, MAC = terminalNo, BMDM = checkBM };

					

					ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);

					if (ret != 1)
					{
						msgInfo = ErrorMsg.E2001("CheckVellavanStatus", "CheckVellavanStatus失败！", TipsMsg.GetTipInfo("20018"));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				msgInfo = ErrorMsg.E1002("CheckVellavanStatus", "", ex, TipsMsg.GetTipInfo("20019"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// 更新款台状态
		/// </summary>
		/// <param name="paramInfo"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool UpdateVellavanStatus(P_MONITOR paramInfo, out MsgInfo msgInfo)
		{
			msgInfo = null;
			int ret = -1;
			// A null version becomes an empty one. An empty version leaves CAL_VERSION out of the
			// update, so the stored version is kept, while the insert below still writes the empty
			// string.
			if (string.IsNullOrEmpty(paramInfo.version))
			{
				paramInfo.version = "";
			}
			
			StringBuilder strSql = new StringBuilder();
			object param = new object();
			try
			{
				strSql.Append(" update POS_MONITOR set GXSJ=:GXSJ ");
				if (!string.IsNullOrEmpty(paramInfo.version))
				{ 
					strSql.Append(" ,CAL_VERSION=:CAL_VERSION ");
				}
				strSql.Append(" where SKTNO=:SKTNO and FDBH=:FDBH");
				param = new { GXSJ = DateTime.Now, CAL_VERSION = paramInfo.version, SKTNO = paramInfo.sktno, FDBH = paramInfo.storeCode };
				ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param, false);

				// A return of 0 from the update is taken to mean there is no row yet, so one is
				// inserted at STATUS 1 with the caller's person, version and MAC. Any other
				// return, including more than one, counts as success.
				if (ret == 0)
				{
					strSql.Length = 0;
					strSql.Append(" insert into POS_MONITOR(SKTNO,FDBH,STATUS,CAL_VERSION,PERSON_ID,GXSJ,MAC) values(:SKTNO,:FDBH,:STATUS,:CAL_VERSION,:PERSON_ID,:GXSJ,:MAC)");
					param = new { SKTNO = paramInfo.sktno, FDBH = paramInfo.storeCode, STATUS = 1, CAL_VERSION = paramInfo.version, PERSON_ID = paramInfo.personId, GXSJ = DateTime.Now, MAC = paramInfo.mac };
					 ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);
					if (ret != 1)
					{
						LogHelper.Info("POS_MONITOR更新失败！SQL", strSql.ToString(), param, "");
						msgInfo = ErrorMsg.E2001("UpdateSKTSTATUS", "UpdateSKTSTATUS失败！", TipsMsg.GetTipInfo("20035"));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Info("POS_MONITOR更新异常！", ex.Message + "SQL" + strSql.ToString(), param, "");
				msgInfo = ErrorMsg.E1002("UpdateSKTSTATUS", "", ex, TipsMsg.GetTipInfo("20035"));
				return false;
			}
			return true;
		}


		/// <summary>
		/// 检查款台是否和门店或商铺绑定
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="fdbh"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool CheckVellavanAndShopBinding(string sktno, string fdbh, int personId, out MsgInfo msgInfo)
		{
			// Succeeds exactly when GetVELLAVANInfo with bj 0 does, so a cached SKTINFO entry for
			// this store&register pair is enough, with no database read.
			int ret = -1;
			msgInfo = null;

			StringBuilder strSql = new StringBuilder();

			try
			{
				object param = new object();

				// The loaded settings are not used further; a failed load returns false with the
				// message set by GetVELLAVANInfo.
				VELLAVAN vellavan;
				//获取SKT的信息
				if (!VELLAVANProc.GetVELLAVANInfo(sktno, fdbh, out vellavan, out msgInfo, 0))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				msgInfo = ErrorMsg.E1002("CheckVellavanStatus", "", ex, TipsMsg.GetTipInfo("20019"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// 获取并以及匹配款台对应的MAC
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="Mac"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool GetMac(string sktno, string Mac, out MsgInfo msgInfo)
		{
			int ret = -1;
			msgInfo = null;
			string mac = string.Empty;
			string GmMac = string.Empty;
			StringBuilder strSql = new StringBuilder();
			try
			{
				object param = new object();
				// STATION is looked up by STATION_ID, which here is given the register number.
				strSql.Append("select NETWORK_NODE_ADDRESS,IP_ADD from STATION  where  STATION_ID= :STATION_ID ");
				param = new { STATION_ID = sktno };

				DataTable ds = DbHelper.SelectAll(strSql.ToString(), param);
				if (ds != null && ds.Rows.Count > 0)
				{
					GmMac = DbUtils.GetString(ds.Rows[0]["NETWORK_NODE_ADDRESS"]);
					// A stored address is compared after each '@' is replaced with ':', so
					// "00@1A@2B" becomes "00:1A:2B", and it must equal Mac exactly, case included.
					// An empty stored address is filled with Mac instead, so the first device to
					// log in binds the register.
					if (GmMac != "")
					{
						mac = GmMac.Replace("@", ":");
						LogHelper.Info("Login", "GetMac", "mac地址:" + mac, "");
						if (mac != Mac)
						{
							msgInfo = ErrorMsg.E2002("GetMac", "mac不匹配(" + sktno + " )", "");
							return false;
						}
					}
					else
					{
						strSql.Length = 0;
						strSql.Append(" UPDATE STATION SET NETWORK_NODE_ADDRESS=:NETWORK_NODE_ADDRESS WHERE STATION_ID= :STATION_ID ");
						param = new { NETWORK_NODE_ADDRESS = Mac, STATION_ID = sktno };

						ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);
						// Any positive return counts as success here, unlike the exactly-1 checks
						// in CheckVellavanStatus.
						if (!(ret > 0))
						{
							msgInfo = ErrorMsg.E2001("GetMac", "款台状态更新失败！！！", "");
							return false;
						}
					}
				}
				else
				{
					// When there is no STATION row, one is created holding only the address and
					// the register number.
					strSql.Length = 0;
					strSql.Append("insert into STATION(NETWORK_NODE_ADDRESS,STATION_ID)");
					strSql.Append("values (:NETWORK_NODE_ADDRESS,:STATION_ID)");
					param = new { NETWORK_NODE_ADDRESS = Mac, STATION_ID = sktno };

					ret = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), param);
					if (!(ret > 0))
					{
						msgInfo = ErrorMsg.E2001("GetMac", "款台状态更新失败！！！", "");
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				msgInfo = ErrorMsg.E1002("GetMac", "", ex, "");
				return false;
			}
			return true;
		}

		/// <summary>
		/// 根据款台获取csmc
		/// </summary>
		/// <param name="storeId"></param>
		/// <param name="sktno"></param>
		/// <param name="strCSMCName"></param>
		/// <param name="strCSMCDM"></param>
		/// <param name="deptid"></param>
		public static void GetCSMCDM(int storeId, string sktno, ref string strCSMCName, ref string strCSMCDM, ref int deptid)
		{
			StringBuilder strSql = new StringBuilder();
			object param = new object();
			try
			{
				// On no match or an exception, the ref arguments are left untouched, so the
				// caller's preset values survive.
				strSql.Length = 0;
				strSql.Append(" SELECT B.BMDM,B.DEPT_NAME,B.DEPTID FROM VELLAVAN A,BM B");
				strSql.Append(" WHERE A.SKTNO =:SKTNO AND  A.CSMCDM=B.DEPTID ");
				param = new { SKTNO = sktno };

				DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
				if (dt != null && dt.Rows.Count > 0)
				{
					strCSMCDM = DbUtils.GetString(dt.Rows[0]["BMDM"]);
					strCSMCName = DbUtils.GetString(dt.Rows[0]["DEPT_NAME"]);
					deptid = DbUtils.GetInt(dt.Rows[0]["DEPTID"]);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Info("GetCSMCDM", "csmcdm查找异常", ex.Message, "");
			}
		}

		/// <summary>
		/// 获取项目代码（配置文件或者SKT）
		/// </summary>
		/// <returns></returns>
		public static string GetProjectCode(string sktno = "", string version = "105")
		{
			string strProjectCode = "";

			//获取缓存
			strProjectCode = CacheProc.GetCache<string>("PROJECTCODEINFO",new string[] {sktno});

			if (!string.IsNullOrEmpty(strProjectCode))
			{
				return strProjectCode;
			}

			StringBuilder strSql = new StringBuilder();

			try
			{
				object param = new object();

				// The PROJECTCODE app setting wins over the register's settings. The register is
				// consulted only when the setting is empty, sktno is given and version is "105".
				strProjectCode = global::System.Configuration.ConfigurationManager.AppSettings["PROJECTCODE"];

				//如果为空那么获取SKT的项目代码
				if (string.IsNullOrEmpty(strProjectCode) && !string.IsNullOrEmpty(sktno) && version.Equals("105"))
				{
					CommonService.PubData.VELLAVAN vellavan;
					CommonService.PubData.MsgInfo msgInfo;
					VELLAVANProc.GetVELLAVANInfo(sktno, "", out vellavan, out msgInfo,0);
					if (vellavan is object)
					{
						strProjectCode = vellavan.projectCode;
					}

				}

				// Only a non-empty code is cached, for 1440. An empty result is not stored, so the
				// whole lookup repeats on the next call.
				if (!string.IsNullOrEmpty(strProjectCode))
				{
					CacheProc.AddCache("PROJECTCODEINFO", 1440, strProjectCode, new string[] {sktno});
				}

			}
			catch (Exception)
			{
				// Any exception is reported as an empty project code, the same as no code found.
				strProjectCode = "";
			}

			return strProjectCode;
		}

		/// <summary>
		/// 检查款台和部门是否匹配
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="deptId"></param>
		/// <param name="msgInfo"></param>
		public static bool CheckVellavanBM(string sktno, string deptId,out MsgInfo msgInfo)
		{
			msgInfo = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				object param = new object();

				// Any row for the register and department pair passes; its columns are never read.
				strSql.Append("select * from VELLAVAN_BM  where  SKTNO= :SKTNO AND DEPTID=:DEPTID");
			    param = new { SKTNO = sktno, DEPTID = deptId };
				DataTable ds = DbHelper.SelectAll(strSql.ToString(), param);

				if (ds != null && ds.Rows.Count > 0)
				{
					return true;
				}
				else
				{
					msgInfo = ErrorMsg.E2001("CheckVellavanBM", "登录人员部门与款台不对应", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				msgInfo = ErrorMsg.E1002("CheckVellavanBM", "", ex, "");
				return false;
			}
		}
		/// <summary>
		/// 检查款台是否登陆的状态
		/// </summary>
		/// <param name="sktno"></param>
		/// <param name="storeId"></param>
		/// <param name="msgInfo"></param>
		/// <returns></returns>
		public static bool CheckVELLAVANLogin(string sktno, string storeId, out MsgInfo msgInfo)
		{
			msgInfo = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				object param = new object();

				// Only STATUS 0 is a failure. An empty sktno, a missing POS_MONITOR row or any
				// other status all return true.
				if (!string.IsNullOrEmpty(sktno))
				{
					strSql.Length = 0;
					strSql.Append("select STATUS from POS_MONITOR where SKTNO=:SKTNO and FDBH=:FDBH");
					param = new { SKTNO = sktno, FDBH = storeId };

					DataTable dt = DbHelper.SelectAll(strSql.ToString(), param);
					if (dt != null && dt.Rows.Count > 0)
					{
						int iStatus = DbUtils.GetInt(dt.Rows[0]["STATUS"]);
						if (iStatus == 0)
						{
							msgInfo = ErrorMsg.E2002("款台未登陆", "款台未登陆");
							return false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				msgInfo = ErrorMsg.E1002("CheckSktlogin", "", ex, "");
				return false;
			}
			return true;
		}
	}
}
