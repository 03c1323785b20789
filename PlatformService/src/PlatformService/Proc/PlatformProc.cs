/*
 * Wraps calls to a remote platform behind static methods, covering promotion results, account and
 * member login, duty-free and vehicle orders, ERP stock, area lists, delivery addresses, receipts,
 * PDF upload and appliance ERP. Each method picks a command id, sends its request object through
 * NetUtils.PlatformBase_Util or PlatformBase_UtilHT, and turns the untyped reply into a typed
 * response by serializing it to JSON and parsing it again. Endpoint values come from the store's
 * interface entry in PosInterfaceProc or from the configUrl, configAppKey and configSecret app
 * settings; some calls pass no URL, key or secret at all. Most methods report problems through an
 * out message and return null or false, logging exceptions instead of throwing them. Some methods
 * chain others: ChangePassWord and CheckPassword go through Login, ChangePassWord then hands the
 * login token to ChangePassword, and GetReceiverList first gets a member token from MemberLogin.
 */
using CommonService;
using CommonService.Cache;
using CommonService.PubData;
using CommonService.Pos_Interface;
using static CommonService.PubData.PlatformERPData;
using static CommonService.PubData.PlatformLoginData;
using static CommonService.PubData.PlatformMemberData;
using CommonService.Utils.Common;
using static PlatformService.Data.PlatformDataBase;
using static PlatformService.Data.PlatformDiscountData;
using static PlatformService.Data.PlatformOrderData;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using static PlatformService.Data.PlatformReceiptData;
using static PlatformService.Data.PlatformOtherData;

namespace PlatformService.Proc
{
    /// <summary>
    /// Holds no state of its own, and every member is static. Calls are independent except for the
    /// area cache in CacheProc that GetAreaList reads and fills.
    /// </summary>
    public class PlatformProc
    {
        #region 中台获取促销金额
        /// <summary>
        /// Asks the promotion service for the promotion result of one order. A missing promotion
        /// interface entry (INTERFACE_TYPE_CX) for the store, or any blank Url, Appkey or
        /// Appsecret, returns null before a request is sent. On success the reply is round-tripped
        /// through JSON into CXQueryResponse. A null reply or an exception also yields null, with
        /// msg holding whatever the last call wrote to it.
        /// </summary>
        public static CXQueryResponse PlatformProcDiscount(string storeId, string orderNo, CXQueryRequest paramInfo, out string msg)
        {
            msg = "";
            CXQueryResponse tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                // The interface type is passed as the enum's numeric value converted to a string,
                // not as the enum name.
                InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase(storeId, ((int)InterfaceType.INTERFACE_TYPE_CX).ToString(), out msg);
                if (TmpParam == null)
                {
                    msg = "未找到促销接口的相关配置！";
                    return null;
                }
                // One blank value is enough to stop the call, so a half-filled entry reports the
                // configuration-error text rather than reaching PlatformBase_Util.
                if (string.IsNullOrEmpty(TmpParam.Url) || string.IsNullOrEmpty(TmpParam.Appkey) || string.IsNullOrEmpty(TmpParam.Appsecret))
                {
                    msg = "促销接口相关配置错误！";
                    return null;
                }
                string strCmdid = "BFPLAT.CXSRV.CXRESULT.QUERY";
                // msg is passed as the out argument here, so from this point on it carries the
                // request's message rather than the one from the configuration lookup.
                object rtnInfo = NetUtils.PlatformBase_Util(storeId, orderNo, strCmdid, paramInfo, out msg, TmpParam.Url, TmpParam.Appkey, TmpParam.Appsecret);

                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                // The reply arrives as a plain object; serializing it and parsing the text again
                // is how it becomes a CXQueryResponse.
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<CXQueryResponse>(rtnJson, true);
            }
            catch (System.Exception ex)
            {
                // An exception anywhere in the try, parsing included, is logged and leaves tmpObj
                // null. msg keeps whatever it held when the exception occurred.
                LogHelper.Error("中台接口计算促销异常！", ex);
            }
            return tmpObj;
        }
        #endregion
        #region 中台查询团购单
        /// <summary>
        /// Follows the same steps as PlatformProcDiscount and uses the same promotion interface
        /// entry. Only the command id asks for group-buy orders, and the result type is
        /// CxQueryTGDResponse.
        /// </summary>
        public static CxQueryTGDResponse PlatformProcQueryTGD(string storeId, string orderNo, CxQueryTGDRequest paramInfo, out string msg)
        {
            msg = "";
            CxQueryTGDResponse tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase(storeId, ((int)InterfaceType.INTERFACE_TYPE_CX).ToString(), out msg);
                if (TmpParam == null)
                {
                    msg = "未找到促销接口的相关配置！";
                    return null;
                }
                if (string.IsNullOrEmpty(TmpParam.Url) || string.IsNullOrEmpty(TmpParam.Appkey) || string.IsNullOrEmpty(TmpParam.Appsecret))
                {
                    msg = "促销接口相关配置错误！";
                    return null;
                }
                string strCmdid = "BFPLAT.CXSRV.CXRESULT.GET_TGD";
                object rtnInfo = NetUtils.PlatformBase_Util(storeId, orderNo, strCmdid, paramInfo, out msg, TmpParam.Url, TmpParam.Appkey, TmpParam.Appsecret);

                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<CxQueryTGDResponse>(rtnJson, true);
            }
            catch (System.Exception ex)
            {
                LogHelper.Error("中台接口查询团购单异常！", ex);
            }
            return tmpObj;
        }
        #endregion

        #region 中台登陆
        /// <summary>
        /// 中台账户登陆
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static LoginResponse Login(string storeCode, LoginReq paramInfo, out string msg)
        {
            // Logs a platform account in, using the endpoint, key and secret from the configUrl,
            // configAppKey and configSecret app settings rather than a per-store interface entry.
            // A null reply or an exception returns null. ChangePassWord and CheckPassword treat
            // null as a failed login, and ChangePassWord reads Token from a non-null response.
            LoginResponse tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string url = System.Configuration.ConfigurationManager.AppSettings["configUrl"];
                string appKey = System.Configuration.ConfigurationManager.AppSettings["configAppKey"];
                string secret = System.Configuration.ConfigurationManager.AppSettings["configSecret"];
                string strCmdid = "BFPLAT.BFLIB.USERINFO.LOGIN";
                // An empty order number is passed because a login belongs to no order; storeCode
                // is still handed through.
                object rtnInfo = NetUtils.PlatformBase_Util(storeCode, "", strCmdid, paramInfo, out msg, url, appKey, secret);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<LoginResponse>(rtnJson);
            }
            catch (System.Exception ex)
            {
                tmpObj = null;
                LogHelper.Error("平台接口登陆", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 中台修改密码
        /// <summary>
        /// 中台账户修改密码
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static PlatformResultInfo ChangePassword(string storeId, ChangePasswordReq paramInfo, string token)
        {
            // Sends a password change for the session named by token, the Token from an earlier
            // Login. It uses the same app-setting endpoint values as Login and passes the flags
            // true and false before the token. It returns the parsed PlatformResultInfo, or null
            // when the reply is null or an exception is caught.
            PlatformResultInfo tmpObj = null;
            ChangePasswordReq checkInfo = new ChangePasswordReq();
            try
            {
                string url = System.Configuration.ConfigurationManager.AppSettings["configUrl"];
                string appKey = System.Configuration.ConfigurationManager.AppSettings["configAppKey"];
                string secret = System.Configuration.ConfigurationManager.AppSettings["configSecret"];
                string strCmdid = "BFPLAT.BFLIB.USERINFO.PWD.CHANGE";
                string msg;
                object rtnInfo = NetUtils.PlatformBase_Util(storeId, "", strCmdid, paramInfo, out msg, url, appKey, secret, true, false, token);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = new PlatformResultInfo();
                tmpObj = JsonHelper.FromJson<PlatformService.Data.PlatformDataBase.PlatformResultInfo>(rtnJson);
            }
            catch (System.Exception ex)
            {
                tmpObj = null;
                LogHelper.Error("平台接口修改密码", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 免税订单创建
        /// <summary>
        /// 中台免税订单创建接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static TradeResultInfotradeNo TaxOrderCreate(TaxOrderParam paramInfo, out string msg)
        {
            // Creates a duty-free sales order. The store and order number are taken from the
            // request itself, and no URL, key or secret is passed to PlatformBase_Util. On an
            // exception the failure text is appended to msg, so msg can carry both a message from
            // the request and this text.
            TradeResultInfotradeNo tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2CINT.TAXORDER.CREATE";
                // paramInfo.storeCode and paramInfo.orderNum are read inside the try, so a null
                // request ends in the catch block with the exception text added to msg.
                object rtnInfo = NetUtils.PlatformBase_Util(paramInfo.storeCode, paramInfo.orderNum, strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<TradeResultInfotradeNo>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "免税销售单创建异常！";
                LogHelper.Error("免税销售单创建异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 摩托订单创建
        /// <summary>
        /// 中台摩托订单创建接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static TradeResultInfotradeNo VehicleOrderCreate(VehicleOrderParam paramInfo, out string msg)
        {
            // Follows the same steps as TaxOrderCreate and also takes the store and order number
            // from the request. Only the command id, which names a vehicle order, and the
            // exception text differ.
            TradeResultInfotradeNo tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2CINT.VEHICLEORDER.CREATE";
                object rtnInfo = NetUtils.PlatformBase_Util(paramInfo.storeCode, paramInfo.orderNum, strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<TradeResultInfotradeNo>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "远航摩托销售单创建异常！";
                LogHelper.Error("远航摩托销售单创建异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 免税退货单创建
        /// <summary>
        /// 中台免税退货单创建接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static TradeResultInfotradeNo TaxOrderRefundCreate(string storeId, TaxOrderRefundParam paramInfo, out string msg)
        {
            // Creates a duty-free refund through a command whose id names a partial refund. Unlike
            // TaxOrderCreate, the store comes from the storeId argument, while the order number
            // still comes from the request.
            TradeResultInfotradeNo tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2CINT.TAXORDEREFUNDPARTIAL.CREATE";
                object rtnInfo = NetUtils.PlatformBase_Util(storeId, paramInfo.orderNum, strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<TradeResultInfotradeNo>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "免税退货单创建异常！";
                LogHelper.Error("免税退货单创建异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 免税订单离店确认状态查询接口
        /// <summary>
        /// 免税订单离店确认状态查询接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static OrderStatusQueryRes OrderStatusQuery(OrderStatusQueryReq paramInfo, out string msg)
        {
            // Queries the leave-store confirmation status of duty-free orders. It passes empty
            // store and order arguments, so the request object is the only caller data sent.
            OrderStatusQueryRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2COUT.ORDERSTATUS.QUERY";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<OrderStatusQueryRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "订单状态查询异常！";
                LogHelper.Error("订单状态查询异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 乘客销售历史查询接口
        /// <summary>
        /// 乘客销售历史查询接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static OrderPassenderStatusQueryRes OrderPassengerStatusQuery(OrderPassenderStatusQueryReq paramInfo, out string msg)
        {
            // Queries a passenger's sales history with empty store and order arguments, following
            // the same steps as OrderStatusQuery. It also reuses that method's exception text.
            OrderPassenderStatusQueryRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2C.DUTYFREE.PASSENGERSTATUS.QUERY ";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<OrderPassenderStatusQueryRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "订单状态查询异常！";
                LogHelper.Error("订单状态查询异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 查询ERP库存
        /// <summary>
        /// 查询ERP库存
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static List<R_CXKC> ERP_SrchKcxx(string storeCode, string orderNo, P_CXKC paramInfo, out string msg)
        {
            // Looks up ERP stock. Unlike most methods here, a null request returns at once with
            // the invalid-parameter text. The reply is parsed as a JSON array into a list of
            // R_CXKC. A null reply and an exception both return null, and only msg tells them
            // apart.
            List<R_CXKC> tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
                return tmpObj;
            }
            try
            {
                string strCmdid = "BFPLAT.ERP.SRCH.KCXX.GET";
                object rtnInfo = NetUtils.PlatformBase_Util(storeCode, orderNo, strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<List<R_CXKC>>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "查询库存信息异常！";
                LogHelper.Error("查询erp库存信息异常！", ex);
            }
            return tmpObj;

        }
        #endregion
        #region 更新erp库存
        /// <summary>
        /// 更新erp库存
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static bool ERP_UpdateKcxx(string storeId, string orderNo, P_GXKC paramInfo, out string msg)
        {
            // Sends the sales-quantity lock command and reports only success or failure, passing
            // empty URL, key and secret with two true flags. A null reply, an exception, or a
            // reply that meets neither success rule below returns false.
            bool tmpObj = false;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
                return false;
            }
            try
            {
                string strCmdid = "BFPLAT.ERP.UPDATE.XSSL.LOCK";
                object rtnInfo = NetUtils.PlatformBase_Util(storeId, orderNo, strCmdid, paramInfo, out msg, "", "", "", true, true);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                PlatformResultInfo tempObj = JsonHelper.FromJson<PlatformResultInfo>(rtnJson, true);
                // Both RetCode and SubRetCode must be "0"; either one alone is not enough.
                if (tempObj.RetCode=="0" && tempObj.SubRetCode=="0")
                {
                    tmpObj = true;
                }
                //重复调用返回缓存结果。
                if(tempObj.RetMsg.IndexOf("重复调用返回")>=0)
                {
                    tmpObj = true;
                }
            }
            catch (System.Exception ex)
            {
                msg += "更新库存异常！";
                LogHelper.Error("更新erp库存信息异常！", ex);
            }
            return tmpObj;

        }
        #endregion
        #region 区域数据查询

        #region 获取省市区/县数据
        /// <summary>
        /// 获取省市区/县
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static R_PlatformArealistQueryRes GetAreaList(P_ArealistQueryReq paramInfo, out MsgInfo msgInfo)
        {
            // Builds a province, city, district and optional street tree from the platform's flat
            // area list and caches it by code and finalMark. msgInfo stays null on success and on
            // a cache hit, and gets an E2001 error when the request returns null. This method has
            // no try block, so exceptions from the request, the parsing or the code slicing reach
            // the caller.
            msgInfo = null;
            // An empty code means the top level, "0". The top level is always asked with finalMark
            // "1", so it is built without streets and cached under the key "0_1".
            if (string.IsNullOrEmpty(paramInfo.code))
            {
                paramInfo.code = "0";
            }
            if (paramInfo.code == "0")
            {
                paramInfo.finalMark = "1";
            }

            R_PlatformArealistQueryRes objCache = null;
            // The key is built from finalMark as it is on entry. If the district step later sets
            // finalMark to "1", the tree is still stored under this key.
            string cacheKey = paramInfo.code + "_" + paramInfo.finalMark;
            // A cache hit skips both the request and the tree building.
            objCache = CacheProc.GetCache<R_PlatformArealistQueryRes>("AreaList", cacheKey);
            if (objCache != null) return objCache;

            // Only code and finalMark go into the request; the store code and order number are
            // passed to PlatformBase_Util as its own arguments.
            CommonService.PubData.PlatformAreaData.ArealistQueryReq area = new CommonService.PubData.PlatformAreaData.ArealistQueryReq();
            area.code = paramInfo.code;
            area.finalMark = paramInfo.finalMark;
            string strCmdid = "BFPLAT.B2COUT.AREALIST.QUERY";
            string msg;
            object rtnInfo = NetUtils.PlatformBase_Util(paramInfo.storeCode, paramInfo.orderNo, strCmdid, area, out msg);
            if (rtnInfo == null)
            {
                // The error text ends with msg from the request. objCache is still null here, so
                // the method returns null.
                msgInfo=ErrorMsg.E2001("区域查询错误！"+msg);
                return objCache;
            }
            string rtnJson = JsonHelper.ToJson(rtnInfo);
            R_PlatformArealistQueryRes outArea = new R_PlatformArealistQueryRes();
            ArealistQueryRes tmpArea = new ArealistQueryRes();
            tmpArea = JsonHelper.FromJson<ArealistQueryRes>(rtnJson);
            List<listQueryRes> tmpList = new List<listQueryRes>();
            // Every level below is picked out of this one flat list by code prefix: 2 characters
            // for a province, 4 for a city, 6 or 7 for a district, and longer codes for streets.
            tmpList = tmpArea.districtList;
            //转化地区
            foreach (listQueryRes dl in tmpList)
            {
                // One province is made per distinct two-character prefix and named after the first
                // record with that prefix in reply order. For example, records "320000", "320100"
                // and "320102" give a single province "32", and the name comes from whichever of
                // them comes first.
                string tmpCode = dl.CODE.Substring(0, 2);
                bool exsits = false;
                foreach (PlatformlistQueryRes d1 in outArea.districtList)
                {
                    if (d1.code.Substring(0, 2) == tmpCode)
                    {
                        exsits = true;
                        break;
                    }
                }
                if (!exsits)
                {
                    PlatformlistQueryRes d1 = new PlatformlistQueryRes();
                    d1.code = tmpCode;
                    d1.name = dl.NAME;
                    outArea.districtList.Add(d1);
                }
            }
            //转化市
            foreach (PlatformlistQueryRes d1 in outArea.districtList)
            {
                // Records whose two characters after the province prefix are "00" are skipped.
                // Each distinct four-character prefix then becomes one city. For example, "320000"
                // is skipped, while "320100" and "320102" both map to city "3201", named after
                // whichever comes first.
                List<PlatformlistQueryCity> tmpCity = new List<PlatformlistQueryCity>();
                string parent = d1.code;
                foreach (listQueryRes c1 in tmpList)
                {
                    if (c1.CODE.Substring(0, 2) == parent)
                    {
                        bool exsits = false;
                        if (c1.CODE.Substring(2, 2) == "00")
                            continue;
                        foreach (PlatformlistQueryCity c2 in tmpCity)
                        {
                            if (c2.code.Substring(0, 4) == c1.CODE.Substring(0, 4))
                            {
                                exsits = true;
                                break;
                            }
                        }
                        if (!exsits)
                        {
                            PlatformlistQueryCity c2 = new PlatformlistQueryCity();
                            c2.code = c1.CODE.Substring(0, 4);
                            c2.name = c1.NAME;
                            c2.parent = parent;
                            tmpCity.Add(c2);
                        }
                    }
                }
                // Each province gets a freshly built city list, and the district step below walks
                // only these lists.
                d1.citys = tmpCity;
            }
            //转化区
            foreach (PlatformlistQueryRes d1 in outArea.districtList)
            {
                foreach (PlatformlistQueryCity c1 in d1.citys)
                {
                    // A record under the city is skipped when the part after the city prefix is
                    // all zeros: "00" for six-character codes, or "000" in the next three
                    // characters for longer ones. For example, "320100" is skipped and "320102"
                    // becomes district "320102". A 12-character record "320102001000" gives
                    // district "3201020", its first seven characters.
                    List<PlatformlistQueryAreas> tmpAreas = new List<PlatformlistQueryAreas>();
                    string parent = c1.code;
                    foreach (listQueryRes a1 in tmpList)
                    {
                        if (a1.CODE.Substring(0, 4) == parent)
                        {
                            if (a1.CODE.Length == 6)
                            {
                                if (a1.CODE.Substring(4, 2) == "00")
                                    continue;
                            }
                            else
                            {
                                if (a1.CODE.Substring(4, 3) == "000")
                                    continue;
                            }
                            bool exsits = false;
                            // Six-character codes skip the duplicate check, so each becomes its
                            // own district. Longer codes are merged when their first seven
                            // characters match.
                            if (a1.CODE.Length == 6)
                            {
                            }
                            else
                            {
                                foreach (PlatformlistQueryAreas a2 in tmpAreas)
                                {
                                    if (a2.code.Substring(0, 7) == a1.CODE.Substring(0, 7))
                                    {
                                        exsits = true;
                                        break;
                                    }
                                }
                            }
                            if (!exsits)
                            {

                                PlatformlistQueryAreas a2 = new PlatformlistQueryAreas();
                                if (a1.CODE.Length == 6)
                                {
                                    a2.code = a1.CODE;
                                    // A single six-character district sets finalMark to "1", which
                                    // turns off the street step for this call. The cache key fixed
                                    // on entry does not change.
                                    paramInfo.finalMark = "1";
                                }
                                else
                                {
                                    a2.code = a1.CODE.Substring(0, 7);
                                }
                                a2.name = a1.NAME;
                                a2.parent = parent;
                                tmpAreas.Add(a2);
                            }
                        }
                    }
                    c1.areas = tmpAreas;
                }
            }

            //取到街道
            if (paramInfo.finalMark != "1")
            {
                // Streets are built only when finalMark is still not "1" here, so neither a
                // top-level query nor data with six-character districts gets them.
                foreach (PlatformlistQueryRes t in outArea.districtList)
                {
                    foreach (PlatformlistQueryCity c in t.citys)
                    {
                        foreach (PlatformlistQueryAreas a in c.areas)
                        {
                            List<PlatformlistQueryStreets> tmpStreets = new List<PlatformlistQueryStreets>();
                            string parent = a.code;
                            foreach (listQueryRes s1 in tmpList)
                            {
                                // Codes of seven characters or fewer cannot hold a street and are
                                // skipped before the seven-character prefix is taken.
                                if (s1.CODE.Length <= 7)
                                    continue;
                                if (s1.CODE.Substring(0, 7) == parent)
                                {
                                    // A record is skipped when the three characters after the
                                    // district prefix are "000". For example, under district
                                    // "3201020", "320102000000" is skipped and "320102001000"
                                    // becomes a street that keeps its full code.
                                    if (s1.CODE.Substring(7, 3) == "000")
                                        continue;
                                    PlatformlistQueryStreets s2 = new PlatformlistQueryStreets();
                                    s2.code = s1.CODE;
                                    s2.name = s1.NAME;
                                    s2.parent = parent;
                                    tmpStreets.Add(s2);
                                }
                            }
                            a.streets = tmpStreets;
                        }
                    }
                }
            }
            if (outArea != null)
                CacheProc.AddCache("AreaList",24*60, outArea,cacheKey);
            return outArea;
        }
        #endregion
        #endregion

        #region 会员登陆
        /// <summary>
        /// 会员登陆获取token
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static MemberLoginRes MemberLogin(MemberLoginReq paramInfo, out string msg)
        {
            // Logs a member in to get a token, with empty store, order and endpoint arguments.
            // GetReceiverList depends on it and treats a null result or an empty token as a failed
            // login.
            MemberLoginRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2CWEB.MEMBER.LOGIN";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, paramInfo, out msg );
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<MemberLoginRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "会员登陆获取token异常！";
                LogHelper.Error("会员登陆获取token异常！", ex);
            }
            return tmpObj;
        }
        #endregion

        #region 取得用户收货地址列表
        /// <summary>
        /// 取得用户收货地址列表
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static R_ReceiverList GetReceiverList(P_ReceiverList paramInfo,out MsgInfo msgInfo)
        {
            // Lists a member's delivery addresses in two ordered steps. MemberLogin first supplies
            // a token, then the address query is sent with that token and the page number and size
            // from the request. Failures come back through msgInfo as E2001 messages, and the
            // result is null whenever either step fails.
            R_ReceiverList tmpObj = null;
            msgInfo =null ;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("传入参数无效！");
            }
            try
            {
                string msg = "";
                MemberLoginReq tmpLogin = paramInfo;
                if (string.IsNullOrEmpty(paramInfo.channelCode))
                {
                    // A default channel code is filled in when the caller gives none, before the
                    // data is used for the login request.
                    tmpLogin.channelCode = "200009";
                }

            MemberLoginRes tokenInfo = MemberLogin(tmpLogin, out msg);
                if (tokenInfo == null || string.IsNullOrEmpty(tokenInfo.token))
                {
                    // The login's own message is placed in front of the fixed login-error text.
                    msgInfo = ErrorMsg.E2001(msg+"登陆错误！");
                    return tmpObj;
                }
                ReceiverListReq receiverListReq = new ReceiverListReq();
                receiverListReq.pageNo = paramInfo.pageNo;
                receiverListReq.pageSize = paramInfo.pageSize;
                string strCmdid = "BFPLAT.B2CWEB.RECEIVERLIST.QUERY";
                // The member token goes in the last argument, with empty URL, key and secret and
                // both flags false.
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, receiverListReq, out msg, "", "", "", false, false, tokenInfo.token);
                if (rtnInfo == null)
                {
                    msgInfo = ErrorMsg.E2001(msg);
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = new R_ReceiverList();
                // The reply is read as a bare JSON array of addresses and wrapped in
                // R_ReceiverList.
                tmpObj.receiverList = JsonHelper.FromJson<List<ReceiverItem>>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msgInfo = ErrorMsg.E2001("查询收获地址列表异常！");
                LogHelper.Error("查询收获地址列表异常！", ex);
            }
            return tmpObj;
        }
        #endregion

        #region 中台发票记录
        /// <summary>
        /// 中台发票记录
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static bool SaveReceipt(ReceiptCreateReq paramInfo, out string msg)
        {
            // Records an invoice for paramInfo.orderNum and reports success only when both RetCode
            // and SubRetCode are "0". Unlike ERP_UpdateKcxx, it has no repeated-call rule, so any
            // other code pair returns false.
            bool tmpObj = false;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.B2C.RECEIPT.CREATE";
                object rtnInfo = NetUtils.PlatformBase_Util("", paramInfo.orderNum, strCmdid, paramInfo, out msg, "", "", "",true,true);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                PlatformResultInfo tempObj = JsonHelper.FromJson<PlatformResultInfo>(rtnJson, true);
                if (tempObj.RetCode == "0" && tempObj.SubRetCode == "0")
                {
                    tmpObj = true;
                }
            }
            catch (System.Exception ex)
            {
                msg += "中台发票记录保存异常！";
                LogHelper.Error("中台发票记录保存异常！", ex);
            }
            return tmpObj;
        }
        #endregion

        #region 中台上传PDF文件
        /// <summary>
        /// 中台上传PDF文件
        /// </summary>
        /// <returns>RESTRS   指令编码    实际业务的唯一键   应返回状态码     详细信息    日志ID
        /// 0 BFPLAT.OUT.DUTYFREE.PDF.UPLOAD  ORDERID    APPCODE-0   PDF上传成功    A000001903260974420G1
        /// </returns>
        public static UploadPDFRes UploadPDF(UploadPDFReq paramInfo, out string msg)
        {
            // Uploads a PDF and returns the parsed reply, or null on a null reply or an exception.
            // Unlike SaveReceipt, it leaves judging the result codes to the caller, and it passes
            // the flags false and true.
            UploadPDFRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFPLAT.OUT.DUTYFREE.PDF.UPLOAD";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid,paramInfo, out msg, "", "", "",false, true);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<UploadPDFRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "上传中台PDF文件异常！";
                LogHelper.Error("上传中台PDF文件异常！", ex);
            }
            return tmpObj;
        }
        #endregion

        /// <summary>
        /// Changes a user's password in two steps that must run in this order. Login with the old
        /// password proves it and yields a token, then ChangePassword sends the old and new
        /// passwords with that token. A failed login becomes an E2002 person-not-found message, and
        /// a RetCode other than "0" is reported with the platform's RetMsg. Any exception becomes
        /// E1002.
        /// </summary>
        public static bool ChangePassWord(P_ChangePassWord paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object par = new object();

            try
            {
                int storeNumber = 0;
                if (!string.IsNullOrEmpty(paramInfo.storeCode))
                {
                    // int.Parse throws on a store code that is not a plain integer, which sends
                    // the method to the E1002 branch before any login is tried.
                    storeNumber = int.Parse(paramInfo.storeCode);

                }
                LoginReq ReqInfo = new LoginReq();
                // The login name is the person code, or the person id when the code is empty.
                ReqInfo.loginName = paramInfo.personCode;
                if (string.IsNullOrEmpty(ReqInfo.loginName))
                {
                    ReqInfo.loginName = paramInfo.personId;
                }
                ReqInfo.loginPwd = paramInfo.old_password;
                // Each login gets a new value from CommonUtils.random(20) as its security code.
                ReqInfo.securityCode = CommonUtils.random(20);
                string msg;
                LoginResponse loginRes = Login(paramInfo.storeCode, ReqInfo,out msg);
                if (loginRes == null)
                {
                    msgInfo = ErrorMsg.E2002("ChangePassWord",  "没有找到人员", "");
                    return false;
                }
                ChangePasswordReq changePasswordReq = new ChangePasswordReq();
                changePasswordReq.oldPwd = paramInfo.old_password;
                changePasswordReq.newPwd = paramInfo.password;
                PlatformResultInfo resInfo = new PlatformResultInfo();
                // loginRes.Token ties the change to the session just opened. The old password is
                // also sent again inside the change request.
                resInfo = ChangePassword(paramInfo.storeCode, changePasswordReq, loginRes.Token);
                // Only RetCode is checked here, unlike SaveReceipt and ERP_UpdateKcxx, which also
                // require SubRetCode to be "0".
                if (resInfo.RetCode == "0")
                {
                            return true;
                }
                else
                {
                    msgInfo = ErrorMsg.E2002("ChangePassWord", resInfo.RetMsg, "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("ChangePassWord", "", ex, "");
                return false;
            }


        }

        /// <summary>
        /// Checks a password by attempting a platform Login with it: any non-null login response
        /// counts as a correct password, and nothing else in the response is examined. fdbh is
        /// passed as Login's store code. The login name is personCode, or personid as a string when
        /// the code is empty. A failed login returns E2002 with the tip text for "20028", and an
        /// exception returns E1002.
        /// </summary>
        public static bool CheckPassword(string sktno, string fdbh, string personCode, Int32 personid, string password, out MsgInfo msgInfo)
        {
            msgInfo = null;
            Int32 personrecid = -1;
            StringBuilder sb = new StringBuilder();
            object par = new object();

            try
            {
                LoginReq ReqInfo = new LoginReq();
                ReqInfo.loginName = personCode;
                if (string.IsNullOrEmpty(ReqInfo.loginName ))
                    ReqInfo.loginName = personid.ToString();
                ReqInfo.loginPwd = password;
                ReqInfo.securityCode = CommonUtils.random(20);
                string msg;
                LoginResponse loginRes = Login(fdbh, ReqInfo, out msg);
                if (loginRes == null)
                {
                    msgInfo = ErrorMsg.E2002("ChangePassWord", "用户名或密码不正确", TipsMsg.GetTipInfo("20028"));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CheckPassword", "", ex, "");
                return false;
            }
        }

        #region 查询家电库存
        /// <summary>
        /// 查询家电库存
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static List<R_GetJDSPKC_ITEM> GetJDSPKC(P_GetJDSPKC paramInfo, out string msg)
        {
            // Queries appliance stock and parses the reply as a JSON array into R_GetJDSPKC_ITEM
            // entries. It returns null when the interface entry is missing, the reply is null or
            // an exception is caught.
            List<R_GetJDSPKC_ITEM> tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            // Appliance calls use the JDERP interface configuration with an empty store. They go
            // through PlatformBase_UtilHT, which resets msg and adds TmpParam.Val1 as its
            // last argument.
            InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase("", ((int)InterfaceType.INTERFACE_TYPE_JDERP).ToString(), out msg);
            if (TmpParam == null)
            {
                // Returning here means no request is sent, and msg holds only this text.
                msg = "家电服务没有配置";
                return tmpObj;
            }
            try
            {
                string strCmdid = "BFERP/GetJDSPKC";
                // PlatformBase_UtilHT resets msg, so only the call's own message reaches the caller.
                object rtnInfo = NetUtils.PlatformBase_UtilHT("", "", strCmdid, paramInfo, out msg, TmpParam.Url,TmpParam.Appkey,TmpParam.Appsecret,false,false,"", TmpParam.Val1);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<List<R_GetJDSPKC_ITEM>>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电库存查询异常！";
                LogHelper.Error("家电库存查询异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 查询家电退单
        /// <summary>
        /// 查询家电退单
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static object GetJDSALEDDSQTK(P_GetJDSALEDDSQTK paramInfo, out string msg)
        {
            // Queries appliance refund orders through the same JDERP entry and PlatformBase_UtilHT
            // call as GetJDSPKC. The reply is returned as an untyped object after the JSON round
            // trip, so callers must inspect its shape themselves.
            object tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase("", ((int)InterfaceType.INTERFACE_TYPE_JDERP).ToString(), out msg);
            if (TmpParam == null)
            {
                msg = "家电服务没有配置";
                return tmpObj;
            }
            try
            {
                string strCmdid = "BFERP/GetJDSALEDDSQTK";
                object rtnInfo = NetUtils.PlatformBase_UtilHT("", "", strCmdid, paramInfo, out msg, TmpParam.Url, TmpParam.Appkey, TmpParam.Appsecret, false, false, "", TmpParam.Val1);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<Object>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电订单退货查询异常！";
                LogHelper.Error("家电订单退货查询异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 更新家电退货
        /// <summary>
        /// 更新家电退货
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static R_JDBaseRes UpdateXSDDTKCG(P_GetJDSPKC paramInfo, out string msg)
        {
            // Sends the appliance refund update command through PlatformBase_Util with empty
            // store, order and endpoint arguments, not through the JDERP entry that GetJDSPKC and
            // SaveORDERINFO use. It takes the same P_GetJDSPKC request type as the stock query and
            // returns R_JDBaseRes, or null on a null reply or an exception.
            R_JDBaseRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFERP/UpdateXSDDTKCG";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<R_JDBaseRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电订单退货更新异常！";
                LogHelper.Error("家电订单退货更新异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 上传家电订单
        /// <summary>
        /// 上传家电订单
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static R_JDBaseRes SaveXSDD(P_SaveXSDD paramInfo, out string msg)
        {
            // Uploads an appliance order along the same PlatformBase_Util path as UpdateXSDDTKCG,
            // with no interface-entry lookup. It returns the parsed R_JDBaseRes, or null.
            R_JDBaseRes tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            try
            {
                string strCmdid = "BFERP/SaveXSDD";
                object rtnInfo = NetUtils.PlatformBase_Util("", "", strCmdid, paramInfo, out msg);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<R_JDBaseRes>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电订单上传异常！";
                LogHelper.Error("家电订单上传异常！", ex);
            }
            return tmpObj;

        }

        #endregion

        #region 家电erp订单上传
        /// <summary>
        /// 家电erp订单上传
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static R_SaveORDERINFO SaveORDERINFO(P_SaveORDERINFO paramInfo, out string msg)
        {
            // Uploads an appliance ERP order using the JDERP entry, looked up with an empty store,
            // and PlatformBase_UtilHT, passing the entry's Val1 last as GetJDSPKC does. It returns
            // the parsed R_SaveORDERINFO, or null when the entry is missing, the reply is null or
            // an exception is caught.
            R_SaveORDERINFO tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase("",  ((int)InterfaceType.INTERFACE_TYPE_JDERP).ToString(), out msg);
            if (TmpParam == null)
            {
                msg = "家电服务没有配置";
                return tmpObj;
            }
            try
            {
                string strCmdid = "BFERP/SaveORDERINFO";
                object rtnInfo = NetUtils.PlatformBase_UtilHT("", "", strCmdid, paramInfo, out msg, TmpParam.Url , TmpParam.Appkey , TmpParam.Appsecret,false,false,"", TmpParam.Val1);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<R_SaveORDERINFO>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电订单上传异常！";
                LogHelper.Error("家电订单上传异常！", ex);
            }
            return tmpObj;
        }
        #endregion
        #region 保存顾客信息
        /// <summary>
        /// 保存顾客信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static object SaveGKXX(List<P_SaveGKXXitem> paramInfo, out string msg)
        {
            // Saves customer records through the JDERP entry and PlatformBase_UtilHT, sending the
            // whole list as one request object. Its command id starts with "ERP/" rather than the
            // "BFERP/" of the other appliance calls, and the reply is returned untyped.
            object tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase("",  ((int)InterfaceType.INTERFACE_TYPE_JDERP).ToString(), out msg);
            if (TmpParam == null)
            {
                msg = "家电服务没有配置";
                return tmpObj;
            }
            try
            {
                string strCmdid = "ERP/SaveGKXXList";
                object rtnInfo = NetUtils.PlatformBase_UtilHT("", "", strCmdid, paramInfo, out msg, TmpParam.Url, TmpParam.Appkey, TmpParam.Appsecret,false,false,"", TmpParam.Val1);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<object>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "家电保存顾客信息异常！";
                LogHelper.Error("家电保存顾客信息异常！", ex);
            }
            return tmpObj;

        }
        #endregion

        #region 促销erp订单上传
        /// <summary>
        /// 促销erp订单上传
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static R_SaveCX_ORDER SAVECX_ORDER(P_SaveCX_ORDER paramInfo, out string msg)
        {
            // Uploads a promotion order. It looks up the promotion entry (INTERFACE_TYPE_CX) for
            // the store number in Cx_OrderModel.FDBH, but then calls PlatformBase_UtilHT with the
            // entry's Val1, as the appliance methods do, and with empty store and order arguments.
            R_SaveCX_ORDER tmpObj = null;
            msg = "";
            if (paramInfo == null)
            {
                msg = "传入参数无效！";
            }
            // paramInfo.Cx_OrderModel is read outside the try, so a null request or model throws
            // out of this method instead of being logged.
            InterfaceParamBase TmpParam = PosInterfaceProc.GetInterfaceParamBase(paramInfo.Cx_OrderModel.FDBH.ToString(), ((int)InterfaceType.INTERFACE_TYPE_CX).ToString(), out msg);
            if (TmpParam == null)
            {
                msg = "促销服务没有配置";
                return tmpObj;
            }
            try
            {
                string strCmdid = "BFPLAT.CXSRV.CXRESULT.SAVECX_ORDER";
                object rtnInfo = NetUtils.PlatformBase_UtilHT("", "", strCmdid, paramInfo, out msg, TmpParam.Url, TmpParam.Appkey, TmpParam.Appsecret,false,false,"", TmpParam.Val1);
                if (rtnInfo == null)
                {
                    return tmpObj;
                }
                string rtnJson = JsonHelper.ToJson(rtnInfo);
                tmpObj = JsonHelper.FromJson<R_SaveCX_ORDER>(rtnJson);
            }
            catch (System.Exception ex)
            {
                msg += "促销订单上传异常！";
                LogHelper.Error("促销订单上传异常！", ex);
            }
            return tmpObj;
        }
        #endregion
    }
}
