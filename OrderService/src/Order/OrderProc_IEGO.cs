/*
 * Sends sales and return orders to IEGO and records each attempt in POS_DDHL_IEGO. GetOrder_IEGO
 * turns a TicketInfo into a CYInterface_Request whose Data wraps the order header, item list and
 * payment list. DoPostOrdertoIEGO sends it through CYInterface_IEGO.Proc.PosProc.General and
 * writes the request and response JSON, a success flag BJ and an attempt count FSCS into
 * POS_DDHL_IEGO. On success it stores any coupon_gain entries in ORDER_OFFERCOUPON. The order's
 * row must already exist from SavePos_DDHL_IEGO, because the update only matches an existing
 * ORDERNO, and BackgroundThreadPostOrderToIEGO resends stored requests with BJ 0 and FSCS from 1
 * to 9.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CrmService.Data;
using CYInterface_IEGO.Proc.Enum;
using DataProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using OrderService.Data;
using CYInterfaceData = CommonService.PubData.CYInterfaceData;

namespace OrderService.Order
{
    /// <summary>
    /// Stateless static helpers; the POS_DDHL_IEGO table is the only state shared between the
    /// direct send path and the background resend.
    /// </summary>
    public class OrderProc_IEGO
    {
        /// <summary>
        /// 订单回流IEGO
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool PostOrdertoIEGO(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;

            try
            {
                CYInterfaceData.CYInterface_Request request = GetOrder_IEGO(ticketInfo, out msgInfo);
                // A null request means conversion failed; the msgInfo set by GetOrder_IEGO is kept
                // when there is one, otherwise a generic conversion message is used.
                if (request == null || request.Data == null)
                {
                    if (msgInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("传IEGO订单转换");
                        LogHelper.Info("传IEGO订单转换失败！", "");
                    }
                    return false;
                }

                // Returns true once a request was built and handed over; whether IEGO accepted it
                // is recorded in POS_DDHL_IEGO and left in msgInfo, not in this method's result.
                DoPostOrdertoIEGO(request, out msgInfo);
            }
            catch (Exception ex)
            {
                // msgInfo keeps whatever was last assigned before the exception.
                LogHelper.Error("订单传中台异常！" + ticketInfo.OrderNo, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成IEGO订单请求
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static CYInterfaceData.CYInterface_Request GetOrder_IEGO(OrderService.Data.TicketInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            CYInterfaceData.CYInterface_Request cyRequest = null;

            // Checked before the try, so a missing ticket or goods list yields a message, whereas
            // a null PayList throws inside the try and returns null with only a log entry.
            if (ticketInfo == null || ticketInfo.GoodsList == null)
            {
                msgInfo = ErrorMsg.E2001("此订单信息或者商品信息有问题！");
                LogHelper.Info("此订单(" + (ticketInfo == null ? "" : ticketInfo.OrderNo) + ")信息或者商品信息有问题！！", "");
                return cyRequest;
            }

            try
            {
                //定义对象
                object reqObj = null;
                object data = null;
                List<object> itemInfo_Obj = new List<object>();
                List<object> payInfo_Obj = new List<object>();

                string VIRTUAL_ACC_NO = "";
                string VIRTUALACCTYPEID = "";
                string VIRTUALACCID = "";
                // Fills ticketInfo.Vip from the stored order member when the caller left it empty,
                // so the ticket object is changed as a side effect; StoreCode must parse as an int
                // here or the catch returns null.
                if (ticketInfo.Vip == null)//给会员参数赋值
                {
                    ticketInfo.Vip = OrderDB.GetOrderMember(int.Parse(ticketInfo.StoreCode), ticketInfo.OrderNo, 0);
                }
                // Without a member the three account fields go out as empty strings.
                if (ticketInfo.Vip != null)
                {
                    VIRTUAL_ACC_NO = ticketInfo.Vip.cardCode;//VIRTUAL_ACC_NO--virtualAccNo  会员账户
                    VIRTUALACCTYPEID = ticketInfo.Vip.cardTypeId.ToString();//VIRTUALACCTYPEID --virtualAccType 虚拟账户类型类型
                    VIRTUALACCID = ticketInfo.Vip.cardId.ToString();//VIRTUALACCID--virtualAccId 虚拟账户id
                }

                // Jylx 1 builds a return: items carry ORD_TYPE_CD "002" and the header "4", and
                // each item adds INX_OLD plus FLOW_NO set to OldOrderNo. Any other Jylx builds a
                // sale with "011" and "1" and no old-order fields.
                if (ticketInfo.Jylx == 1)//退单
                {
                    foreach (Goods info in ticketInfo.GoodsList)
                    {
                        // SALE_AMT is the net line amount SaleMoney - Discount, for example 10000
                        // and 1500 give 8500 before MoneyToDouble converts it; the (int) cast
                        // drops any fractional part of SaleCount.
                        object itemInfo_ = new
                        {
                            PROM_AMT = CommonUtils.MoneyToDouble(info.Discount),//单品整单促销优惠金额
                            SALE_AMT = CommonUtils.MoneyToDouble(info.SaleMoney - info.Discount),//订单明细商品实付金额
                            SALE_PRICE = CommonUtils.MoneyToDouble(info.SaleMoney),
                            ORD_TYPE_CD = "002",//011核销，012结算，002退单，
                            COMPANY_NO = ticketInfo.StoreCode,//--companyId  第三方营销系统当前登录POS所在门店
                            ITEMID = info.Code,//pos商品编码  第三方营销系统商品id
                            BARCODE = info.BarCode,//--barCode  条码
                            PRICE = CommonUtils.MoneyToDouble(info.Price),//原价
                            INX = info.CrmInx,//
                            INX_OLD = info.CrmInxOld,//
                            FLOW_NO = ticketInfo.OldOrderNo,//--flowId原单号 原单号(必须保留)
                            SORD_SBLSH = ticketInfo.StoreCode,//--posCode原pos编码 原pos商品编码(必须保留)
                            QUANTY = (int)info.SaleCount,//订单明细商品数量
                            INOUT_FLAG = 1,//--saleType交易方式  交易方式 1正价 2促销 3清货
                        };

                        itemInfo_Obj.Add(itemInfo_);
                    }

                    foreach (TicketPayItem info in ticketInfo.PayList)
                    {
                        // Payment entries are identical in both branches: status fixed at "2",
                        // PAY_NO and PAY_DATE empty, PAY_MONEY from PayAmount and
                        // PAY_MONEY_INTERNAL from PayAmount_original.
                        object payInfo_ = new
                        {
                            PAY_CODE = info.PayType.ToString(),//-商品pay定义tmall_payment_method_ext--pay 支付方式
                            CURRENCY_CD = info.PayCode.ToString(),//--currencyId  币种Id (多币种预留)
                            EXCHANGE_RATE = info.Rate,//--exchangeRate汇率  汇率(多币种预留)
                            PAY_STATUS = "2",//付款状态
                            PAY_NO = "",//支付订单号
                            PAY_DATE = "",//支付日期
                            PAY_MONEY = CommonUtils.MoneyToDouble(info.PayAmount),//--paymentPrice支付金额  支付金额--使用本位币
                            PAY_MONEY_INTERNAL = CommonUtils.MoneyToDouble(info.PayAmount_original),
                        };

                        payInfo_Obj.Add(payInfo_);
                    }

                    // ORD_AMT and PAY_MONEY both take ticketInfo.SaleMoney; FLOW_NO here is the
                    // current OrderNo, while the items point at the old one.
                    reqObj = new
                    {
                        FDBH = ticketInfo.StoreCode,
                        FLOW_NO = ticketInfo.OrderNo,//--ListNo  小票号    小票号(必须调用规则生成)
                        ENT_RCPT_TIME = ticketInfo.KSSJ.ToString(),//--orderTime订单创建时间
                        ORD_TYPE_CD = "4",//--obType交易类型
                        ORD_STATUS_CD = "X",//--orderStatus t_ord_order的订单状态 订单状态
                        ORD_AMT = CommonUtils.MoneyToDouble(ticketInfo.SaleMoney),//--totalAmt  订单总金额
                        PAY_MONEY = CommonUtils.MoneyToDouble(ticketInfo.SaleMoney),//--orgMoney   应收金额
                        VIRTUAL_ACC_NO = VIRTUAL_ACC_NO,//--virtualAccNo  会员账户
                        VIRTUALACCTYPEID = VIRTUALACCTYPEID,//--virtualAccType 虚拟账户类型类型
                        VIRTUALACCID = VIRTUALACCID,//--virtualAccId 虚拟账户id
                        itemlist = itemInfo_Obj,//订单明细
                        payinfolist = payInfo_Obj,//订单支付方式列表
                        SALE_MODE = "POS",//orderType订单类型
                        POS_NO = ticketInfo.VellavanNo,//--posCode  原pos编码
                        SALE_NO = ticketInfo.Jlbh.ToString()//--sysCode 第三方原系统单号
                    };
                }
                else//新单/核销
                {
                    foreach (Goods info in ticketInfo.GoodsList)
                    {
                        // Same item fields as the return branch, minus INX_OLD and FLOW_NO.
                        object itemInfo_ = new
                        {
                            PROM_AMT = CommonUtils.MoneyToDouble(info.Discount),//单品整单促销优惠金额
                            SALE_AMT = CommonUtils.MoneyToDouble(info.SaleMoney - info.Discount),//订单明细商品实付金额
                            SALE_PRICE = CommonUtils.MoneyToDouble(info.SaleMoney),
                            ORD_TYPE_CD = "011",//011核销，012结算，002退单，
                            COMPANY_NO = ticketInfo.StoreCode,//--companyId  第三方营销系统当前登录POS所在门店
                            ITEMID = info.Code,//pos商品编码  第三方营销系统商品id
                            BARCODE = info.BarCode,//--barCode  条码
                            PRICE = CommonUtils.MoneyToDouble(info.Price),//原价
                            INX = info.CrmInx,//
                            SORD_SBLSH = ticketInfo.StoreCode,//--posCode原pos编码 原pos商品编码(必须保留)
                            QUANTY = (int)info.SaleCount,//订单明细商品数量
                            INOUT_FLAG = 1,//--saleType交易方式  交易方式 1正价 2促销 3清货
                        };

                        itemInfo_Obj.Add(itemInfo_);
                    }

                    foreach (TicketPayItem info in ticketInfo.PayList)
                    {
                        object payInfo_ = new
                        {
                            PAY_CODE = info.PayType.ToString(),//-商品pay定义tmall_payment_method_ext--pay 支付方式
                            CURRENCY_CD = info.PayCode.ToString(),//--currencyId  币种Id (多币种预留)
                            EXCHANGE_RATE = info.Rate,//--exchangeRate汇率  汇率(多币种预留)
                            PAY_STATUS = "2",//付款状态
                            PAY_NO = "",//支付订单号
                            PAY_DATE = "",//支付日期
                            PAY_MONEY = CommonUtils.MoneyToDouble(info.PayAmount),//--paymentPrice支付金额  支付金额--使用本位币
                            PAY_MONEY_INTERNAL = CommonUtils.MoneyToDouble(info.PayAmount_original),
                        };

                        payInfo_Obj.Add(payInfo_);
                    }

                    // The sale header differs from the return header only in ORD_TYPE_CD.
                    reqObj = new
                    {
                        FDBH = ticketInfo.StoreCode,
                        FLOW_NO = ticketInfo.OrderNo,//--ListNo  小票号    小票号(必须调用规则生成)
                        ENT_RCPT_TIME = ticketInfo.KSSJ.ToString(),//--orderTime订单创建时间
                        ORD_TYPE_CD = "1",//--obType交易类型
                        ORD_STATUS_CD = "X",//--orderStatus t_ord_order的订单状态 订单状
                        ORD_AMT = CommonUtils.MoneyToDouble(ticketInfo.SaleMoney),//--totalAmt  订单总金额
                        PAY_MONEY = CommonUtils.MoneyToDouble(ticketInfo.SaleMoney),//--orgMoney   应收金额
                        VIRTUAL_ACC_NO = VIRTUAL_ACC_NO,//--virtualAccNo  会员账户
                        VIRTUALACCTYPEID = VIRTUALACCTYPEID,//--virtualAccType 虚拟账户类型类
                        VIRTUALACCID = VIRTUALACCID,//--virtualAccId 虚拟账户id
                        itemlist = itemInfo_Obj,//订单明细
                        payinfolist = payInfo_Obj,//订单支付方式列表
                        SALE_MODE = "POS",//orderType订单类型
                        POS_NO = ticketInfo.VellavanNo,//--posCode  原pos编
                        SALE_NO = ticketInfo.Jlbh.ToString()//--sysCode 第三方原系统单
                    };
                }

                // Envelope around the header; zturl, version and buz_type are constants sent with
                // every order.
                data = new
                {
                    singleInfo = reqObj,
                    zturl = "0",
                    version = "",
                    buz_type = "Y"
                };

                // StoreId and OrderNo travel on the request itself, so DoPostOrdertoIEGO can
                // locate the POS_DDHL_IEGO row even when the request was rebuilt from stored JSON
                // by the background resend.
                cyRequest = new CYInterfaceData.CYInterface_Request()
                {
                    StoreId = ticketInfo.StoreCode,
                    Sktno = ticketInfo.VellavanNo,
                    OrderNo = ticketInfo.OrderNo,
                    InterfaceId = ((int)WebServicesType.DataDown).ToString(),
                    TradeType = "lorroza.omp.event.coupongain.cpfcalc",
                    Data = data
                };
            }
            catch (Exception ex)
            {
                LogHelper.Error("传IEGO订单转换异常！" + ticketInfo.OrderNo, ex);
                return cyRequest;
            }

            return cyRequest;
        }

        /// <summary>
        /// DoPostOrdertoIEGO
        /// </summary>
        /// <param name="reqObj"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool DoPostOrdertoIEGO(CYInterfaceData.CYInterface_Request reqObj, out MsgInfo msgInfo)
        {
            msgInfo = null;
            // reqStr stays empty and is what the MSG column receives in both update calls below.
            string reqStr = "";

            try
            {
                if (reqObj == null || reqObj.Data == null)
                {
                    msgInfo = ErrorMsg.E2001("未找到此订单");
                    return false;
                }

                object resObj;
                // Both outcomes store the serialized request and response; BJ 0 leaves the order
                // pending for resend, BJ 1 marks it sent. The msgInfo seen by the caller is the
                // one from UpDatePos_DDHL_IEGO, which replaces the one General set.
                if (CYInterface_IEGO.Proc.PosProc.General(reqObj, out resObj, out msgInfo) == false)
                {
                    UpDatePos_DDHL_IEGO(int.Parse(reqObj.StoreId), reqObj.OrderNo, JsonHelper.ToJson(reqObj), JsonHelper.ToJson(resObj), 0, reqStr, out msgInfo);
                    return false;
                }
                else
                {
                    // The row is marked sent before the response is parsed, so an exception in the
                    // coupon handling returns false while BJ stays 1.
                    UpDatePos_DDHL_IEGO(int.Parse(reqObj.StoreId), reqObj.OrderNo, JsonHelper.ToJson(reqObj), JsonHelper.ToJson(resObj), 1, reqStr, out msgInfo);

                    List<OfferCoupon> OfferCouponList = null;
                    //返券信息入库
                    CYInterfaceData.CYInterface_Resp resp  = new CYInterfaceData.CYInterface_Resp();
                    // Round-tripping resObj through JSON turns whatever General returned into a
                    // CYInterface_Resp whose Data is then read as a JObject.
                    resp = JsonHelper.FromJson<CYInterfaceData.CYInterface_Resp>(JsonHelper.ToJson(resObj));
                    JObject jObj = JObject.FromObject(resp.Data);//对象的属性信息

                    // coupon_gain is read as a string only to test that it is present; the array
                    // itself is then taken from jObj.
                    string offrInfo = JsonHelper.GetJObjectValue(jObj, "coupon_gain");
                    if (!String.IsNullOrEmpty(offrInfo))
                    {
                        JArray offrInfoList = jObj["coupon_gain"].Value<JArray>();//返券信息
                        if (offrInfoList != null && offrInfoList.Count > 0)
                        {
                            OfferCouponList = new List<OfferCoupon>();

                            for (int i = 0; i <= offrInfoList.Count - 1; i++)
                            {
                                JObject infoList = JObject.Parse(offrInfoList[i].ToString());

                                OfferCoupon item = new OfferCoupon();
                                item.couponTypeName = JsonHelper.GetJObjectValue(infoList, "coupon_name");
                                item.balance = JsonHelper.GetJObjectValue(infoList, "amount");
                                item.offerMoney = JsonHelper.GetJObjectValue(infoList, "face_value");
                                // coupon_class feeds both couponType, parsed as int, and
                                // special_type as text; a non-numeric class throws into the catch.
                                // amount maps to balance and face_value to offerMoney.
                                item.couponType = int.Parse(JsonHelper.GetJObjectValue(infoList, "coupon_class"));
                                item.special_type = JsonHelper.GetJObjectValue(infoList, "coupon_class");
                                item.validDate = JsonHelper.GetJObjectValue(infoList, "exp_date");
                                item.note1 = JsonHelper.GetJObjectValue(infoList, "describe");
                                item.note2 = JsonHelper.GetJObjectValue(infoList, "coupon_type");
                                OfferCouponList.Add(item);
                            }
                        }
                        if (OfferCouponList != null && OfferCouponList.Count > 0)
                        {
                            // Uses the provider-less overload, which appends after the order's
                            // existing coupons; its result does not change this method's return
                            // value.
                            SaveORDER_OfferCoupon(int.Parse(reqObj.StoreId), reqObj.OrderNo, OfferCouponList);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("订单传IEGO异常！" + reqObj.OrderNo, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 单据回流IEGO
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadPostOrderToIEGO()
        {
            MsgInfo msgInfo = null;

            try
            {
                LogHelper.Info("订单回流IEGO接口！", "");

                // Returns false only when nothing is pending; the query yields null both for no
                // rows and for an error.
                List<CYInterfaceData.CYInterface_Request> reqList = QueryPos_DDHL_IEGO(out msgInfo);
                if (reqList == null || reqList.Count <= 0)
                {
                    return false;
                }

                foreach (var item in reqList)
                {
                    // Entries whose stored JSON gave no request or no Data are skipped without
                    // updating their row, so their FSCS never advances.
                    if (item == null || item.Data == null)
                    {
                        continue;
                    }

                    // Each resend increments FSCS through UpDatePos_DDHL_IEGO, so a row that keeps
                    // failing drops out of the query once FSCS reaches 10.
                    DoPostOrdertoIEGO(item, out msgInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单回流IEGO异常！", ex);
            }

            // true even after an exception, which is only logged.
            return true;
        }

        #region IEGO相关

        /// <summary>
        /// 保存POS_DDHL_IEGO单据数据
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="dataProvider"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePos_DDHL_IEGO(OrderService.Data.TicketInfo ticketInfo, IDataProvider dataProvider, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int effect = -1;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                sb.Length = 0;
                // Writes only the keys and STATUS; BJ, FSCS, REQSTR, RESSTR and MSG are set later
                // by UpDatePos_DDHL_IEGO.
                sb.Append("insert into POS_DDHL_IEGO (ORDERNO,FDBH,SKTNO,JLBH,STATUS)");
                sb.Append(" values (:ORDERNO,:FDBH,:SKTNO,:JLBH,:STATUS)");

                whereParams = new
                {
                    ORDERNO = ticketInfo.OrderNo,
                    FDBH = ticketInfo.StoreCode,
                    SKTNO = ticketInfo.VellavanNo,
                    JLBH = ticketInfo.Jlbh.ToString(),
                    STATUS = ticketInfo.Status
                };

                // Runs on the caller's dataProvider, so the row is written as part of the caller's
                // work on that provider; anything but one affected row returns false.
                effect = DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), whereParams);
                if (effect != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单回流IEGO表保存", "保存失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                //数据库操作错误信息
                msgInfo = ErrorMsg.E1002("订单回流IEGO表保存", "", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 更新POS_DDHL_IEGO
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="reqStr"></param>
        /// <param name="resStr"></param>
        /// <param name="isPost"></param>
        /// <param name="msg"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool UpDatePos_DDHL_IEGO(int storeId, string orderNo, string reqStr, string resStr, int isPost, string msg, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int effect = -1;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                sb.Length = 0;
                // FSCS grows on every call, successful or not, and is what bounds the background
                // resends.
                sb.Append(" update POS_DDHL_IEGO set BJ=:BJ,FSCS=(FSCS+1),MSG=:MSG");
                // An empty reqStr leaves the stored REQSTR as it was, while RESSTR is always
                // overwritten, even with an empty value.
                if (!string.IsNullOrEmpty(reqStr))
                {
                    sb.Append(" ,REQSTR=:REQSTR");
                }
                sb.Append(" ,RESSTR=:RESSTR");
                sb.Append(" where ORDERNO=:ORDERNO");

                whereParams = new
                {
                    ORDERNO = orderNo,
                    BJ = isPost,
                    REQSTR = reqStr,
                    RESSTR = resStr,
                    MSG = msg
                };

                // Runs through InsertOrUpdateSqlWithTran without a caller provider; exactly one
                // row must match ORDERNO, so no row or several rows for that order number give
                // false.
                effect = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), whereParams);
                if (effect != 1)
                {
                    msgInfo = ErrorMsg.E2001("订单回流IEGO表更新", "更新失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                //数据库操作错误信息
                msgInfo = ErrorMsg.E1002("订单回流IEGO表更新", "", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 保存返券信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="orderNo"></param>
        /// <param name="OfferCouponList"></param>
        /// <returns></returns>
        public static bool SaveORDER_OfferCoupon(int storeId, string orderNo, List<OfferCoupon> OfferCouponList)
        {
            int effect = -1;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                //查询
                int inx = 0;
                // Numbering continues from the order's current MAX(INX): with existing rows up to
                // INX 2 the first new row gets 2 and the next 3.
                sb.Length = 0;
                sb.Append("select MAX(INX) MAXINX from ORDER_OFFERCOUPON");
                sb.Append(" where ORDERNO =:ORDERNO");
                whereParams = new
                {
                    orderNo
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), whereParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    inx = DbUtils.GetInt(dt.Rows[0]["MAXINX"]);
                }

                foreach (var offerItem in OfferCouponList)
                {
                    sb.Length = 0;
                    // No CODE column here, unlike the provider-based savers, so paperCouponCode is
                    // not stored.
                    sb.Append("insert into ORDER_OFFERCOUPON(ORDERNO,INX,YE,JE,TYPE,NAME,VALIDDATE,special_type,NOTE1,NOTE2)");
                    sb.Append("values (:ORDERNO,:INX,:YE,:JE,:TYPE,:NAME,:VALIDDATE,:SPECIAL_TYPE,:NOTE1,:NOTE2)");

                    whereParams = new
                    {
                        orderNo,
                        inx,
                        YE = offerItem.balance,
                        JE = offerItem.offerMoney,
                        TYPE = offerItem.couponType,
                        NAME = offerItem.couponTypeName,
                        VALIDDATE = offerItem.validDate,
                        SPECIAL_TYPE = offerItem.special_type,
                        NOTE1 = offerItem.note1,
                        NOTE2 = offerItem.note2
                    };

                    // A wrong row count is only logged and the loop goes on, so the method still
                    // returns true; only an exception yields false.
                    effect = DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), whereParams);
                    if (effect != 1)
                    {
                        LogHelper.Error("返券明细保存失败！orderNo=" + orderNo, null);
                    }
                    inx += 1;
                }
            }
            catch (Exception ex)
            {
                //数据库操作错误信息
                LogHelper.Error("返券明细保存失败！orderNo=" + orderNo, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询失败
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<CYInterfaceData.CYInterface_Request> QueryPos_DDHL_IEGO(out MsgInfo msgInfo)
        {
            msgInfo = null;
            List<CYInterfaceData.CYInterface_Request> list = null;
            StringBuilder sb = new StringBuilder();
            object whereParams = new object();

            try
            {
                sb.Length = 0;
                // Pending means BJ 0 with 1 to 9 recorded attempts; ORDER BY FSCS sends the
                // least-tried orders first.
                sb.Append("select REQSTR from POS_DDHL_IEGO");
                sb.Append(" where BJ=0");
                sb.Append(" AND FSCS>=1 AND FSCS<10");
                sb.Append(" ORDER BY FSCS");

                whereParams = new {  };

                DataTable dt = DbHelper.SelectAll(sb.ToString(), whereParams);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // list stays null when no row matches, which the background caller treats as
                    // nothing to do.
                    list = new List<CYInterfaceData.CYInterface_Request>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string resStr = DbUtils.GetString(dt.Rows[i]["REQSTR"]);
                        // Each REQSTR is the request JSON that DoPostOrdertoIEGO stored, turned
                        // back into a request; a null result is added as it is.
                        CYInterfaceData.CYInterface_Request cyRequest = JsonHelper.FromJson<CYInterfaceData.CYInterface_Request>(resStr);
                        list.Add(cyRequest);
                    }
                }
            }
            catch (Exception e)
            {
                msgInfo = ErrorMsg.E1002("订单回流IEGO表查询失败", "", e);
                LogHelper.Error("订单回流IEGO表查询失败！", e);
                // A failure while reading rows can return a partly filled list together with
                // msgInfo.
                return list;
            }
            return list;
        }
        #endregion IEGO相关
    }
}
