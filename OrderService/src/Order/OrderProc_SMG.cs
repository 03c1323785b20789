/*
 * Keeps a member's shopping cart in the ORDER_CART table and turns it into an order. Cart rows are
 * scoped by member id (HYID), store (FDBH) and order source (DDLY). AddOrderCartGoods resolves the
 * checkout counter, loads the goods, runs the department and stock checks, prices it through one
 * of two promotion paths and then hands it to SaveOrder_CART. SaveOrder_CART either inserts a new
 * row or changes or removes an existing one, keyed by goods GUID. Other methods count cart items,
 * set the selection flag SELBJ, list cart goods joined with goods and department data, and look up
 * the store's cashier department. MakeOrderConfirm and UpdateOrder_Delivery each run their writes
 * in a single transaction on one provider; most methods turn exceptions into the out MsgInfo.
 */
using System;
using System.Collections.Generic;
using CommonService;
using CommonService.PubData;
using static OrderService.Data.SMG_DataReqAndRes;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using DataProvider;
using System.Data;
using OrderService.Common;
using PromotionService.Proc;
using static OrderService.Data.SMG_Data;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization.Json;
using PlatformService.Proc;
using BaseService.Common;
using static CommonService.Utils.Common.ConfigData;
using GoodsService.Bussiness;
using CommonService.CrmData;

namespace OrderService.Order
{
    public class OrderProc_SMG
    {
        /// <summary>
        /// Sums SaleCount over entries that match both the goods id and the department, so the same
        /// goods under another department is not counted. A null list gives 0. Example: entries (id
        /// 5, dept 10, 2), (5, 10, 3) and (5, 11, 4) with spid 5 and deptid 10 give 5.
        /// </summary>
        public static double GetGoodsSaleCount(int storeId, List<Goods> goodsList, int spid, int deptid)
        {
            double saleCount = 0;
            if (goodsList == null)
                return saleCount;

            foreach (Goods gs in goodsList)
            {
                if (gs.Id == spid && gs.DeptId== deptid)
                {
                    saleCount += gs.SaleCount;
                }
            }
            return saleCount;
        }

        #region 查询ORDER_CART表商品的数量

        /// <summary>
        /// 查询ORDER_CART表商品的数量
        /// </summary>
        public static int GetShopCartGoodsNum(string shdm, string hyid, string ddly, string dhfs, string storeId, out MsgInfo msgInfo)
        {
            // Member id, order source and store are each required, and each missing value returns
            // 0 with its own message before the database is touched.
            int retNum = 0;
            msgInfo = null;
            try
            {
                if (string.IsNullOrEmpty(hyid))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E3001();
                    return retNum;
                }

                if (string.IsNullOrEmpty(ddly))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001(null, "无效的业务处理", "");
                    return retNum;
                }

                if (string.IsNullOrEmpty(storeId))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("无效的门店");
                    return retNum;
                }

                retNum = DoGetShopCartGoodsNum(hyid, ddly, storeId, out msgInfo);
            }
            catch (Exception exp)
            {
                // Any exception resets the count to 0 and replaces whatever message the inner call
                // set with a generic server error.
                retNum = 0;
                msgInfo = CommonService.PubData.ErrorMsg.E2002("获取购物车商品数量，服务器异常");
            }
            return retNum;
        }

        /// <summary>
        /// Counts the items in one member's cart for one store and source with a single aggregate
        /// query. On a query exception it logs, sets a message and returns 0.
        /// </summary>
        private static int DoGetShopCartGoodsNum(string hyid, string ddly, string storeId, out MsgInfo msgInfo)
        {
            int shopCartGoodsNum = 0;
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            DataTable dt = new DataTable();
            object obj = null;
            try
            {
                strSql.Length = 0;
                // Rows with BULKTYPE 0 add their quantity XSSL, and any other BULKTYPE adds 1 per
                // row, so weighed goods count as one item. Example: rows (0, 3) and (1, 0.75) give
                // 4.
                strSql.Append(" select sum(case  BULKTYPE when 0 then XSSL else 1 end) XSSL from ORDER_CART where  FDBH=:FDBH AND DDLY=:DDLY");
                strSql.Append(" AND HYID= :HYID");
                obj = new
                {
                    HYID = hyid,
                    FDBH = storeId,
                    DDLY = ddly
                };
                dt = DbHelper.SelectAll(strSql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A SUM with no GROUP BY returns one row even for an empty cart, and its value
                    // is then null.
                    shopCartGoodsNum = DbUtils.GetInt(dt.Rows[0]["XSSL"]);
                }
            }
            catch (Exception exp)
            {
                LogHelper.Info(MethodBase.GetCurrentMethod().Name, "查询购物车数量异常", exp.Message, "");
                msgInfo = CommonService.PubData.ErrorMsg.E2001("取购物车数量异常!");
                return shopCartGoodsNum;
            }
            return shopCartGoodsNum;
        }

        #endregion

        /// <summary>
        /// Validates and prices one goods for the cart, then stores it. On success goodsGuid holds
        /// the cart row's GUID and goods holds the priced goods. On failure it returns false with
        /// msgInfo set.
        /// </summary>
        public static bool AddOrderCartGoods(string SMG_hyid, P_AddShopCartInfo paramInfo, out string goodsGuid, out CommonService.PubData.Goods goods, out MsgInfo msgInfo)
        {
            goodsGuid = string.Empty;
            goods = null;
            // With no counter number in the request, the store's MDDY config supplies one. It is
            // written back into paramInfo so the goods lookup, the stock check and the save all
            // use it.
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                var mddyCfg = OrderService.Common.CommonProcSmg.GetMDDY_CFG(paramInfo.storeCode);
                if (mddyCfg == null || string.IsNullOrEmpty(mddyCfg.sktno))
                {
                    msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                    return false;
                }
                paramInfo.sktno = mddyCfg.sktno;
            }
            CommonService.PubData.VELLAVAN vellavanDto;
            // The counter record is required, and its ztcxms is passed later to the platform
            // promotion path.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavanDto, out msgInfo, 0);
            if (vellavanDto == null)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            CommonService.PubData.OrderJYLX jylx = CommonService.PubData.OrderJYLX.KPDD;

            // The goods is looked up as a KPDD transaction. int.Parse on the store code runs
            // outside any try block here, so a non-numeric code throws out of this method.
            goods = GoodsService.Bussiness.GoodsProc.GetGoodsInfo(int.Parse(paramInfo.storeCode),
                                            jylx, paramInfo.barcode, paramInfo.orderNo, paramInfo.sktno, out msgInfo);
            if (goods == null)
            {
                return false;
            }
            // The request quantity replaces the looked-up sale count, and double.Parse throws on
            // text that is not a number.
            goods.SaleCount = double.Parse(paramInfo.count);
            goods.InputCode = paramInfo.barcode;
            goods.GoodsGuid = paramInfo.goodsGuid;
            goods.Stamp = "0";

            #region 判断商品部类是否可用
            // A numeric department id takes precedence over a department code. With neither, -1
            // and an empty code go to CheckGoodsBM.
            int deptId = -1;
            string deptcode = "";
            if (!string.IsNullOrEmpty(paramInfo.deptId))
            {
                deptId = int.Parse(paramInfo.deptId);
            }
            else if (!string.IsNullOrEmpty(paramInfo.deptCode))
            {
                deptcode = paramInfo.deptCode;
            }
            // Packaged goods skip both the department check and every stock check.
            if (!goods.Packaged)
            {
                if (!GoodsService.Bussiness.GoodsProc.CheckGoodsBM(goods, deptId, -1, out msgInfo, deptcode))
                {
                    return false;
                }
                #endregion
                #region 控制负库存的商品销售

                // The stock control below runs only when CtrlNegSell is not positive.
                if (!(goods.CtrlNegSell > 0))
                {
                    ConfigDataItem configItem = ConfigProc.GetConfigData(paramInfo.storeCode, out msgInfo);
                    // Modes 0 and 2 of KCKZFS delegate the check to CheckGoodsCanSaleCount with a
                    // one-item list. Every other mode compares the sellable amount with the cart
                    // total in the else branch.
                    if (configItem.KCKZFS == 0 || configItem.KCKZFS == 2)
                    {
                        List<Goods> circle_list = new List<Goods>();
                        
                        circle_list.Add(goods);

                        string NotCanSaleGoodMsg =null;
                        if (!GoodsProc.CheckGoodsCanSaleCount(paramInfo.storeCode, paramInfo.sktno,
                            paramInfo.orderNo, circle_list,configItem.KCKZFS, out NotCanSaleGoodMsg,-1))
                        {
                             msgInfo = CommonService.PubData.ErrorMsg.E2001(NotCanSaleGoodMsg);
                             return false;
                        }
                      
                    }
                    else
                    {
                        // The sellable amount must cover what the cart already holds for this
                        // goods and department plus the new quantity. Example: sellable 10 with 8
                        // already in the cart accepts 2 (total 10) and rejects 3 (total 11).
                        double canSaleCount = GoodsService.Bussiness.GoodsProc.GetGoodsCanSaleCount(
                        goods.Id, goods.DeptId, goods.CtrlNegSell, goods.NegSell);

                        double orderSaleCount = OrderProc_DB_SMG.GetOrderCartGoodsSaleCount(SMG_hyid, int.Parse(paramInfo.storeCode),
                            paramInfo.orderNo, goods.Id, goods.DeptId);
                        if (canSaleCount < orderSaleCount + goods.SaleCount)
                        {
                            msgInfo = CommonService.PubData.ErrorMsg.E2001("商品的销售数量" + (orderSaleCount + goods.SaleCount) + "超过了可销售数量" + canSaleCount);
                            return false;
                        }
                    }
                }
                #endregion 控制负库存的商品销售
            }

            // A request without a GUID gets a new one formatted "N", which is 32 hex digits
            // without hyphens. A request with a GUID keeps it, and SaveOrder_CART then treats the
            // call as a change to an existing row.
            goodsGuid = string.IsNullOrEmpty(paramInfo.goodsGuid) ? System.Guid.NewGuid().ToString("N") : paramInfo.goodsGuid;

            var wxDzbInfo = OrderService.Common.GetWeiXinInfo.GetOnlineMember(int.Parse(paramInfo.storeCode), SMG_hyid, paramInfo.ddly);
            // Goods with a non-zero GoodsType and no stored price take the price from the request.
            if (goods.GoodsType != 0 && goods.Price == 0)
                goods.Price = CommonUtils.StringToMoney(paramInfo.price);
            // Sale money is the rounded price times quantity, and promotions run only when it is
            // positive.
            goods.SaleMoney = CommonUtils.RoundMoney(goods.Price * goods.SaleCount);
            if (goods.SaleMoney > 0)
            {
                 goods.CrmInx = 0;
                 List<Goods> circleGoodslist = new List<Goods>() { goods };
                 // When the ZTCX app setting is missing or is anything but "Y" (case-insensitive),
                 // the local chain runs in order: back discount, VIP price, then discount. When it
                 // is "Y", the platform discount runs on the same one-item list.
                 var ztcx = System.Configuration.ConfigurationManager.AppSettings["ZTCX"];
                if (string.IsNullOrEmpty(ztcx) || ztcx.ToUpper() != "Y")
                {
                    //2. 更新实际销售价格
                    PromotionService.Proc.BackDiscount.BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(int.Parse(paramInfo.storeCode), goods, 0);
                    PromotionService.Proc.VipDiscount.Proc.ProcessVipProc.ProcessVip(int.Parse(paramInfo.storeCode), paramInfo.sktno, wxDzbInfo, circleGoodslist);

                    DiscountProc.ProcessDiscountByDiscount(int.Parse(paramInfo.storeCode), goods);
                }
                else
                {
                    // The platform call gets an empty ticket list and null ref holders. Its ref
                    // outputs are not read after the call.
                    List<TicketPayItem> useTickets = new List<TicketPayItem>();
                    List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem> xsjlczkgzforcrmList = null;
                    List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo> xsjlczkmpforwxList = null;
                    bool IsSelFqForWxmp = false;
                    List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo> gchdfromzzList = null;
                    List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift> gchdfromzsList = null;
                    string str_CZFQ_PromotionInfoData = null;
                    //平台优惠处理
                    PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(int.Parse(paramInfo.storeCode), "", "0", circleGoodslist, useTickets, wxDzbInfo, vellavanDto.ztcxms, ref xsjlczkgzforcrmList, ref xsjlczkmpforwxList, ref IsSelFqForWxmp, ref gchdfromzzList, ref gchdfromzsList, ref str_CZFQ_PromotionInfoData);
                }
            }

            // If the save fails, goods is set to null so the caller never receives goods that did
            // not reach the cart.
            bool ret = SaveOrder_CART(SMG_hyid, paramInfo,goods, goodsGuid, out msgInfo);
            if (!ret)
            {
                goods = null;
                return false;
            }

            return true;
        }



        /// <summary>
        /// Works in one of two modes depending on paramInfo.goodsGuid. With no GUID it inserts a
        /// new cart row under the goodsGuid argument. With a GUID it changes that row's quantity,
        /// or deletes the row when the new quantity is not positive.
        /// </summary>
        public static bool SaveOrder_CART(string smg_hyid, P_AddShopCartInfo paramInfo, Goods goods, string goodsGuid, out MsgInfo msgInfo)
        {

            msgInfo = null;
            bool ret_b = false;
            string new_tuid = string.Empty;
            int il_ret = -1;
            StringBuilder sbSql = new StringBuilder();
            DataTable dt = new DataTable();
            object obj = null;

            try
            {

                int tckt_inx = 0;
                // The insert path first works out a ticket number (TCKT_INX) and a line number
                // (INX), so that rows of the same department share a ticket.
                if (string.IsNullOrEmpty(paramInfo.goodsGuid))
                {
                    //获取单号
                    sbSql.Length = 0;
                    // Finds the highest ticket number already in this member's cart for this store
                    // and source.
                    sbSql.AppendLine(" select max(TCKT_INX) from ORDER_CART WHERE DDLY = :DDLY");
                    sbSql.AppendLine(" AND HYID = :HYID AND FDBH = :FDBH");
                    obj = new
                    {
                        DDLY = paramInfo.ddly,
                        HYID = smg_hyid,
                        FDBH = paramInfo.storeCode
                    };
                    dt = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The aggregate has no alias, so the column is read by the name the
                        // aggregate expression gets in the result.
                        tckt_inx = DbUtils.GetInt(dt.Rows[0]["max(TCKT_INX)"]);
                    }

                    string inx = "0";
                    string dh = "0";
                    //获取序号 同一笔订单之下不同部类分别区分序号和单号?
                    sbSql.Length = 0;
                    sbSql.AppendLine(" select INX,TCKT_INX from ORDER_CART WHERE DDLY= :DDLY");
                    sbSql.AppendLine(" AND HYID= :HYID AND FDBH= :FDBH AND DEPTID=:DEPTID");
                    sbSql.AppendLine(" order by inx desc ");
                    obj = new
                    {
                        DDLY = paramInfo.ddly,
                        HYID = smg_hyid,
                        FDBH = paramInfo.storeCode,
                        DEPTID = goods.DeptId
                    };
                    dt = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        inx = (DbUtils.GetInt(dt.Rows[0]["INX"]) + 1).ToString();
                        dh = DbUtils.GetInt(dt.Rows[0]["TCKT_INX"]).ToString();
                    }
                    else
                    {
                        dh = (tckt_inx + 1).ToString();
                    }

                    new_tuid = goodsGuid;

                    // A goods still without a positive price falls back to the request price. Its
                    // money is then recomputed and its discount cleared, so any promotion discount
                    // is dropped for this row.
                    if (!(goods.Price > 0))
                    {
                        goods.Price = CommonUtils.StringToMoney(paramInfo.price);
                        goods.SaleMoney = CommonUtils.RoundMoney(goods.Price * goods.SaleCount);
                        goods.Discount = 0;
                    }
                    sbSql.Length = 0;
                    // Prices and amounts are written through MoneyToString, and the quantity
                    // through double.ToString.
                    sbSql.Append("insert into ORDER_CART(HYID,FDBH,TCKT_INX,INX,DDLY,SP_ID,LSDJ,XSSL,XSJE,HTZKJE,DEPTID,GOODGUID,BARCODE,BULKTYPE)");
                    sbSql.Append("values (:HYID,:FDBH,:TCKT_INX,:INX,:DDLY,:SP_ID,:LSDJ,:XSSL,:XSJE,:HTZKJE,:DEPTID,:GOODGUID,:BARCODE,:BULKTYPE)");
                    obj = new
                    {
                        HYID = smg_hyid,
                        FDBH = paramInfo.storeCode,
                        TCKT_INX = dh,
                        INX = inx,
                        DDLY = paramInfo.ddly,
                        SP_ID = goods.Id,
                        LSDJ = CommonUtils.MoneyToString(goods.Price),
                        XSSL = goods.SaleCount.ToString(),
                        XSJE = CommonUtils.MoneyToString(goods.SaleMoney),
                        HTZKJE = CommonUtils.MoneyToString(goods.Discount),
                        DEPTID = goods.DeptId,
                        GOODGUID = new_tuid,
                        BARCODE = goods.InputCode,
                        BULKTYPE = goods.BulkSpType
                    };
                    il_ret = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), obj);
                    // The insert must report exactly one affected row.
                    if (il_ret != 1)
                    {
                        msgInfo = ErrorMsg.E2001("购物车操作", "商品保存失败！", "");
                        return false;
                    }
                    ret_b = true;
                }
                else
                {
                    //更新goods信息到购物车下的该guid商品中
                    //散称的则不允许修改数量
                    if (goods.BulkSpType != 0)
                    {
                        msgInfo = ErrorMsg.E2001("购物车操作", "散称商品不允许修改数量！", "");
                        return false;
                    }
                    double count = 0;
                    int price = 0;
                    double count_new = 0;
                    // TryParse leaves 0 for text that is not a number, and 0 sends the row to the
                    // delete branch below.
                    double.TryParse(paramInfo.count, out count_new);
                    sbSql.Length = 0;
                    sbSql.AppendLine(" select XSSL,XSJE,LSDJ from ORDER_CART WHERE GOODGUID = :GOODGUID");
                    sbSql.AppendLine(" AND HYID = :HYID");
                    obj = new
                    {
                        GOODGUID = paramInfo.goodsGuid,
                        HYID = smg_hyid
                    };
                    dt = DbHelper.SelectAll(sbSql.ToString(), obj);
                    // The existing row is found by GUID and member only, without store or source.
                    // Its stored unit price LSDJ is reused for the new amount.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        count = DbUtils.GetDouble(dt.Rows[0]["XSSL"]);
                        price = DbUtils.GetMoney(dt.Rows[0]["LSDJ"]);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("购物车操作", "购物车中不存在此商品！", "");
                        return false;
                    }
                    // A positive quantity rewrites the quantity and the amount as stored price
                    // times new quantity, passed through RoundMoney. Example: price 250 and new
                    // quantity 3 give RoundMoney of 750.
                    if (count_new > 0)
                    {
                        sbSql.Length = 0;
                        sbSql.AppendLine(" update ORDER_CART set XSSL=:XSSL ,XSJE=:XSJE WHERE GOODGUID = :GOODGUID");
                        sbSql.AppendLine(" AND HYID = :HYID");
                        obj = new
                        {
                            XSSL = count_new,
                            XSJE = CommonUtils.MoneyToString(CommonUtils.RoundMoney(price * count_new)),
                            GOODGUID = paramInfo.goodsGuid,
                            HYID = smg_hyid
                        };
                        il_ret = DbHelper.InsertOrUpdateSqlWithTran(sbSql.ToString(), obj);
                        // An update count other than 1 is reported as failure, which includes the
                        // case where several rows share the GUID for this member.
                        if (il_ret != 1)
                        {
                            msgInfo = ErrorMsg.E2001("购物车操作", "商品数量修改失败！", "");
                            return false;
                        }
                    }
                    else
                    {
                        // Deletion is delegated to OrderProc_DB_SMG, and its message is passed
                        // back unchanged.
                        if (!OrderProc_DB_SMG.Delete_ORDER_CART_Goods(smg_hyid, paramInfo.ddly, int.Parse(paramInfo.storeCode), paramInfo.goodsGuid, out msgInfo))
                        {
                            return false;
                        }
                    }
                    ret_b = true;
                }

            }
            catch (Exception exp)
            {
                // Exceptions become an E1002 message and return false.
                msgInfo = ErrorMsg.E1002("购物车操作", "", exp, "");
                return ret_b;
            }

            return ret_b;
        }

        /// <summary>
        /// Sets SELBJ on this member's cart rows for one store and source. A GUID list limits the
        /// change to those rows, and a null or empty list changes every row in that cart.
        /// </summary>
        public static bool UpdateSelbjToShopCart(string smg_hyid, P_UpdateShopCartGoodsSelect paramInfo, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            StringBuilder strSql = new StringBuilder();
            DataTable dt = new DataTable();
            object obj = null;
            try
            {

                strSql.Length = 0;
                strSql.AppendLine("update ORDER_CART set SELBJ= :SELBJ");
                //2019-06-14 当前设计原则购物车中的商品不会跨店铺，但正式单是可以的所以此处需要增加限制
                strSql.AppendLine(" where HYID = :HYID" + 
                    " AND FDBH = :FDBH AND DDLY = :DDLY");
                // Builds a parenthesised, comma-separated IN list from the GUIDs, each passed
                // through StringToSql. Example: three GUIDs give "(" + g1 + "," + g2 + "," + g3 +
                // ")", and one GUID gives "(" + g1 + ")".
                if (paramInfo.goodsGuidList != null && paramInfo.goodsGuidList.Count > 0)
                {
                    string ids = "";
                    if (paramInfo.goodsGuidList.Count == 1)
                    {
                        ids = "(" + CommonUtils.StringToSql(paramInfo.goodsGuidList[0]) + ")";
                    }
                    else
                    {
                        for (int i = 0; i <= paramInfo.goodsGuidList.Count - 1; i++)
                        {
                            if (i == 0)
                            {
                                ids = "(" + CommonUtils.StringToSql(paramInfo.goodsGuidList[i]);
                            }
                            else if (i == paramInfo.goodsGuidList.Count - 1)
                            {
                                ids = ids + "," + CommonUtils.StringToSql(paramInfo.goodsGuidList[i]) + ")";
                            }
                            else
                            {
                                ids = ids + "," + CommonUtils.StringToSql(paramInfo.goodsGuidList[i]);
                            }
                        }
                    }
                    strSql.AppendLine(" AND GOODGUID in " + ids);
                }
                obj = new
                {
                    SELBJ = paramInfo.selectStatus,
                    HYID = smg_hyid,
                    FDBH = paramInfo.storeId,
                    DDLY = paramInfo.ddly
                };

                int num = DbHelper.InsertOrUpdateSqlWithTran(strSql.ToString(), obj);
                // Zero updated rows counts as failure, for example when none of the GUIDs are in
                // this cart or the cart is empty.
                if (num <= 0)
                {
                    msgInfo = ErrorMsg.E2001("购物车操作", "商品选择状态修改失败！", "");
                    return false;
                }
            }
            catch (Exception exp)
            {
                msgInfo = ErrorMsg.E1002("更新购物车商品选择状态操作", "", exp, "");
                return false;
            }
            return true;
        }

        #region 获取订单商品列表

        /// <summary>
        /// 获取订单商品列表
        /// </summary>
        public static List<Goods> GetShopCartGoodsList_SMG(string SMG_hyid, string ddly, int storeId, out MsgInfo msgInfo,int selbj = 1)
        {
            // Returns null rather than an empty list on a validation failure, a query exception or
            // an empty cart. Callers must check for null.
            List<Goods> goodList = null;
            msgInfo = null;
            if (string.IsNullOrEmpty(SMG_hyid))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E3001();
                return goodList;
            }

            if (string.IsNullOrEmpty(ddly))
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1001("订单来源", "");
                return goodList;
            }

            if (storeId <= 0)
            {
                msgInfo = CommonService.PubData.ErrorMsg.E1001("分店号", "");
                return goodList;
            }
            msgInfo = null;

            StringBuilder strSql = new StringBuilder();
            object obj = new object();


            try
            {
                strSql.Length = 0;
                // Each cart row is joined to the goods master SPXX, to GTSP on the same goods and
                // department, and to the department table BM. A cart row with no matching GTSP
                // entry for its department is left out. ZKJE is the back discount HTZKJE plus the
                // front discount QTZK.
                strSql.Append(" SELECT C.TCKT_INX,C.INX,C.FDBH,A.SP_ID,"+ DbUtils.GetNvl("NVL(C.LSDJ, 0)") + " LSDJ,"+ DbUtils.GetNvl("NVL(C.XSSL, 0)") + " XSSL,C.XSJE, ");
                strSql.Append(" " + DbUtils.GetNvl(" NVL(C.HTZKJE,0)") + " HTZK,C.BARCODE INPUTCODE,C.DEPTID,C.SELBJ, " + DbUtils.GetNvl("NVL(C.QTZK, 0)") + " QTZK," + DbUtils.GetNvl("NVL(C.HTZKJE,0)+NVL(C.QTZK,0)") + " ZKJE,C.GOODGUID,");
                strSql.Append(" A.SPTYPE,A.BARCODE,A.SPCODE,A.NAME,A.SZSPBJ,A.FKCXSBJ,A.FKCXSSJ,");
                strSql.Append(" B.BMDM,B.DEPT_NAME");
                strSql.Append(" FROM SPXX A,ORDER_CART C,GTSP G ,BM B WHERE A.SP_ID = C.SP_ID");
                // The default selbj of 1 returns only selected rows, and any other value returns
                // the whole cart.
                if(selbj == 1)
                {
                    strSql.Append(" AND C.SELBJ=1");
                }
                strSql.Append(" AND A.SP_ID = G.SP_ID AND G.DEPTID=B.DEPTID AND G.DEPTID = C.DEPTID ");
                strSql.Append(" AND C.FDBH =:FDBH AND C.DDLY =:DDLY AND C.HYID =:HYID");
                // Sorting by ticket number keeps rows of the same ticket together, but the order
                // of lines within a ticket is not fixed.
                strSql.Append(" order by C.tckt_inx ");

                obj = new
                {
                    FDBH = storeId,
                    DDLY = ddly,
                    HYID = SMG_hyid
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    goodList = new List<CommonService.PubData.Goods>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CommonService.PubData.Goods goods = new CommonService.PubData.Goods();
                        goods.SubTicktInx = DbUtils.GetInt(dt.Rows[i]["TCKT_INX"]);
                        goods.SubGoodsInx = DbUtils.GetInt(dt.Rows[i]["INX"]);
                        goods.Id = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);
                        // BarCode comes from the goods master, while InputCode is the code stored
                        // in the cart row.
                        goods.BarCode = DbUtils.GetString(dt.Rows[i]["BARCODE"]);
                        goods.Price = DbUtils.GetMoney(dt.Rows[i]["LSDJ"]);
                        goods.SaleCount = DbUtils.GetDouble(dt.Rows[i]["XSSL"]);
                        goods.SaleMoney = DbUtils.GetMoney(dt.Rows[i]["XSJE"]);
                        goods.Discount = DbUtils.GetMoney(dt.Rows[i]["ZKJE"]);
                        goods.GoodsGuid = DbUtils.GetString(dt.Rows[i]["GOODGUID"]);
                        goods.InputCode = DbUtils.GetString(dt.Rows[i]["INPUTCODE"]);
                        goods.SelectStatus = DbUtils.GetInt(dt.Rows[i]["SELBJ"]);
                        goods.Name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        goods.Code = DbUtils.GetString(dt.Rows[i]["SPCODE"]);
                        goods.BackDiscount = DbUtils.GetMoney(dt.Rows[i]["HTZK"]);
                        goods.FrontDiscount = DbUtils.GetMoney(dt.Rows[i]["QTZK"]);
                        goods.BulkSpType = DbUtils.GetInt(dt.Rows[i]["SZSPBJ"]);
                        goods.GoodsType = DbUtils.GetInt(dt.Rows[i]["SPTYPE"]);
                        goods.CtrlNegSell = DbUtils.GetInt(dt.Rows[i]["FKCXSBJ"]);
                        goods.NegSell = DbUtils.GetInt(dt.Rows[i]["FKCXSSJ"]);
                        goods.DeptId = DbUtils.GetInt(dt.Rows[i]["DEPTID"]);
                        goods.DeptCode = DbUtils.GetString(dt.Rows[i]["BMDM"]);
                        goods.DeptName = DbUtils.GetString(dt.Rows[i]["DEPT_NAME"]);
                        goodList.Add(goods);
                    }
                }
                else
                {
                    // An empty cart returns null while msgInfo stays null, because the message
                    // built here is not assigned. Callers can tell an empty cart from an error
                    // only by whether msgInfo is set.
                    ErrorMsg.E2001("查询购物车商品", "未找到购物车的商品!", "");
                    return goodList;
                }
            }
            catch (Exception e)
            {
                LogHelper.Info(MethodBase.GetCurrentMethod().Name, "购物车商品查找异常", e.Message, "");
                msgInfo = ErrorMsg.E2001("查询购物车商品", "购物车商品查找异常!", "");
                return goodList;
            }
            return goodList;
        }
        #endregion 获取订单商品列表
        

        #region 获取该店铺内收银部门信息
        /// <summary>
        /// Finds the store's cashier department through B2C_MDDY to its counter in VELLAVAN, then
        /// VELLAVAN.CSMCDM to BM. The first row found wins. The ref values are left unchanged when
        /// no row matches or the query throws, so callers must preset defaults.
        /// </summary>
        public static void GetCSMCDM(string storeCode, ref string strCSMCName, ref string strCSMCDM, ref int deptid)
        {
            StringBuilder strSql = new StringBuilder();
            object obj = new object();
            try
            {
                strSql.Length = 0;
                strSql.Append(" SELECT B.BMDM,B.DEPT_NAME,B.DEPTID FROM VELLAVAN A,BM B,B2C_MDDY C");
                strSql.Append(" WHERE C.SKTNO =A.SKTNO AND  A.CSMCDM=B.DEPTID  AND C.MDID=:MDID ");
                obj = new
                {
                    MDID = storeCode
                };
                DataTable dt = DbHelper.SelectAll(strSql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    strCSMCDM = DbUtils.GetString(dt.Rows[0]["BMDM"]);
                    strCSMCName = DbUtils.GetString(dt.Rows[0]["DEPT_NAME"]);
                    deptid = DbUtils.GetInt(dt.Rows[0]["DEPTID"]);
                }
            }
            catch (Exception e)
            {
                LogHelper.Info(MethodBase.GetCurrentMethod().Name, "csmcdm查找异常", e.Message, "");
            }
        }
        #endregion

        #region 下单：更新POS_ORDER订单和ORDER_ITEM商品备注，清空ORDER_CART表

        /// <summary>
        /// 生成订单
        /// </summary>
        public static bool MakeOrderConfirm(string SMG_hyid,P_ConfirmOrderCreateInfo req, out CommonService.PubData.MsgInfo msgInfo)
        {
            msgInfo = null;
            bool retB = false;
            StringBuilder strSql = new StringBuilder();
            DataTable dt = new DataTable();
            object obj = null;
            // Every statement below goes through this one provider so that they all share the
            // transaction.
            IDataProvider dataProvider = DbHelper.PosProvider();
            try
            {
                //订单的总配送费由中台在创建订单确认接口进行更新
                int deliveryStatus = 0;
                // Delivery types 0 and 1 set DELIVERYSTATUS to 1, and every other type sets it to
                // 0.
                if (req.deliveryType == 0 || req.deliveryType == 1)
                {
                    deliveryStatus = 1;
                }

                DbHelper.BeginTransaction(dataProvider);


                //保存商品备注
                if (req.goodsNotesList != null)
                {
                    // Each note updates the ORDER_ITEM row with that GUID in this order. The SKTNO
                    // and JLBH values in the parameter object are not referenced by this SQL.
                    foreach (GoodsNotes goodsNotes in req.goodsNotesList)
                    {
                        strSql.Length = 0;
                        strSql.Append(" update ORDER_ITEM set BZ=:BZ");
                        strSql.Append(" WHERE GUID = :GOODGUID");
                        strSql.Append(" AND ORDERNO=:ORDERNO");

                        obj = new
                        {
                            BZ = goodsNotes.goodsNotes,
                            ORDERNO=req.orderNo,
                            GOODGUID = goodsNotes.goodsGuid,
                            SKTNO = req.sktno,
                            JLBH = req.jlbh
                        };
                        DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), obj);
                    }
                }

                //修改订单表
                strSql.Length = 0;
                // Confirming moves the order to STATUS 5 and records the pickup shop.
                strSql.Append(" update POS_ORDER set STATUS=:STATUS,ZTDID=:ZTDID");
                // BZ is updated only when a remark was sent, so an empty remark keeps the stored
                // one.
                if (!string.IsNullOrEmpty(req.remark))
                {
                    strSql.Append(",BZ=:BZ");
                }
                strSql.Append(",DELIVERYTYPE=:DELIVERYTYPE");
                // Delivery types -1 and -2 also reset the delivery fee DDYF to 0.
                if(req.deliveryType == -1 || req.deliveryType == -2)
                {
                    strSql.Append(",DDYF=0");
                }
                strSql.Append(",DELIVERYSTATUS=:DELIVERYSTATUS");
                strSql.Append(" WHERE ORDERNO=:ORDERNO");
                obj = new
                {
                    STATUS = 5,
                    ZTDID = req.selfShopId,
                    ORDERNO= req.orderNo,
                    SKTNO = req.sktno,
                    JLBH = req.jlbh,
                    BZ = req.remark,
                    DELIVERYTYPE = req.deliveryType,
                    REMARK = req.remark,
                    DELIVERYSTATUS = deliveryStatus
                };
                DbHelper.InsertOrUpdateSql(dataProvider, strSql.ToString(), obj);

                //清空购物车
                strSql.Length = 0;
                // Only selected cart rows (SELBJ=1) are removed, so unselected goods stay in the
                // cart.
                strSql.Append(" delete from ORDER_CART where HYID=:HYID AND FDBH=:FDBH AND DDLY=:DDLY" );
                strSql.Append(" AND SELBJ=1");
                obj = new
                {
                    HYID = SMG_hyid,
                    FDBH = req.storeCode,
                    DDLY = req.ddly
                };
                int il_DeleteCount = DbHelper.DeleteSql(dataProvider,strSql.ToString(), obj);

                // Notes, order update and cart cleanup commit together. Any exception rolls all of
                // them back and returns false.
                DbHelper.CommitTransaction(dataProvider);
            }
            catch (Exception exp)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("生成正式订单操作", "", exp, "");
                return retB;
            }


            return true;
        }

        #endregion 生成订单


        public static bool UpdateOrder_Delivery(string smg_hyid,P_UpdateOrderDeliveryInfo paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool retB = false;

            IDataProvider dataProvider = DbHelper.PosProvider();
            try
            {
                // The existing delivery records are deleted and rewritten inside one transaction,
                // so a failed save also restores the deleted records.
                DbHelper.BeginTransaction(dataProvider);

                //强制删除派送信息记录和子表记录
                OrderProc_DB_SMG.Delete_Order_Delivery(dataProvider,smg_hyid, paramInfo.ddly, paramInfo.storeCode,paramInfo.orderNo,out msgInfo);

                // Without a delivery GUID, the save receives the whole request. With one, it
                // receives the individual fields, and jlbh is parsed as a long, which throws into
                // the catch and rolls back when the text is not numeric.
                if (string.IsNullOrEmpty(paramInfo.deliveryInfo.deliveryGUID))
                {
                     retB = OrderProc_DB_SMG.Save_Order_Delivery(dataProvider, paramInfo, out msgInfo);
                }
                else
                {
                    retB = OrderProc_DB_SMG.Save_Order_Delivery(dataProvider, smg_hyid, paramInfo.storeCode,paramInfo.orderNo,paramInfo.sktno,long.Parse(paramInfo.jlbh), paramInfo.deliveryInfo.deliveryGUID,paramInfo.deliveryInfo.deliveryType,paramInfo.deliveryInfo.remark, out msgInfo);
                }
                // A false save rolls back the delete as well and passes the save's message
                // through.
                if (!retB)
                {
                    DbHelper.RollBackTransaction(dataProvider);
                    return retB;
                }
                DbHelper.CommitTransaction(dataProvider);
             
            }
            catch (Exception exp)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("更新订单配送信息操作", "", exp, "");
                return retB;
            }


            return retB;
        }

    }
}
