/*
 * Creates point-of-sale orders and adds goods lines to them. GetJLBH finds the next JLBH for a
 * cash desk by taking the largest next value across several sales tables. GetOrderNo builds an
 * order number from configuration, a database sequence and the clock. CreatOrder resolves the desk
 * and the operator, takes a number from GetOrderNo and saves the POS_ORDER header. AddOrderGoods
 * only works on an order that already exists in an allowed status, so it must follow CreatOrder;
 * it then prices a line, applies discounts and stock checks, and writes the line and its discount
 * rows in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Configuration;
using System.ServiceModel.Security;

using CommonService.PubData;
using CommonService.CrmData;
using PaymentService;
using CommonService;
using CommonService.Utils;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using OrderService.Proc;
using OrderService.Data;
using System.Net.Sockets;
using DataProvider;

namespace OrderService.Order
{
    public partial class OrderProc
    {
        #region  订单表、订单明细表
        /// <summary>
        /// Queries POS_ORDER, either VELLAVAN or SKTPOS_ORDER, then XSJL and SKTXSJL for the given
        /// desk, and returns the largest value found. A query that throws is only logged and counts
        /// as 0, so it cannot lower the result. If every query fails, the result is 0. Example:
        /// POS_ORDER max 41 gives 42, XSJL max 57 gives 58, empty SKTXSJL gives 1 and VELLAVAN
        /// MAXJLBH 50 gives 50, so the result is 58. storeId plays no part in the result.
        /// </summary>
        public static long GetJLBH(string sktno, int storeId)
        {
            long jlbh = 0;
            long jlbh_pos_order = 0;
            long jlbh_xsjl = 0;
            long jlbh_sktxsjl = 0;
            long jlbh_vellavan = 0;

            StringBuilder sbSql = new StringBuilder();
            object objParams = new object();
            string projectCode = "";
            try
            {
                sbSql.Length = 0;
                // The NVL(MAX(JLBH),0)+1 expression makes a desk with no rows yield 1 instead of
                // null, so each table reports its next value rather than its current maximum.
                sbSql.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sbSql.Append(" from POS_ORDER where SKTNO =:SKTNO");
                // Only the POS_ORDER query filters by status: rows with STATUS 4 are left out of
                // its maximum.
                sbSql.Append(" and STATUS <> :STATUS");
                objParams = new
                {
                    SKTNO = sktno,
                    STATUS = 4
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), objParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    jlbh_pos_order = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so jlbh_pos_order stays 0 and the Math.Max below
                // leaves jlbh unchanged.
                LogHelper.Info("", "GetPOS_ORDER", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbh_pos_order, jlbh);

            // The project code for this desk, looked up under key "105", decides which second
            // source is read below.
            projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(sktno, "105");

            // For the dlys project the stored MAXJLBH is read from VELLAVAN as is, without +1.
            // Other projects read SKTPOS_ORDER max+1. Both branches write jlbh_vellavan, so only
            // one of the two tables takes part.
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.dlys.ToString()))
            {
                //大型一体化项目  直接获取SKT最大的JLBH
                try
                {
                    sbSql.Length = 0;
                    sbSql.Append("select MAXJLBH ");
                    sbSql.Append(" from VELLAVAN where SKTNO =:SKTNO");
                    objParams = new
                    {
                        SKTNO = sktno
                    };
                    DataTable dt = DbHelper.SelectAll(sbSql.ToString(), objParams);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        jlbh_vellavan = DbUtils.GetInt64(dt.Rows[0]["MAXJLBH"]);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("", "GetSKTPOS_ORDER", ex.Message ?? "", "");
                }
            }
            else
            {
                try
                {
                    sbSql.Length = 0;
                    sbSql.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                    sbSql.Append(" from SKTPOS_ORDER where SKTNO =:SKTNO");
                    objParams = new
                    {
                        SKTNO = sktno,
                    };
                    DataTable dt = DbHelper.SelectAll(sbSql.ToString(), objParams);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        jlbh_vellavan = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Info("", "GetSKTPOS_ORDER", ex.Message ?? "", "");
                }
            }
            // Taking the maximum after each source keeps the result monotonic. Whichever table
            // holds the highest JLBH for the desk decides the value, whatever the order of the
            // queries.
            jlbh = Math.Max(jlbh_vellavan, jlbh);

            try
            {
                jlbh = Math.Max(jlbh_pos_order, jlbh);

                sbSql.Length = 0;
                sbSql.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sbSql.Append(" from XSJL where SKTNO =:SKTNO");
                objParams = new
                {
                    SKTNO = sktno,
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), objParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    jlbh_xsjl = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetXSJL", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbh_xsjl, jlbh);

            try
            {
                sbSql.Length = 0;
                sbSql.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sbSql.Append(" from SKTXSJL where SKTNO =:SKTNO");
                objParams = new
                {
                    SKTNO = sktno,
                };
                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), objParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    jlbh_sktxsjl = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetSKTXSJL", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbh_sktxsjl, jlbh);

            // No row is reserved or written here. Two callers running at the same time for the
            // same desk can receive the same value.
            return jlbh;
        }

        private static int GetJLBH_BHZT(string storeId)
        {
            return 0;
        }

        /// <summary>
        /// 生成订单号
        /// </summary>
        public static string GetOrderNo(string storeId, string sktno, out MsgInfo msgInfo)
        {
            string ret = "";
            string seq = "";
            msgInfo = null;
            VELLAVAN vellavan;
            // The msgInfo set by this lookup is overwritten below when no desk configuration is
            // found.
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(sktno, storeId, out vellavan, out msgInfo);

            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return "";
            }

            try
            {
                // Only "Y", in any letter case, counts as offline. A missing setting or any other
                // value means online.
                string isOffline = System.Configuration.ConfigurationManager.AppSettings["isOffline"];

                if (string.IsNullOrEmpty(isOffline) || isOffline.ToUpper() != "Y")
                {
                    // A sequence value is fetched only when online. Offline, or when the sequence
                    // comes back empty, seq stays empty and control falls to the clock-based
                    // formats below.
                    seq = CommonUtils.GetNextval(storeId);
                }
                if (!string.IsNullOrEmpty(seq))
                {
                    if (vellavan.projectCode != ProjectCode.TT.ToString())
                    {
                        // Projects other than TT keep only the last six characters of the
                        // sequence. For example, "12345678" becomes "345678", so the padded field
                        // below is always six characters wide.
                        if (seq.Length > 6)
                        {
                            seq = seq.Substring(seq.Length - 6);
                        }
                    }

                    if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                    {
                        ret = sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyMMdd") + "00" + seq.ToString().PadLeft(6, '0');
                    }
                    else
                    {
                        if (vellavan.projectCode == ProjectCode.TT.ToString())
                        {
                            // TT uses the raw sequence value with no trimming, padding or date.
                            ret = seq.ToString();
                        }
                        else
                        {
                            // Example: store "5" with sequence "789" gives "05" + yyMMdd + "01" +
                            // "000789", 16 characters in total. PadLeft only widens, so a longer
                            // store code makes the number longer.
                            ret = storeId.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyMMdd") + "01" + seq.ToString().PadLeft(6, '0');
                        }
                    }
                }
                else
                {
                    // Fallback when there is no sequence value. The format is chosen by the
                    // CheckVersionBig thresholds, with the BLGZ project taking the first format.
                    // In every format the leading digit(s) separate offline numbers from online
                    // ones.
                    if (CommonUtils.CheckVersionBig("1.31") || vellavan.projectCode == ProjectCode.BLGZ.ToString())
                    {
                        if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                        {
                            // With a two-character store and six-character desk, this gives
                            // 1+2+6+12 = 21 characters. The even-length step below pads it to 22.
                            ret = "0" + storeId.ToString().PadLeft(2, '0') + sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyMMddHHmmss");
                        }
                        else
                        {
                            // 1+2+6+15 = 24 characters, including milliseconds, which lowers the
                            // chance of two orders on the same desk colliding within a second.
                            ret = "1" + storeId.ToString().PadLeft(2, '0') + sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyMMddHHmmssfff");
                        }
                    }
                    else if (CommonUtils.CheckVersionBig("1.02"))
                    {
                        if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                        {
                            // This offline format has no store code: 2+6+14 = 22 characters.
                            ret = "00" + sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        else
                        {
                            // 2+2+6+17 = 27 characters, which the even-length rule pads to 28.
                            ret = "01" + storeId.ToString().PadLeft(2, '0') + sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(isOffline) && isOffline.ToUpper() == "Y")
                        {
                            // The oldest format appends CommonUtils.random_number(5) to the
                            // timestamp instead of relying on the desk number alone for
                            // uniqueness.
                            ret = "00" + sktno.ToString().PadLeft(6, '0') + DateTime.Now.ToString("yyyyMMddHHmmss") + CommonUtils.random_number(5);
                        }
                        else
                        {
                            ret = "01" + storeId.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyyyMMddHHmmssfff") + CommonUtils.random_number(5);
                        }
                    }
                    // Even length is enforced only for the clock-based formats, by prefixing "0".
                    // Sequence-based numbers are returned as built.
                    if (ret.Length % 2 == 1) //长度保证为偶数
                    {
                        ret = "0" + ret;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure gives an empty string without setting msgInfo. CreatOrder treats
                // empty as failure and supplies its own message.
                return "";
            }
            return ret;
        }

        /// <summary>
        /// 创建小票单
        /// </summary>
        public static bool CreatOrder(string SMG_hyid, OrderService.Data.OrderCommReqAndRes.P_CreatOrderInfo paramInfo, out OrderService.Data.OrderCommReqAndRes.R_CreatOrderInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            string ddh = string.Empty;
            try
            {
                VELLAVAN vellavan;

                // The desk must resolve first, because GetOrderNo below performs the same lookup
                // and would fail for an unknown desk.
                BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo);

                if (vellavan == null)
                {
                    msgInfo = ErrorMsg.E2001("收款台无效！");
                    return false;
                }

                int operator_id = -1;
                Person person;
                // The operator is looked up with mode "1" and id 0. Its PersonId is stored on the
                // header; if the operator does not resolve, no order is created.
                if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.operatorCode, 0, "1", out person, out msgInfo) && person != null)
                {
                    operator_id = person.PersonId;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("人员信息查找失败！");
                    LogHelper.Info("", "CreatOrder", msgInfo.msg ?? "", "");
                    return false;
                }

                // The msgInfo returned here is replaced by a generic message when the number is
                // empty.
                ddh = GetOrderNo(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                if (string.IsNullOrEmpty(ddh))
                {
                    msgInfo = ErrorMsg.E2001("订单号获取失败！");
                    return false;
                }

                // ddlx must be numeric, otherwise int.Parse throws and the catch below reports
                // E1002. The value "1" is mapped to OrderJYLX.TH whatever its plain cast would
                // give.
                OrderJYLX orderLx = (OrderJYLX)int.Parse(paramInfo.ddlx);
                if (paramInfo.ddlx == "1")
                {
                    orderLx = OrderJYLX.TH;
                }

                // The header is saved with status CREAT, which is one of the statuses
                // AddOrderGoods accepts. storeCode and ddly must parse as integers.
                bool ret = OrderDB.SavePOS_ORDER(
                    paramInfo.shopid,
                    paramInfo.mealsCount,
                    paramInfo.tableNo,
                    int.Parse(paramInfo.storeCode),
                    paramInfo.sktno,
                    ddh,
                    int.Parse(paramInfo.ddly),
                    OrderStatus.CREAT,
                    orderLx,
                    paramInfo.orderFunction,
                    operator_id,
                    SMG_hyid,
                    paramInfo.oldOrderNo,
                    paramInfo.returnReason,
                    out msgInfo, paramInfo.oldVellavanNo,
                    paramInfo.oldjlbh,
                    paramInfo.xshth,
                    paramInfo.parentOrderno,
                    paramInfo.bulkOrderSign
                );
                if (!ret)
                {
                    return false;
                }
                // resData is filled only after a successful save. Its orderNo is the key that
                // later AddOrderGoods calls pass back.
                resData = new OrderService.Data.OrderCommReqAndRes.R_CreatOrderInfo();
                resData.orderNo = ddh;
                resData.orderFunction = paramInfo.orderFunction;
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("CreatOrder", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 入库商品输入
        /// </summary>
        public static bool AddOrderGoods(string SMG_hyid, OrderService.Data.OrderCommReqAndRes.P_AddGoodsInfo paramInfo, out string goodsGuid, out Goods goods, out List<OrderService.Data.OrderCommReqAndRes.PreSaleDateItem> ysDateList, out List<OrderService.Data.OrderCommReqAndRes.CXYSDInfo> cxysdList, out MsgInfo msgInfo)
        {
            bool result = false;
            goodsGuid = string.Empty;
            goods = null;
            ysDateList = null;
            string TicketTax = "";
            cxysdList = null;// 返回已提货的预售单

            // The order is read first so its status, desk and functions can gate the rest. A null
            // result keeps the msgInfo from GetOrderInfo.
            TicketInfo tOrder = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (tOrder == null) return false;
            // Lines may only be added while the order is CREAT, SAVE, TEMPHOLD or RECEIPT.
            if (tOrder.Status != (int)OrderStatus.CREAT && tOrder.Status != (int)OrderStatus.SAVE && tOrder.Status != (int)OrderStatus.TEMPHOLD && tOrder.Status != (int)OrderStatus.RECEIPT)
            {
                msgInfo = ErrorMsg.E2001("订单状态不允许此操作！");
                return false;
            }

            // When the caller sends no desk, the order's own desk is used for every later lookup.
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                paramInfo.sktno = tOrder.VellavanNo;
            }

            VELLAVAN vellavan;
            BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out vellavan, out msgInfo);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }

            // On tax-free desks with ddlx "0", the order must already have certificate data with a
            // phone number and a leaveType of 0 or more.
            if (vellavan.permit_freetax == 1 && paramInfo.ddlx == "0")
            {
                OrderIdentityInfo identityNode = TaxOrderDB.GetOrderCertificateInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
                if (string.IsNullOrEmpty(identityNode.phone) || identityNode.leaveType < 0) //手机号或者行程为空
                {
                    msgInfo = ErrorMsg.E2001("顾客行程信息或者手机号有错误，请重新查询身份证！");
                    return false;
                }
            }

            Person person = null;
            int mandataryId = -1;
            int personShopId = -1;
            string projectCode = BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.sktno, "105");
            LogHelper.Info(paramInfo.orderNo, "AddGoods", "vellavan.projectCode=" + vellavan.projectCode + ",PROJECTCODE = " + projectCode, "");

            int isAddGoodsByStore = 0;
            // Config S1500001125 is read for store "-1". Its first entry, parsed as an integer,
            // decides whether a salesperson is required before the goods lookup.
            List<CommonService.Utils.Common.ConfigData.ConfigInfo> configNodes = BaseService.Common.ConfigProc.GetConfig("-1", out msgInfo, SaleParam.S1500001125);
            if (configNodes != null)
            {
                isAddGoodsByStore = int.Parse(configNodes[0].value);
            }

            // When required, the salesperson must resolve in mode "2". Their dept id and shop id
            // feed CheckGoodsBMOrCSMCDM, and the person is passed to the goods lookup.
            if (isAddGoodsByStore == 1 || (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(ProjectCode.dlys.ToString())||projectCode.Equals(ProjectCode.JxxmAi.ToString()))))
            {
                if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personId, "2", out person, out msgInfo) && person != null)
                {
                    mandataryId = person.PersonDeptId;
                    personShopId = person.ShopID;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                    LogHelper.Info("", "AddGoods", msgInfo.msg ?? "", "");
                    return false;
                }
            }

            // Starts as 0 and becomes TH only for orders with Jylx 1. It steers the goods lookup
            // and gates the minimum-price check further down.
            OrderJYLX orderJYLX = 0;
            if (tOrder.Jylx == 1)
            {
                orderJYLX = OrderJYLX.TH;
            }

            // A goodsGuid means the line already exists, so it is re-read from the order.
            // Otherwise the goods are resolved from barcode or goodsId.
            if (!string.IsNullOrEmpty(paramInfo.goodsGuid))//已扫描过的商品
            {
                //从订单中获取商品信息
                goods = OrderDB.GetOrderGoods(int.Parse(paramInfo.storeCode), paramInfo.orderNo, paramInfo.sktno, paramInfo.goodsGuid, out msgInfo, 0, 1, false, paramInfo.machineType);
            }
            else
            {
                //从08中获取商品信息
                goods = GoodsService.Bussiness.GoodsProc.GetGoodsInfo(int.Parse(paramInfo.storeCode), orderJYLX, paramInfo.barcode, paramInfo.orderNo, paramInfo.sktno, out msgInfo, paramInfo.giftGoods, paramInfo.goodsId, paramInfo.machineType, person);
            }

            if (goods == null) return false;

            goods.Ckdd = paramInfo.ckdd;
            goods.Yd_bj = paramInfo.ydbj;
            goods.Spjx = paramInfo.machineType;

            // Bulk (weighed) goods keep the quantity from the lookup. Other goods take
            // paramInfo.count, which must parse as a double.
            if (goods.BulkSpType == 0) //不是散称商品才取这个数量
            {
                goods.SaleCount = double.Parse(paramInfo.count);
            }

            // GoodsType 4 lines are limited to a quantity of at most 1.
            if (goods.GoodsType == 4 && goods.SaleCount > 1)
            {
                msgInfo = ErrorMsg.E2001("黄金商品,不允许修改数量！");
                return false;
            }

            goods.InputCode = paramInfo.barcode;
            goods.GoodsGuid = paramInfo.goodsGuid;
            goods.Stamp = paramInfo.stamp;
            goods.TasteId = paramInfo.tasteId;
            goods.Remark = paramInfo.desc;

            //单价
            if (!string.IsNullOrEmpty(paramInfo.goodsGuid))//已扫描过的商品
            {
                // An existing line with PromotionGoodsbj "3" is treated as a gift, which keeps it
                // out of the discount step below.
                if (goods.PromotionGoodsbj == "3")
                {
                    paramInfo.giftGoods = 1;
                }
            }
            else
            {
                // New lines always resolve the salesperson here, even if it was done above. Their
                // id and code go on the line, and their shop fills in when the goods have none.
                if (BaseService.Common.PersonProc.GetPerson(paramInfo.storeCode, paramInfo.sktno, paramInfo.personCode, paramInfo.personId, "2", out person, out msgInfo) && person != null)
                {
                    mandataryId = person.PersonDeptId;
                    personShopId = person.ShopID;
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("营业员信息查找失败！");
                    LogHelper.Info("", "AddGoods", msgInfo.msg ?? "", "");
                    return false;
                }

                if (person != null)
                {
                    goods.PersonId = person.PersonId;
                    goods.PersonCode = person.PersonCode;
                    //商品没有柜组时取营业员所属柜组
                    if (goods.ShopId <= 0 && person.ShopID > 0)
                    {
                        goods.ShopId = person.ShopID;
                    }
                }

                // Only ZSSHang passes the salesperson's dept code to the check, which is what lets
                // that project validate by department code.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.ZSSHang.ToString()))
                {
                    if (!GoodsService.Bussiness.GoodsProc.CheckGoodsBMOrCSMCDM(int.Parse(paramInfo.storeCode), goods, mandataryId, personShopId, vellavan, out msgInfo, person.PersonDeptCode))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GoodsService.Bussiness.GoodsProc.CheckGoodsBMOrCSMCDM(int.Parse(paramInfo.storeCode), goods, mandataryId, personShopId, vellavan, out msgInfo))
                    {
                        return false;
                    }

                }
            }

            // The current lines are loaded so that CheckStock can count quantities already on the
            // order.
            tOrder.GoodsList = OrderDB.GetOrderGoodsList(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo, 0, 1, false, -1);

            // HNJYS orders with OrderFunction 1 skip the stock check, as does any request with
            // count "0".
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.HNJYS.ToString()) && tOrder.OrderFunction == 1)
            {
            }
            else
            {
                if (paramInfo.count != "0")
                {
                    if (!OrderCommProc.CheckStock(paramInfo.count, paramInfo.goodsGuid, goods, tOrder, out msgInfo)) return false;
                }
            }

            // A positive caller price overrides the lookup price for any GoodsType other than 0.
            // For type 4 the foreign price plus processing fee goes through ProcSL and
            // CurrencyRate: if ProcSL gives 1200 and the rate is 0.5, Price becomes 600.
            // goodsPrice is rewritten so the frontPrice override below keeps the converted value.
            if (goods.GoodsType != 0 && CommonUtils.StringToMoney(paramInfo.goodsPrice) > 0)
            {
                if (goods.GoodsType == 4)
                {
                    goods.Price_WB = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                    goods.Price = ProcSL(vellavan.slfs_Gold, goods.Price_WB + goods.ProcessingFee_WB);
                    goods.Price = CommonUtils.RoundMoney(goods.Price * goods.CurrencyRate);
                    paramInfo.goodsPrice = CommonUtils.MoneyToString(goods.Price);
                }
                else
                {
                    goods.Price = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                }
            }

            //赠品允许修改价格
            if (vellavan.projectCode == ProjectCode.JYJM.ToString())
            {
                if (goods.GoodsType == 0 && !string.IsNullOrEmpty(paramInfo.goodsPrice) && paramInfo.giftGoods == 1)
                {
                    goods.Price = CommonUtils.StringToMoney(paramInfo.goodsPrice);
                }
            }

            // frontPrice applies the caller's price unconditionally, after every rule above.
            if (paramInfo.frontPrice)
            {
                goods.Price = CommonUtils.StringToMoney(paramInfo.goodsPrice);
            }

            // The line total must stay below int.MaxValue (2147483647). For example, price 100000
            // × count 30000 = 3,000,000,000 is rejected.
            if (goods.Price * goods.SaleCount >= int.MaxValue)
            {
                msgInfo = ErrorMsg.E2001("商品的售价过大，请修改数量、单价或拆单销售！");
                return false;
            }

            if (goods.BulkSpType == 0) //不是散称商品才取这个数量
            {
                // For bulk goods, SaleMoney keeps the amount from the lookup instead of being
                // recomputed.
                goods.SaleMoney = CommonUtils.RoundMoney(goods.Price * goods.SaleCount);
            }

            // The order is re-read to get OrderFunction, desk, store and tour-guide data for the
            // discount engines.
            TicketInfo order = OrderDB.GetOrderInfo(int.Parse(paramInfo.storeCode), paramInfo.orderNo, out msgInfo);
            if (order == null) return false;

            //member
            VipCard member = null;
            // Orders whose ddly passes CheckXCX take the member card id from SMG_hyid, which must
            // be numeric. Other orders use the member attached to the order.
            if (OrderCommProc.CheckXCX(paramInfo.ddly))
            {
                member = new VipCard()
                {
                    cardId = int.Parse(SMG_hyid)
                };
            }
            else
            {
                member = OrderDB.GetOrderMember(int.Parse(paramInfo.storeCode), paramInfo.orderNo);
            }

            // Discounts run only for a non-zero count, a non-gift line and a non-zero price, and
            // not on orders with OrderFunction 1.
            if (paramInfo.count != "0" && paramInfo.giftGoods == 0 && goods.Price != 0)
            {
                if (order.OrderFunction != 1)//选择预售单时 第一次并不折扣
                {
                    // The list holds the same goods object, so whatever the promotion procedures
                    // set on its items can be read back from goods.
                    goods.CrmInx = 0;//是否已匹配
                    List<Goods> discCalculateGoodsList = new List<Goods>();
                    discCalculateGoodsList.Add(goods);

                    // Unless ZTCX is "Y", the store-side engines run. gangzhou and jiameng use
                    // only ProcessVipProc_SZSL. Others run back discount, then VIP (skipped when
                    // NOCRM is "Y" or the order is NOCRMSale), then ProcessDiscountByDiscount, in
                    // that order.
                    string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
                    if (string.IsNullOrEmpty(ZTCX) || ZTCX.ToUpper() != "Y")
                    {
                        if (BaseService.Common.VELLAVANProc.GetProjectCode(order.VellavanNo, "105") == ProjectCode.gangzhou.ToString()
                            || BaseService.Common.VELLAVANProc.GetProjectCode(order.VellavanNo, "105") == ProjectCode.jiameng.ToString())
                        {
                            //执行会员优惠
                            PromotionService.Proc.VipDiscount.Proc.ProcessVipProc_SZSL.ProcessVip(int.Parse(order.StoreCode), order.VellavanNo, member, discCalculateGoodsList);
                        }
                        else
                        {
                            //后台返券
                            PromotionService.Proc.BackDiscount.BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(int.Parse(paramInfo.storeCode), goods, 0);

                            //执行会员优惠
                            string noCrm = ConfigurationManager.AppSettings["NOCRM"];
                            if ((string.IsNullOrEmpty(noCrm) || noCrm.ToUpper() != "Y") && order.OrderFunction != (int)OrderFunction.NOCRMSale)
                            {
                                PromotionService.Proc.VipDiscount.Proc.ProcessVipProc.ProcessVip(int.Parse(paramInfo.storeCode), paramInfo.sktno, member, discCalculateGoodsList);
                            }

                            PromotionService.Proc.DiscountProc.ProcessDiscountByDiscount(int.Parse(paramInfo.storeCode), goods);
                        }
                    }
                    else
                    {
                        List<TicketPayItem> ticketPayItemList = new List<TicketPayItem>();

                        // Presale orders are sent to the platform engine with status "1"; all
                        // others are sent with "0". The payment list is left empty.
                        string salestatus = "0";

                        if (order.OrderFunction == (int)OrderFunction.Presale)
                        {
                            salestatus = "1";
                        }

                        //根据参数处理自有VIP折扣之后处理促销折扣
                        string SelfVIPZKandCXZT = ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
                        // When SelfVIPZKandCXZT is "Y", the VIP discount runs before the platform
                        // promotions. MemberDiscount is the rounded DiscountOne × SaleCount, for
                        // example 150 × 2 = 300.
                        if (!string.IsNullOrEmpty(SelfVIPZKandCXZT) && SelfVIPZKandCXZT.ToUpper() == "Y")
                        {
                            PromotionService.Proc.VipDiscount.Proc.ProcessVipProc.ProcessVip(int.Parse(paramInfo.storeCode), paramInfo.sktno, member, discCalculateGoodsList);
                            foreach (Goods item in discCalculateGoodsList)
                            {
                                item.MemberDiscount = CommonUtils.RoundMoney(item.vipbill.DiscountOne * item.SaleCount); //会员优惠金额
                            }
                        }

                        List<PlatformService.Data.PlatformDiscountData.CXYSD_JZRQItem> pCXYSD_JZRQItemList = null;
                        List<PlatformService.Data.PlatformDiscountData.CXYSDExtInfo> pCXYSDExtInfoList = null;
                        bool selected = false;
                        List<PlatformService.Data.PlatformDiscountData.GoodBuyInfo> goodBuyInfo = null;
                        List<PlatformService.Data.PlatformDiscountData.CxReqGoodGift> goodGiftInfo = null;
                        string ConfigParm = null;

                        // The ref arguments come back filled with presale date items, presale
                        // extension info and whether a presale bill was selected. These drive the
                        // checks and the output lists below.
                        PromotionService.Proc.PlatformDiscountProc.ProcessDiscount(
                          int.Parse(paramInfo.storeCode),
                          paramInfo.orderNo,
                          salestatus,
                          discCalculateGoodsList,
                          ticketPayItemList,
                          member, vellavan.ztcxms,
                          ref pCXYSD_JZRQItemList,
                          ref pCXYSDExtInfoList,
                          ref selected,
                          ref goodBuyInfo,
                          ref goodGiftInfo,
                          ref ConfigParm,
                          order.TourGuideCard_CXDDH,
                          0, paramInfo.ysdbh);

                        // If a presale bill number was sent but the platform did not select it,
                        // CRM is asked. Only a successful query that returns cansale false rejects
                        // the goods; a failed query lets the line through.
                        if (!selected && !string.IsNullOrEmpty(paramInfo.ysdbh))
                        {
                            CrmService.Data.QueryExistPreSale querypresaleNode = new CrmService.Data.QueryExistPreSale();
                            querypresaleNode.storeCode = paramInfo.storeCode;
                            querypresaleNode.deptcode = goods.DeptCode;
                            if (member != null)
                            {
                                querypresaleNode.vipid = member.cardId.ToString();
                            }

                            querypresaleNode.sktno = paramInfo.sktno;
                            querypresaleNode.prom_id = paramInfo.ysdbh;
                            querypresaleNode.spcode = goods.Code;
                            CrmService.Data.R_QueryExistPreSale rQueryExistPreSaleNode = new CrmService.Data.R_QueryExistPreSale();
                            bool flag = CrmService.Query.CrmQuery.QueryExistPreSale(querypresaleNode, ref rQueryExistPreSaleNode, ref msgInfo);
                            if (flag)
                            {
                                if (!rQueryExistPreSaleNode.cansale)
                                {
                                    msgInfo = ErrorMsg.E2001("商品不在已选预售单");
                                    return false;
                                }
                            }
                        }
                        // ysDateList and cxysdList stay null unless the platform returned entries.
                        if (pCXYSD_JZRQItemList != null && pCXYSD_JZRQItemList.Count > 0)
                        {
                            ysDateList = new List<OrderService.Data.OrderCommReqAndRes.PreSaleDateItem>();
                            foreach (var item in pCXYSD_JZRQItemList)
                            {
                                OrderService.Data.OrderCommReqAndRes.PreSaleDateItem preSaleDate = new OrderService.Data.OrderCommReqAndRes.PreSaleDateItem()
                                {
                                    jlbh = item.JLBH.ToString(),
                                    jzrq = item.JZRQ
                                };
                                ysDateList.Add(preSaleDate);
                            }
                        }
                        if (pCXYSDExtInfoList != null && pCXYSDExtInfoList.Count > 0)
                        {
                            cxysdList = new List<OrderService.Data.OrderCommReqAndRes.CXYSDInfo>();
                            foreach (var item in pCXYSDExtInfoList)
                            {
                                OrderService.Data.OrderCommReqAndRes.CXYSDInfo cXYSDInfoExt = new OrderService.Data.OrderCommReqAndRes.CXYSDInfo()
                                {
                                    YSDBH = item.YSDBH,
                                    BJ_KDJ = item.BJ_KDJ,
                                    description = item.description
                                };
                                cxysdList.Add(cXYSDInfoExt);
                            }
                        }
                        // Goods with a markdown barcode need a discount bill of type 23 whose
                        // VerifyResult is 0. Otherwise the line is refused.
                        if (!string.IsNullOrEmpty(goods.Xj_Barcode))
                        {
                            bool xjflag = false;
                            if (goods.DiscountBillList != null && goods.DiscountBillList.Count > 0)
                            {
                                foreach (var item in goods.DiscountBillList)
                                {
                                    if (item.DiscountType == 23 && item.VerifyResult == 0)
                                    {
                                        xjflag = true;
                                        break;
                                    }

                                }
                            }
                            if (!xjflag)
                            {
                                msgInfo = ErrorMsg.E2001("商品的削价码无效不允许销售！");
                                return false;
                            }

                        }

                    }
                }
            }

            // Desks with permit_cy 0 load the flavor list for the given shopid.
            if (vellavan.permit_cy == 0)
            {
                if (!string.IsNullOrEmpty(paramInfo.shopid))
                {
                    goods.flavorList = GoodsService.Bussiness.GoodsFlavorProc.GetCYGoodsFlavorList(int.Parse(paramInfo.shopid), goods.Id, out msgInfo);
                }
            }

            if (!string.IsNullOrEmpty(paramInfo.goodsPrice))
            {

            }
            else
            {
                // With no caller price, GoodsType 1 goods on a desk without goodsToShopCart_DL
                // return true without saving. The caller still receives the resolved goods.
                if (goods.GoodsType == 1 && CommonUtils.StringToMoney(paramInfo.goodsPrice) == 0 && !vellavan.goodsToShopCart_DL)
                {
                    return true;
                }
            }

            // The unit price after discounts must not fall below MinPrice. Example: SaleMoney
            // 1000, Discount 300 and count 2 give 350; with MinPrice 400 the line is refused.
            if (orderJYLX == OrderJYLX.CREATE)
            {
                //额外计算 vip 折扣后 不允许出现会员压货行为（价格低于最低售价） 
                double desprice = (goods.SaleMoney - goods.Discount) / goods.SaleCount;
                if (desprice < goods.MinPrice)
                {
                    msgInfo = ErrorMsg.E2001("商品" + goods.Name + "的价格" + CommonUtils.MoneyToString((int)desprice) + "低于最低售价" + CommonUtils.MoneyToString(goods.MinPrice));
                    return false;
                }
            }

            bool saveGoodResult = false;
            // The line insert, the removal of its old discount rows and the insert of new discount
            // rows share one transaction. A commit happens only when every write succeeds.
            IDataProvider provider = DbHelper.PosProvider();
            DbHelper.BeginTransaction(provider);

            saveGoodResult = OrderDB.SaveORDER_ITEM(provider, paramInfo, goods, out msgInfo);
            if (saveGoodResult)
            {
                MsgInfo msg;
                // Old discount rows for this sub-ticket and sub-goods index are cleared so the new
                // ones replace them. The delete's own message does not affect the commit.
                OrderDB.Delete_ORDER_ITEM_DISC(provider, paramInfo.orderNo, int.Parse(paramInfo.storeCode), goods.SubTicktInx, goods.SubGoodsInx, out msg);
                // Discount rows are written only when there is a discount amount or discount bills
                // and the line total is non-zero.
                if ((goods.Discount > 0 || (goods.DiscountBillList != null && goods.DiscountBillList.Count > 0)) && goods.SaleMoney != 0)
                {
                    List<Goods> goodsList = new List<Goods>();
                    goodsList.Add(goods);
                    saveGoodResult = OrderDB.SaveORDER_ITEM_DISC(provider, paramInfo.sktno, paramInfo.orderNo, goodsList, out msgInfo);
                }
                if (saveGoodResult)
                {
                    DbHelper.CommitTransaction(provider);
                }
            }

            if (!saveGoodResult)
            {
                // Every failed write rolls back. goods is nulled so the caller does not treat the
                // line as saved.
                DbHelper.RollBackTransaction(provider);
                goods = null;
                return false;
            }

            // After the commit, tax-free desks run the tax query for non-gift lines with a
            // non-zero count. Its text is returned as tips.
            if (vellavan.permit_freetax == 1 && paramInfo.giftGoods != 1)
            {
                if (paramInfo.count != "0")
                {
                    //退税验证商品信息
                    List<Goods> goodList = new List<Goods>();
                    goodList.Add(goods);
                    QueryGoodsTax(int.Parse(paramInfo.storeCode), paramInfo.orderNo, goods, goodList, out msgInfo, out TicketTax);
                }
            }

            // A fresh MsgInfo replaces any message from earlier steps, so on success only the tax
            // tips reach the caller.
            msgInfo = new MsgInfo();
            msgInfo.tips = TicketTax;

            return true;
        }

        #endregion
    }
}
