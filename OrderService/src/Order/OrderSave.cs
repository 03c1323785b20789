/*
 * Checks, numbers and writes point-of-sale orders, sales, payments and deposit slips through
 * static methods that mostly catch database errors, log them and return false or a default value.
 * Most writers take an IDataProvider from the caller and issue no commit; UpdateJzrq alone begins,
 * commits and rolls back its own transaction. Some calls rely on earlier ones: CheckOldOrder fills
 * tickInx_old for refund items, the ProportionPaymentToGoods methods build the per-line splits
 * that the item-payment and XSJLC_SKFS writers and GetSkfs read, and SaveOrderOnline writes the
 * link that CheckOrderOnline follows. Many lookups read a primary table first and its SKT-prefixed
 * counterpart second, and a runtime project code picks column sets.
 */
using CommonService.CrmData;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Text;
using CommonService.PubData;
using OrderService.Data;
using CrmService.Query;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System.Runtime.Serialization.Json;
using BaseService.Common;
using System.Linq;
using static OrderService.Data.OrderCommReqAndRes;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;
using CommonService;

namespace OrderService.Order
{
    /// <summary>
    /// The class holds no fields. Methods share state only through the request objects they
    /// receive, mainly R_PosOrderInfo and its goods, payment, deposit and salesperson lists.
    /// Several methods change these objects in place (tickInx_old, preferentialAmount,
    /// goodsPamentDataList, code, barcode, cxdinx and the placeholder fields of yhkList). A value
    /// therefore has to be filled by one call before a later writer reads it.
    /// </summary>
    public class OrderSave
    {


        /// <summary>
        /// 若下单时带原交易，检查原交易号是否正则
        /// </summary>
        public static bool CheckOldOrder(R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Returns true only when the original order is found in pos_order or SKTpos_order and
            // every goods line matches an item row with the same order number, inx_old and sp_id.
            // msgInfo stays null on success. Each matched goods line also gets tickInx_old from
            // its row, and SaveORDER_ITEM later writes that value as TCKT_INX_OLD for refunds.
            // With an empty goodsList the loop does not run, so the header lookup alone decides
            // the result.
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            bool foundInVellavanTable = false;
            try
            {
                sb.Length = 0;
                sb.Append("select 1 from pos_order where ORDERNO =:ORDERNO");
                paramter = new
                {
                    ORDERNO = ticketInfo.oldOrderNo
                };

                // The live POS_ORDER table is searched first. The VELLAVAN-prefixed table is searched
                // only when the order is not found there.
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("select 1 from SKTpos_order where ORDERNO =:ORDERNO");
                    paramter = new
                    {
                        ORDERNO = ticketInfo.oldOrderNo
                    };
                    dt = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // foundInVellavanTable records that the order was found in the VELLAVAN-prefixed table, so the
                        // item lookup below reads the matching item table.
                        foundInVellavanTable = true;
                        result = true;
                    }
                    else
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("原交易[" + ticketInfo.oldOrderNo + "]不存在!");
                        return false;
                    }
                }

                #region 商品是否已退过

                // result is cleared at the start of each pass so that it reflects the current
                // line. The first line with no matching item returns false at once. Lines checked
                // before it already have tickInx_old set; lines after it are left untouched.
                for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                {
                    result = false;
                    sb.Length = 0;

                    sb.Append("select tckt_inx ");
                    if (foundInVellavanTable)
                        sb.Append(" from sktorder_item");
                    else
                        sb.Append(" from order_item");

                    // The three conditions pick one line of the original sale: its order number,
                    // its position inx_old and its goods id. A line whose inx_old points at a
                    // different goods id fails here, even when both the position and the goods
                    // exist in the original order.
                    sb.Append(" where ORDERNO =:ORDERNO");
                    sb.Append(" and inx = :INX");
                    sb.Append(" and sp_id = :SP_ID");
                    paramter = new
                    {
                        ORDERNO = ticketInfo.oldOrderNo,
                        INX = ticketInfo.goodsList[i].inx_old,
                        SP_ID = ticketInfo.goodsList[i].id
                    };
                    dt = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dt != null && dt.Rows.Count > 0)
                    {

                        // When several item rows match, only the first row's tckt_inx is used,
                        // converted through DbUtils.GetInt.
                        ticketInfo.goodsList[i].tickInx_old = DbUtils.GetInt(dt.Rows[0]["tckt_inx"]);
                        result = true;

                    }
                    else
                    {
                        msgInfo = CommonService.PubData.ErrorMsg.E2001("原交易商品[" + ticketInfo.goodsList[i].barcode + "] ，原商品序号[" + ticketInfo.goodsList[i].inx_old + "]不正确!");
                        return false;
                    }
                }
                

                #endregion



            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckOldOrder异常！", ex);
                // Every exception, including one from the database helper, is logged and reported
                // as an E2001 message naming the original order. The return value is whatever
                // result held when the exception was raised.
                msgInfo = CommonService.PubData.ErrorMsg.E2001("原交易[" + ticketInfo.oldOrderNo + "]检查异常!");
                return result;
            }
            return result;
        }



        /// <summary>
        /// 获取指定收款台下一个订单SEQUENCE
        /// </summary>
        public static string GetOrderNo(string storeId,
                                         string storeIdVirtual,
                                         string sktno,
                                            Int64 jlbh, out CommonService.PubData.MsgInfo msgInfo)
        {

            // In the usual case this builds a 15-character number: the two-digit store id, the
            // current clock's yyMMdd, the literal 1, then the last six digits of the sequence
            // left-padded with zeros. Example: storeId 7 and jlbh 12345678 give the sequence part
            // 345678, so the result is 07, today's yyMMdd, 1 and 345678 joined together.
            // storeIdVirtual goes to CommonUtils.GetNextval for the FENNOLOR project when a
            // sequence has to be fetched.
            string orderNo = "";
            string sequenceId = jlbh.ToString();
            msgInfo = null;
            // The project code is read before the try block. An exception from
            // VELLAVANProc.GetProjectCode therefore reaches the caller instead of producing an
            // empty order number.
            string bz = BaseService.Common.VELLAVANProc.GetProjectCode("", "105");
            try
            {
                if (string.IsNullOrEmpty(sequenceId))
                {
                    if (!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.FENNOLOR.ToString()))
                    {
                        sequenceId = CommonUtils.GetNextval(storeIdVirtual);
                    }
                    else
                    {
                        sequenceId = CommonUtils.GetNextval("");
                    }
                }

                if (!string.IsNullOrEmpty(sequenceId))
                {
                    // Only the low six digits are kept. Flow numbers such as 1000001 and 1 both
                    // become 000001 and give the same order number for the same store on the same
                    // day.
                    if (sequenceId.Length > 6)
                    {
                        sequenceId = sequenceId.Substring(sequenceId.Length - 6);
                    }
                    // PadLeft only widens: a store id of 123 stays three characters long and makes
                    // the whole number one character longer. The date part comes from DateTime.Now
                    // at the time of the call, not from the order's own date fields.
                    orderNo = storeId.ToString().PadLeft(2, '0')     //门店编码 2位
                          + DateTime.Now.ToString("yyMMdd") //营业日期 6位
                          + "1"
                          + sequenceId.ToString().PadLeft(6, '0');
                }
                else
                {
                    // This layout is used when no sequence is available: the literal 1, the padded
                    // store id, then yyyyMMddHHmmssfff from the current clock. For a two-digit
                    // store that is 20 characters.
                    orderNo = "1" + storeId.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                }
            }
            catch (Exception)
            {
                // Any exception yields an empty string while msgInfo stays null, so callers have
                // to test the returned string itself.
                return "";
            }
            return orderNo;
        }


        /// <summary>
        /// 根据门店代码获取门店ID
        /// </summary>
        public static bool GetStoreId(string storeCode, out string storeId)
        {
            // Returns true whenever the query runs without error, even when no BM row has the
            // given BMDM. In that case storeId keeps the sentinel -1, so a caller must check
            // storeId as well as the flag. Only an exception gives false, and storeId is then also
            // -1.
            StringBuilder sb = new StringBuilder();
            storeId = "-1";
            object paramter = new object();
            DataTable dt = null;

            try
            {
                sb.Length = 0;
                sb.Append("SELECT FDBH FROM BM WHERE BMDM = :BMDM ");

                paramter = new
                {
                    BMDM = storeCode
                };

                // storeCode serves both as the bound BMDM value and as the store argument of
                // SelectAll.
                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeCode);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // FDBH is taken from the first row, converted through DbUtils.GetInt and then
                    // back to text.
                    storeId = DbUtils.GetInt(dt.Rows[0]["FDBH"]).ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetStoreId", ex.Message ?? "", "");
                return false;
            }
            return true;
        }

         /// <summary>
         /// Fills a map from department code (BMDM) to DEPTID for a comma-separated list of codes.
         /// The codes go into the SQL text as quoted literals, not bound parameters, with each
         /// single quote doubled, so B'2 becomes 'B''2'. Returns false only when an exception
         /// occurs. Codes with no BM row are simply absent from the map.
         /// </summary>
         public static bool GetDeptIdList(string storeId, string queryString, out Dictionary<string, int> parameters)
        {

            parameters = new Dictionary<string, int>();
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            DataTable dt = null;
            try
            {
                sb.Length = 0;
                sb.Append(" SELECT DEPTID,BMDM FROM BM WHERE BMDM IN ( ");
                // Split keeps empty entries. A,,B or a trailing comma puts a '' literal into the
                // IN list, which matches only a BM row whose BMDM is empty.
                string[] code = queryString.Split(new[] { ',' });
                foreach (string str in code)
                {
                    sb.Append("'").Append(str.Replace("'", "''")).Append("',");
                }
                //去掉最后一个","
                sb.Length = sb.Length - 1;
                // The length cut just before this drops the comma after the last literal, so
                // A01,B02 produces IN ( 'A01','B02' ).
                sb.Append(" )");

                // The statement has no placeholders, so a bare object is passed. storeId is used
                // only as the store argument of SelectAll.
                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Dictionary.Add throws on a repeated key. Two BM rows with the same BMDM
                        // send control to the catch, and the method returns false with the map
                        // holding only the rows read before the repeat.
                        parameters.Add(DbUtils.GetString(dt.Rows[i]["BMDM"]), DbUtils.GetInt(dt.Rows[i]["DEPTID"]));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetDeptIdList", ex.Message ?? "", "");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Reads STATUS for goods ids from SPXX. The whole queryString is bound as the one value of
        /// :SP_ID, so the IN list holds a single parameter. Only the first returned row is added,
        /// as SP_ID to STATUS. Returns true whenever no exception occurs, including when nothing
        /// matched and the map is empty.
        /// </summary>
        public static bool GetGoodsStatusList(string storeId, string queryString, out Dictionary<int, int> parameters)
        {

            parameters = new Dictionary<int, int>();
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            DataTable dataTable = null;

            try
            {
                sb.Length = 0;
                sb.Append("SELECT STATUS,SP_ID FROM SPXX WHERE SP_ID IN (:SP_ID) ");
                paramter = new
                {
                    SP_ID = queryString
                };
                dataTable = DbHelper.SelectAll(sb.ToString(), paramter, storeId);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    parameters.Add(DbUtils.GetInt(dataTable.Rows[0]["SP_ID"]), DbUtils.GetInt(dataTable.Rows[0]["STATUS"]));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetGoodsStatusList", ex.Message ?? "", "");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Maps a goods code to its SP_ID. The lookup uses the first non-empty input, in this
        /// order: comma-separated ids, codes, then barcodes. Once one input is non-empty the others
        /// are ignored. Ids are parsed as integers and written unquoted; codes and barcodes become
        /// quoted literals with single quotes doubled. At most one pair is added, from the first
        /// returned row, and it is keyed by SPCODE even when the search was by id or barcode.
        /// </summary>
        public static bool GetGoodsInfoList(string storeId, string queryStringId, string queryString, string queryStringBarcode, out Dictionary<string, int> parameters)
        {

            parameters = new Dictionary<string, int>();
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            DataTable dataTable = null;
            string spcode = null;
            string barCode = null;
            string spId = null;
            try
            {
                sb.Length = 0;
                if (!string.IsNullOrEmpty(queryStringId))
                {
                    string[] goodInfoStr = queryStringId.Split(new[] { ',' });
                    foreach (string str in goodInfoStr)
                    {
                        // int.Parse accepts surrounding spaces but rejects text such as 12a, which
                        // throws and makes the method return false. Ids 12,7 build the text 12,7
                        // with a trailing comma that is cut before the closing bracket.
                        spId = spId + int.Parse(str) + ",";
                    }
                }
                else if (!string.IsNullOrEmpty(queryString))
                {
                    string[] goodInfoStr = queryString.Split(new[] { ',' });
                    foreach (string str in goodInfoStr)
                    {
                        spcode = spcode + "'" + str.Replace("'", "''") + "',";
                    }
                }
                else if (!string.IsNullOrEmpty(queryStringBarcode))
                {
                    string[] goodInfoBarcode = queryStringBarcode.Split(new[] { ',' });
                    foreach (string str in goodInfoBarcode)
                    {
                        barCode = barCode + "'" + str.Replace("'", "''") + "',";
                    }
                }

                // The same precedence is applied again to pick the search column: SP_ID, SPCODE or
                // BARCODE.
                if (!string.IsNullOrEmpty(spId))
                {
                    sb.Append(" SELECT SP_ID,SPCODE FROM SPXX WHERE SP_ID IN ( " + spId );
                }
                else if (!string.IsNullOrEmpty(spcode))
                {
                    sb.Append(" SELECT SP_ID,SPCODE FROM SPXX WHERE SPCODE IN ( " + spcode);
                }
                else if (!string.IsNullOrEmpty(barCode))
                {
                    sb.Append(" SELECT SP_ID,SPCODE FROM SPXX WHERE BARCODE IN ( " + barCode);
                }
                //去掉最后一个","
                sb.Length = sb.Length - 1;
                // When all three inputs are empty, nothing has been appended. Cutting one
                // character from the empty builder then throws, and the method returns false
                // through the catch with an empty map.
                sb.Append(" )");
                dataTable = DbHelper.SelectAll(sb.ToString(), paramter, storeId);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {

                    parameters.Add(DbUtils.GetString(dataTable.Rows[0]["SPCODE"]), DbUtils.GetInt(dataTable.Rows[0]["SP_ID"]));



                }
           }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetGoodsInfoList", ex.Message ?? "", "");
                return false;
            }


            return true;
        }



        /// <summary>
        /// 检查订单是不在在线交易
        /// </summary>
        public static bool CheckOrderOnline_105(string orderNo, string storeId, out DateTime JZRQ, out string SKTNO, out int JLBH)
        {
            // Looks up an order number in POS_ORDER and, if it is absent there, in SKTPOS_ORDER.
            // It returns JZRQ, SKTNO and JLBH from the first matching row. When no row is found
            // the method returns false and the outputs keep their defaults: the current time, an
            // empty till number and 0. Callers therefore must not use JZRQ without checking the
            // flag.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            JZRQ = DateTime.Now;
            SKTNO = "";
            JLBH = 0;
            DataTable dt = null;
            DataTable dtDB = null;
            try
            {
                sb.Length = 0;
                sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                sb.Append(" FROM POS_ORDER X WHERE  X.ORDERNO = :ORDERNO ");
                paramter = new
                {
                    ORDERNO = orderNo
                };
                // storeId is the store argument of SelectAll for both queries.
                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    JZRQ = DbUtils.GetDate(dt.Rows[0]["JZRQ"]);
                    SKTNO = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    JLBH = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                    sb.Append(" FROM SKTPOS_ORDER X WHERE  X.ORDERNO = :ORDERNO");
                    paramter = new
                    {
                        ORDERNO = orderNo
                    };
                    // The SKTPOS_ORDER query runs only when POS_ORDER has no row for the order
                    // number.
                    dtDB = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                    if (dtDB != null && dtDB.Rows.Count > 0)
                    {
                        JZRQ = DbUtils.GetDate(dtDB.Rows[0]["JZRQ"]);
                        SKTNO = DbUtils.GetString(dtDB.Rows[0]["SKTNO"]);
                        JLBH = DbUtils.GetInt(dtDB.Rows[0]["JLBH"]);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the flag is returned as it stood, so an exception in the
                // first query reports false.
                LogHelper.Error("CheckOrderOnline异常！", ex);
                return result;
            }
            return result;
        }


        /// <summary>
        /// 检查订单是不在在线交易
        /// </summary>
        public static bool CheckOrderOnline_105(string sktno, string jlbh, string storeId, out DateTime JZRQ)
        {
            // Same two-table search as the order-number overload, but keyed by till number and
            // flow number, and it returns only JZRQ. jlbh is bound as text, as received.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            JZRQ = DateTime.Now;
            DataTable dt = null;
            DataTable dtDB = null;
            try
            {
                sb.Length = 0;
                sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                sb.Append(" FROM POS_ORDER X WHERE  X.SKTNO = :SKTNO AND X.JLBH = :JLBH");
                paramter = new
                {
                    SKTNO = sktno,
                    JLBH = jlbh
                };
                dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    JZRQ = DbUtils.GetDate(dt.Rows[0]["JZRQ"]);
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                    sb.Append(" FROM SKTPOS_ORDER X WHERE X.SKTNO = :SKTNO AND X.JLBH = :JLBH");
                    paramter = new
                    {
                        SKTNO = sktno,
                        JLBH = jlbh
                    };
                    dtDB = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dtDB != null && dtDB.Rows.Count > 0)
                    {
                        JZRQ = DbUtils.GetDate(dtDB.Rows[0]["JZRQ"]);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckOrderOnline异常！", ex);
                return result;
            }
            return result;
        }


        /// <summary>
        /// Finds the sale written for an order through the ORDERTOXSJL link rows that
        /// SaveOrderOnline inserts. The link is joined to XSJL on till and flow number, and to
        /// SKTXSJL when XSJL gives nothing. Outputs and flag follow the same defaults as
        /// CheckOrderOnline_105: the current time, an empty till number and 0 when nothing matches.
        /// </summary>
        public static bool CheckOrderOnline(string orderNo, string storeId, out DateTime JZRQ, out string SKTNO, out int JLBH)
        {
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            JZRQ = DateTime.Now;
            SKTNO = "";
            JLBH = 0;
            DataTable dt = null;
            DataTable dtDB = null;
            try
            {
                sb.Length = 0;
                sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                // The link row supplies the till and flow number, and the sale row must carry the
                // same pair. A link whose sale row is in neither table yields false.
                sb.Append(" FROM ORDERTOXSJL L,XSJL X WHERE  L.ORDERNO = :ORDERNO AND L.SKTNO = X.SKTNO AND L.JLBH = X.JLBH");
                paramter = new
                {
                    ORDERNO = orderNo
                };
                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    JZRQ = DbUtils.GetDate(dt.Rows[0]["JZRQ"]);
                    SKTNO = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    JLBH = DbUtils.GetInt(dt.Rows[0]["JLBH"]);

                }
                else
                {
                    sb.Length = 0;
                    sb.Append("SELECT X.JZRQ,X.SKTNO,X.JLBH ");
                    sb.Append(" FROM ORDERTOXSJL L,SKTXSJL X WHERE  L.ORDERNO = :ORDERNO AND L.SKTNO = X.SKTNO AND L.JLBH = X.JLBH");
                    paramter = new
                    {
                        ORDERNO = orderNo
                    };
                    dtDB = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                    if (dtDB != null && dtDB.Rows.Count > 0)
                    {
                        JZRQ = DbUtils.GetDate(dtDB.Rows[0]["JZRQ"]);
                        SKTNO = DbUtils.GetString(dtDB.Rows[0]["SKTNO"]);
                        JLBH = DbUtils.GetInt(dtDB.Rows[0]["JLBH"]);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckOrderOnline异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 检查订单是不能再销售单中挂起销售
        /// </summary>
        public static bool CheckOrderToOpenOrder(string SKTNO, string JLBH, string storeId)
        {
            // Returns true when the ORDERTOXSJL link for this till and flow number also has rows
            // in XSJLC_MOBILE, the table that SaveXSJLC_MOBILE fills. Unlike the other checks
            // there is no second table to fall back to. Any error is logged and reported as false.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            DataTable dt = null;
            try
            {
                sb.Length = 0;
                sb.Append("SELECT X.SKTNO,X.JLBH ");
                sb.Append(" FROM ORDERTOXSJL L,XSJLC_MOBILE X WHERE  L.SKTNO = :SKTNO  AND L.JLBH = :JLBH AND L.SKTNO = X.SKTNO AND L.JLBH = X.JLBH");
                paramter = new
                {
                    SKTNO = SKTNO,
                    JLBH = JLBH
                };
                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckOrderOnline异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 705 取销售流水号
        /// </summary>
        public static Int64 GetJLBH(string sktno, int storeId)
        {
            // Computes the next flow number for a till as the largest MAX(JLBH)+1 over POS_ORDER,
            // SKTPOS_ORDER, XSJL and SKTXSJL. Example: maxima of 41, 57 and 12, with SKTXSJL
            // empty, give 42, 58, 13 and 1, so the result is 58. Each query has its own try block,
            // so a failing table is logged and contributes 0. If every query fails, the method
            // returns 0.
            Int64 jlbh = 0;
            Int64 jlbhXSJL = 0;
            Int64 jlbhSKTXSJL = 0;
            Int64 jlbhPOS_ORDER = 0;
            Int64 jlbhSKTPOS_ORDER = 0;
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            DataTable dtTemp = null;
            try
            {

                sb.Length = 0;
                // The expression NVL(MAX(JLBH),0)+1 is passed through DbUtils.GetNvl before it
                // goes into the SQL. For a till with no rows it yields 1.
                sb.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sb.Append(" from POS_ORDER where SKTNO =:SKTNO");
                // Only POS_ORDER leaves out rows whose STATUS equals RESTORETYPE.DEL. The other
                // three tables count every row for the till.
                sb.Append(" and STATUS <> :STATUS");
                paramter = new
                {
                    SKTNO = sktno,
                    STATUS = (int)RESTORETYPE.DEL
                };
                // storeId is converted to text for the store argument of SelectAll.
                dtTemp = DbHelper.SelectAll(sb.ToString(), paramter, storeId.ToString());
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    jlbhPOS_ORDER = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetPOS_ORDER", ex.Message ?? "", "");
            }

            // jlbh starts at 0 and each step keeps the larger value, so the order of the four
            // queries does not change the result.
            jlbh = Math.Max(jlbhPOS_ORDER, jlbh);
            try
            {
                sb.Length = 0;
                sb.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sb.Append(" from SKTPOS_ORDER where SKTNO =:SKTNO");

                paramter = new
                {
                    SKTNO = sktno
                };
                // SKTPOS_ORDER is counted whatever the STATUS of its rows.
                dtTemp = DbHelper.SelectAll(sb.ToString(), paramter, storeId.ToString());
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    jlbhSKTPOS_ORDER = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetSKTPOS_ORDER", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbhSKTPOS_ORDER, jlbh);

            try
            {
                jlbh = Math.Max(jlbhPOS_ORDER, jlbh);
                sb.Length = 0;
                sb.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sb.Append(" from XSJL where SKTNO =:SKTNO");
                paramter = new
                {
                    SKTNO = sktno
                };
                dtTemp = DbHelper.SelectAll(sb.ToString(), paramter, storeId.ToString());
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    jlbhXSJL = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetXSJL", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbhXSJL, jlbh);
            try
            {
                sb.Length = 0;
                sb.Append("select " + DbUtils.GetNvl("NVL(MAX(JLBH),0)+1") + " JLBH ");
                sb.Append(" from SKTXSJL where SKTNO =:SKTNO");
                paramter = new
                {
                    SKTNO = sktno
                };
                dtTemp = DbHelper.SelectAll(sb.ToString(), paramter, storeId.ToString());
                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    jlbhSKTXSJL = DbUtils.GetInt64(dtTemp.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetSKTXSJL", ex.Message ?? "", "");
            }
            jlbh = Math.Max(jlbhSKTXSJL, jlbh);
            return jlbh;
        }


        /// <summary>
        /// Finds the till and flow number of an original order, searching POS_ORDER and then
        /// SKTPOS_ORDER, in both cases only among rows with STATUS = 1. On success the outputs
        /// carry the first row's values. When neither table has such a row, or an exception occurs,
        /// it returns false with an empty till number and 0.
        /// </summary>
        public static bool GetOldSktnoAndJlbh(string oldorderno, int storeId, out string cashierNoOld, out Int64 flowNoOld)
        {

            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            DataTable dt = null;
            cashierNoOld = "";
            flowNoOld = 0;
            string projectCode = "";
            try
            {
                projectCode = ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                projectCode = "";
            }

            try
            {
                sb.Length = 0;
                sb.Append("select SKTNO,JLBH ");
                sb.Append(" from POS_ORDER where ORDERNO =:ORDERNO");
                sb.Append(" and STATUS =1");
                paramter = new
                {
                    ORDERNO = oldorderno

                };
                dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // JLBH is read here as Int64, while CheckOrderOnline_105 reads it as int.
                    flowNoOld = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                    cashierNoOld = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("select SKTNO,JLBH ");
                    sb.Append(" from SKTPOS_ORDER where ORDERNO =:ORDERNO");
                    sb.Append(" and STATUS =1");
                    paramter = new
                    {
                        ORDERNO = oldorderno

                    };
                    dt = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        flowNoOld = DbUtils.GetInt64(dt.Rows[0]["JLBH"]);
                        cashierNoOld = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    }
                    else
                    {
                        LogHelper.Info("", "GetOldSktnoAndJlbh:没有找到原订单", "", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("", "GetOldSktnoAndJlbh", ex.Message ?? "", "");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns true when a sale row with this till and flow number exists in XSJL or, failing
        /// that, in SKTXSJL. storeId defaults to -1 when not supplied and is passed as the store
        /// argument of SelectAll. Errors are logged and reported as false.
        /// </summary>
        public static bool CheckOrderXSJL(string sktno, long jlbh, string storeId = "-1")
        {
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            try
            {
                sb.Length = 0;
                sb.Append("SELECT 1 FROM XSJL WHERE  JLBH =:JLBH and SKTNO=:SKTNO");
                // The flow number is bound as an int for MySQL and as text for every other
                // database type. The cast to int keeps only the low 32 bits of the long.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    paramter = new
                    {
                        JLBH = (int)jlbh,
                        SKTNO = sktno
                    };
                }
                else
                {
                    paramter = new
                    {
                        JLBH = jlbh.ToString(),
                        SKTNO = sktno
                    };
                }

                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter,storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("SELECT 1 FROM SKTXSJL WHERE  JLBH =:JLBH and SKTNO=:SKTNO");
                    // The parameter object from the first query is reused, because the SKTXSJL
                    // statement has the same two placeholders.
                    dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckOrderXSJL异常！", ex);
                return result;
            }
            return result;
        }

         /// <summary>
         /// Returns true when goods spid is assigned to department deptid, through a join of BM and
         /// GTSP on DEPTID. Depending on the project code and the virtual store, the join may also
         /// be limited to BM rows of the given store (FDBH). The query is sent with storeId or
         /// storeIdVirtual as the store argument. Errors are logged and reported as false.
         /// </summary>
         public static bool CheckDeptID(int deptid, int spid, string storeId,string storeIdVirtual)
        {
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            DataTable dt = null;
            string projectCode = "";
            try
            {
                // PROJECTCODE comes from the application settings. A missing key gives null, which
                // the IsNullOrEmpty tests below treat like an empty code.
                projectCode = ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                projectCode = "";
            }
            // The inputs are logged before storeId may be cleared, so the log shows the value the
            // caller passed.
            LogHelper.Info("", "CheckDeptID", "deptid=" + deptid.ToString() + ",spid=" + spid.ToString() + ",storeId=" + storeId, "");
            try
            {
                // A non-empty virtual store clears storeId, which removes the FDBH filter and
                // changes the routing store for the non-SOLVEVAN call below.
                if (!string.IsNullOrEmpty(storeIdVirtual))
                {
                    storeId = "";
                }

                sb.Length = 0;
                sb.Append(" select 1 from bm m,gtsp g where m.deptid = g.DEPTID and g.SP_ID =:SP_ID  AND g.DEPTID =:DEPTID ");
                // The FDBH filter is added only when storeId is still non-empty and the project is
                // none of CYRERIO, CYRERIO_BG, or SOLVEVAN with a virtual store other than 4.
                // Trace: project CRM, empty storeIdVirtual and storeId 12 add m.fdbh = 12. Project
                // SOLVEVAN with an empty storeIdVirtual skips the filter, because empty is not 4.
                // Under SOLVEVAN a null storeIdVirtual makes the Equals call throw, and the method
                // returns false through the catch.
                if (!string.IsNullOrEmpty(storeId) && 
                    !(!string.IsNullOrEmpty(projectCode) && (projectCode.Equals("CYRERIO") || projectCode == CommonService.PubData.ProjectCode.CYRERIO_BG.ToString() || (projectCode.Equals("SOLVEVAN") && !storeIdVirtual.Equals("4")))))

                {
                    sb.Append(" AND m.fdbh = :FDBH");
                    paramter = new
                    {
                        SP_ID = spid,
                        DEPTID = deptid,
                        FDBH = storeId
                    };
                }
                else
                {
                    paramter = new
                    {
                        SP_ID = spid,
                        DEPTID = deptid
                    };
                }

                // SOLVEVAN routes the query to the virtual store's database. All other projects
                // use storeId.
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("SOLVEVAN"))
                {
                    dt = DbHelper.SelectAll(sb.ToString(), paramter, storeIdVirtual);
                }
                else
                {
                    dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                }
                
               
                if (dt != null && dt.Rows.Count > 0)
                {
                    result= true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckDeptID异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 检查商品是否属于当前门店
        /// </summary>
        public static bool CheckGoodsBM(R_PosGoodsItemInfo goods, int shopId, out MsgInfo msgInfo)
        {
            // Looks up the department of goods.id through GTSP joined to BM. When a row exists,
            // its DEPTID and BMDM are copied into goods.deptId and goods.deptCode, taking the
            // first row if there are several. No matching row gives false with an E2001 message.
            // An exception gives false with an E1002 message built from the exception.
            msgInfo = null;
            try
            {
                StringBuilder query = new StringBuilder();
                object multilineEntry = new object();
                query.Append("select W.DEPTID,B.BMDM from GTSP W,BM B where W.DEPTID=B.DEPTID and SP_ID =:SP_ID");
                multilineEntry = new
                {
                    FDBH = shopId,
                    SP_ID = goods.id
                };

                DataTable dtc = DbHelper.SelectAll(query.ToString(), multilineEntry);
                if (dtc != null && dtc.Rows.Count > 0)
                {
                    goods.deptId = DbUtils.GetInt(dtc.Rows[0]["DEPTID"]);
                    goods.deptCode = DbUtils.GetString(dtc.Rows[0]["BMDM"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("此商品不属于本店铺不能销售！");
                    return false;
                }
            }
            catch (Exception ex)
            {

                msgInfo = ErrorMsg.E1002("CheckGoodsBM", "", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将优惠金额按比例分配至商品
        /// </summary>
        public static void ProportionPreferentialMoneyToGoods(R_PosOrderInfo ticketInfo)
        {
            //list按比例分配到商品中
            if (!(ticketInfo.payList != null && ticketInfo.payList.Count > 0 && ticketInfo.goodsList != null) || !(ticketInfo.goodsList.Count > 0)) return;
            // The method returns without change when there are no payments or no goods lines. It
            // also returns when the first goods line already has payment split data; in that case
            // no line's preferentialAmount is touched. Otherwise it spreads the total of
            // discount-type payments over the goods lines in proportion to what each line still
            // owes.
            if (ticketInfo.goodsList[0].goodsPamentDataList != null && ticketInfo.goodsList[0].goodsPamentDataList.Count > 0) return;

            int preferentialToTalMoney = 0;
            int skfsMoeny = 0;
            // Every payment adds to skfsMoeny, and payments of type 3 or 24 also add to the
            // discount total. type must be non-null, because Equals is called on it and this
            // method has no try block.
            foreach (R_PosOrderPayItemInfo payItem in ticketInfo.payList)
            {
                skfsMoeny = skfsMoeny + payItem.money;
               if (payItem.type.Equals("3") || payItem.type.Equals("24"))
                {
                    preferentialToTalMoney = preferentialToTalMoney + payItem.money;
                }
            }
            // With no discount payments, or a payment total of zero, there is nothing to spread
            // and no line is changed.
            if (preferentialToTalMoney == 0)
            {
                return;
            }

            if (skfsMoeny == 0)
            {
                return;
            }

            double moneyQuality = 0;
            if (skfsMoeny != 0)
            {
                // The ratio is the discount total over all payments. Example: a cash payment of
                // 8000 and a type 3 payment of 2000 give 2000 / 10000 = 0.2.
                moneyQuality = (double)preferentialToTalMoney / (double)skfsMoeny;
            }

            //assginedMoeny： 已分配到诸多商品的总金额
            int assginedMoeny = 0;
            int asginMoeny = 0;
            for (int i = 0; i <= ticketInfo.goodsList.Count - 1; i++)
            {
                R_PosGoodsItemInfo itm = ticketInfo.goodsList[i];
                // The last line takes whatever is left of the discount total, so the shares always
                // add up to it exactly. Continuing the example with lines owing 6000 and 3000: the
                // first gets RoundMoney(6000 x 0.2) = 1200, and the last gets 2000 - 1200 = 800,
                // whatever its own size.
                if (i == ticketInfo.goodsList.Count - 1)
                {
                    asginMoeny = preferentialToTalMoney - assginedMoeny;
                    itm.preferentialAmount += asginMoeny;
                    assginedMoeny = preferentialToTalMoney;
                }
                else
                {
                    // Lines other than the last are sized on amount minus any preferentialAmount
                    // already present. The share is added to that field rather than replacing it.
                    asginMoeny = CommonUtils.RoundMoney((itm.amount - itm.preferentialAmount) * moneyQuality);
                    itm.preferentialAmount += asginMoeny;
                    assginedMoeny += asginMoeny;
                }
            }
        }

        /// <summary>
        /// 转SQL_POS_ORDER
        /// </summary>
        public static bool SavePOS_ORDER(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, int xfjlid = 0)
        {
            // Inserts the order header into POS_ORDER through the caller's data provider and
            // returns true only when exactly one row is affected. The project code decides whether
            // an extra PARAM1 or TJRCODE column is written. Several values are prepared before the
            // try block, so bad personID or ysrq input reaches the caller as an exception rather
            // than as false.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");

            bool blflag = true;
            int oldPersonID = -1;
            int refund = 0;
            int orderTypeTemp = 0;
            string JYTYPE = ticketInfo.ddly.ToString();
            // For order source 7 with a channel code, the channel code overwrites param1 on the
            // request itself, so later writers that read param1 see it as well.
            if (ticketInfo.ddly == 7 && !string.IsNullOrEmpty(ticketInfo.channelCode))
            {
                ticketInfo.param1 = ticketInfo.channelCode;
            }

            // DDGN carries orderFunction only for source 8. Every other source writes 0.
            if (ticketInfo.ddly == 8)
            {
                orderTypeTemp = ticketInfo.orderFunction;
            }
            if (string.IsNullOrEmpty(ticketInfo.cashierNoOld))
            {
                ticketInfo.cashierNoOld = "";
            }

            // A negative total marks a refund. JYLX becomes 1 and THFHR becomes the cashier id
            // parsed as an integer; otherwise THFHR is -1. The parse runs outside the try block,
            // so a non-numeric personID on a refund throws to the caller.
            if (ticketInfo.totalMoney < 0)
            {
                oldPersonID = int.Parse(ticketInfo.personID);
                refund = 1;
            }

            DateTime jzrq = ticketInfo.jzrq;
            // An empty ysrq is replaced on the request by jzrq rendered as text, which is parsed
            // back below to give DZRQ.
            if (string.IsNullOrEmpty(ticketInfo.ysrq))
            {
                ticketInfo.ysrq = ticketInfo.jzrq.ToString();
            }

            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy/MM/dd";

            // Parsing uses a format info whose short date pattern is yyyy/MM/dd. A string that
            // Convert.ToDateTime cannot read throws here, before the try block.
            DateTime ysrq = Convert.ToDateTime(ticketInfo.ysrq, datefmt);
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();
                sb.Length = 0;
                sb.Append(" INSERT INTO POS_ORDER(ORDERNO,FDBH,SKTNO,JLBH,DDLY,DDGN,JYLX,STATUS,JZRQ,KSSJ,JSSJ,SKY,XSJE,THFHR,OLDORDERNO,SKTNO_OLD,JLBH_OLD,XFJLID,DZRQ ");
                // CJWLYY and Caldaria add PARAM1, IXRATIX_ZDY adds TJRCODE, and other projects
                // close the list with no extra column. The VALUES list below repeats the same
                // choice so that both lists match.
                if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.CJWLYY.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.Caldaria.ToString()))) 
                    sb.Append(" ,PARAM1) ");
                else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.IXRATIX_ZDY.ToString())) 
                    sb.Append(" ,TJRCODE) ");
                else
                    sb.Append(" ) ");


                sb.Append(" VALUES (:ORDERNO,:FDBH,:SKTNO,:JLBH,:DDLY,:DDGN,:JYLX,:STATUS,:JZRQ,:KSSJ,:JSSJ,:SKY,:XSJE,:THFHR,:OLDORDERNO,:SKTNO_OLD,:JLBH_OLD,:XFJLID,:DZRQ");
                if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.CJWLYY.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.Caldaria.ToString()))) 
                    sb.Append(" ,:PARAM1) ");
                else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.IXRATIX_ZDY.ToString())) 
                    sb.Append(" ,:TJRCODE) ");
                else
                    sb.Append(" ) ");

                // The object always carries both PARAM1 and TJRCODE, each holding param1, and the
                // statement names at most one of them. JLBH and JLBH_OLD are written as text, XSJE
                // through CommonUtils.MoneyToString, and STATUS as RESTORETYPE.NEW. KSSJ and JSSJ
                // both take saleTime.
                paramter = new
                {
                    ORDERNO = ticketInfo.orderNo,
                    FDBH = ticketInfo.storeId,
                    SKTNO = ticketInfo.cashierNo,
                    JLBH = ticketInfo.flowNo.ToString(),
                    DDLY = JYTYPE,
                    DDGN = orderTypeTemp,
                    JYLX = refund,
                    STATUS = (int)RESTORETYPE.NEW,
                    JZRQ = jzrq,
                    KSSJ = ticketInfo.saleTime,
                    JSSJ = ticketInfo.saleTime,
                    SKY = ticketInfo.personID.ToString(),
                    XSJE = CommonUtils.MoneyToString(ticketInfo.totalMoney),
                    OLDORDERNO = ticketInfo.oldOrderNo,
                    THFHR = oldPersonID,
                    SKTNO_OLD = ticketInfo.cashierNoOld,
                    JLBH_OLD = ticketInfo.flowNoOld.ToString(),
                    XFJLID = xfjlid,
                    DZRQ = ysrq,
                    PARAM1 = ticketInfo.param1,
                    TJRCODE = ticketInfo.param1
                };


                // Any affected-row count other than 1 counts as failure. Exceptions are logged and
                // also give false.
                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                {
                    blflag = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SavePOS_ORDER异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_POS_ORDER_DJD
        /// </summary>
        public static bool SavePOS_ORDER_DJD(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, int xfjlid = 0)
        {
            // Deposit variant of SavePOS_ORDER. It writes one POS_ORDER row per deposit entry
            // whose djdstatus is 0 or 2, adding PHONE and DJDSTATUS, and skips entries with status
            // 1. All rows share the request's order number, so two qualifying entries produce two
            // headers with the same ORDERNO. ysrq gets no default here: null converts to
            // DateTime.MinValue, and an empty string throws before the try block.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
              
            bool blflag = true;
            int oldPersonID = -1;
            int refund = 0;
            int orderTypeTemp = 0;
            string JYTYPE = ticketInfo.ddly.ToString();
            if (ticketInfo.ddly == 8)
            {
                orderTypeTemp = ticketInfo.orderFunction;
            }
            if (string.IsNullOrEmpty(ticketInfo.cashierNoOld))
            {
                ticketInfo.cashierNoOld = "";
            }

            if (ticketInfo.totalMoney < 0)
            {
                oldPersonID = int.Parse(ticketInfo.personID);
                refund = 1;
            }

            DateTime jzrq = ticketInfo.jzrq;
            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy/MM/dd";

            DateTime ysrq = Convert.ToDateTime(ticketInfo.ysrq, datefmt);
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();

                // A failed insert clears blflag, but the loop goes on with the remaining entries.
                // An empty djdList writes nothing and returns true. A null djdList throws inside
                // the try and returns false.
                for (int i = 0; i <= ticketInfo.djdList.Count - 1; i++)
                {
                    if (ticketInfo.djdList[i].djdstatus == 0 || ticketInfo.djdList[i].djdstatus == 2)
                    {
                        sb.Length = 0;
                        sb.Append(" INSERT INTO POS_ORDER(ORDERNO,FDBH,SKTNO,JLBH,DDLY,DDGN,JYLX,STATUS,JZRQ,KSSJ,JSSJ,SKY,XSJE,THFHR,OLDORDERNO,SKTNO_OLD,JLBH_OLD,XFJLID,DZRQ,PHONE,DJDSTATUS) ");
                        sb.Append(" VALUES (:ORDERNO,:FDBH,:SKTNO,:JLBH,:DDLY,:DDGN,:JYLX,:STATUS,:JZRQ,:KSSJ,:JSSJ,:SKY,:XSJE,:THFHR,:OLDORDERNO,:SKTNO_OLD,:JLBH_OLD,:XFJLID,:DZRQ,:PHONE,:DJDSTATUS)");
                        paramter = new
                        {
                            ORDERNO = ticketInfo.orderNo,
                            FDBH = ticketInfo.storeId,
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = ticketInfo.flowNo.ToString(),
                            DDLY = JYTYPE,
                            DDGN = orderTypeTemp,
                            JYLX = refund,
                            STATUS = (int)RESTORETYPE.NEW,
                            JZRQ = jzrq,
                            KSSJ = ticketInfo.saleTime,
                            JSSJ = ticketInfo.saleTime,
                            SKY = ticketInfo.personID.ToString(),
                            XSJE = CommonUtils.MoneyToString(ticketInfo.totalMoney),
                            OLDORDERNO = ticketInfo.oldOrderNo,
                            THFHR = oldPersonID,
                            SKTNO_OLD = ticketInfo.cashierNoOld,
                            JLBH_OLD = ticketInfo.flowNoOld.ToString(),
                            XFJLID = xfjlid,
                            DZRQ = ysrq,
                            PHONE = ticketInfo.djdList[i].phone,
                            DJDSTATUS = ticketInfo.djdList[i].djdstatus
                        };

                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            blflag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SavePOS_ORDER_DJD异常！", ex);
                blflag = false;
            }
            return blflag;
        }


        /// <summary>
        /// Sets JYJF on the POS_ORDER row for one order number and requires exactly one row to
        /// change. Zero or several rows give false with an E2001 message; an exception gives E1002.
        /// jyjf is written as the text of the double in the current culture.
        /// </summary>
        public static bool UpdataOrder(DataProvider.IDataProvider _dataProvider, String orderno, double jyjf, out MsgInfo msgInfo)
        {
            bool result = false;
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            object paramter = null;
            try
            {


                sb.Length = 0;
                sb.Append(" update POS_ORDER set ");
                sb.Append(" JYJF = :JYJF");
                sb.Append(" where ORDERNO =:ORDERNO");


                paramter = new
                {
                    JYJF = jyjf.ToString(),
                    ORDERNO = orderno
                };
                int s = DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter);
                if (s != 1)
                {
                    msgInfo = ErrorMsg.E2001("UpdataOrder", "订单信息更新错误！", "");
                    return false;
                }

            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("UpdataOrder", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转SQL_ORDER_ITEM
        /// </summary>
        public static bool SaveORDER_ITEM(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one ORDER_ITEM row per goods line, with that line's discount rows and payment
            // split rows, then the salespeople once for the whole order. Unlike most methods here,
            // it looks up the project code with the till number as the first argument. The result
            // is false if any step fails or throws.
            string bz = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();

                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    DataTable dtc = new DataTable();
                    // For sources 7 and 5, a missing goods code or barcode is filled from SPXX.
                    // Under SOLVEVAN the lookup runs on the virtual store.
                    if (ticketInfo.ddly == 7 || ticketInfo.ddly == 5)
                    {
                        // The lookup runs only when code or barcode is missing. Both fields are
                        // then overwritten from the first SPXX row; when there is no row, both
                        // keep their current values.
                        if (string.IsNullOrEmpty(ticketInfo.goodsList[j].code) || string.IsNullOrEmpty(ticketInfo.goodsList[j].barcode))
                        {
                            sb.Length = 0;
                            sb.AppendLine(" SELECT SPCODE,BARCODE FROM SPXX WHERE SP_ID=:SP_ID");
                            paramter = new
                            {
                                SP_ID = ticketInfo.goodsList[j].id
                            };
                            if (!string.IsNullOrEmpty(bz) && bz.Equals("SOLVEVAN"))
                            {
                                dtc = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId_virtual);
                            }
                            else
                            {
                                dtc = DbHelper.SelectAll(sb.ToString(), paramter);
                            }

                            if (dtc != null && dtc.Rows.Count > 0)
                            {
                                ticketInfo.goodsList[j].barcode = DbUtils.GetString(dtc.Rows[0]["BARCODE"]);
                                ticketInfo.goodsList[j].code = DbUtils.GetString(dtc.Rows[0]["SPCODE"]); ;
                            }
                        }
                    }
                    sb.Length = 0;
                    sb.Append("insert into ORDER_ITEM(ORDERNO,SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,CODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,DEPTID,DEPTCODE,GUID");
                    // Refunds (negative total) add two columns for the original ticket index and
                    // line index. tickInx_old is the value CheckOldOrder filled, so that check has
                    // to run first for the refund row to point at the right original line.
                    if (ticketInfo.totalMoney < 0)
                    {
                        sb.Append(",TCKT_INX_OLD,INX_OLD)");
                    }
                    else
                    {
                        sb.Append(")");
                    }
                    sb.Append("values (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:CODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:DEPTID,:DEPTCODE,:GUID");
                    if (ticketInfo.totalMoney < 0)
                    {
                        sb.Append(",:TCKT_INX_OLD,:INX_OLD)");
                    }
                    else
                    {
                        sb.Append(")");
                    }
                    // XSJE is the gross line amount, amount plus discount: amount 900 with
                    // discount 100 is written as 1000, with ZKJE 100. YHJE carries
                    // preferentialAmount, which ProportionPreferentialMoneyToGoods may have
                    // raised. GUID is a new value for each row, in the 32-digit form without
                    // hyphens.
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = ticketInfo.goodsList[j].tickInx,
                        INX = ticketInfo.goodsList[j].inx,
                        SP_ID = ticketInfo.goodsList[j].id,
                        BARCODE = ticketInfo.goodsList[j].barcode,
                        CODE = ticketInfo.goodsList[j].code,
                        LSDJ = CommonUtils.MoneyToString(ticketInfo.goodsList[j].price),
                        XSSL = ticketInfo.goodsList[j].count,
                        XSJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].amount + ticketInfo.goodsList[j].discount),
                        ZKJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].discount),
                        YHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].preferentialAmount),
                        DEPTID = ticketInfo.goodsList[j].deptId,
                        DEPTCODE = ticketInfo.goodsList[j].deptCode,
                        GUID = Guid.NewGuid().ToString("N"),
                        TCKT_INX_OLD = ticketInfo.goodsList[j].tickInx_old,
                        INX_OLD = ticketInfo.goodsList[j].inx_old
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }

                    // Discount and payment split rows are skipped for orderFunction 10 and 5.
                    // blflag is never set back to true, so once a line fails, the remaining lines
                    // still get their ORDER_ITEM row but no discount or payment rows.
                    if (blflag)
                    {
                        if (ticketInfo.orderFunction != 10 && ticketInfo.orderFunction != 5)
                        {
                            blflag = false;
                            // blflag takes the writer's result, so a discount failure also stops
                            // the payment split and salesperson steps that follow.
                            blflag = SaveORDER_ITEM_DISC(_dataProvider, ticketInfo.orderNo, ticketInfo.ddly, ticketInfo.goodsList[j]);
                        }
                    }

                    if (blflag)
                    {
                        if (ticketInfo.orderFunction != 10 && ticketInfo.orderFunction != 5)
                        {
                            blflag = false;
                            blflag = SaveOrder_Item_Pay(_dataProvider, ticketInfo, ticketInfo.goodsList[j]);
                        }
                       
                    }
                    
                }
                // Salespeople are written once, after all lines, and only when every earlier step
                // succeeded. A null salerInfoList skips this step and leaves the result as it is.
                if (blflag && ticketInfo.salerInfoList != null)
                {
                    blflag = false;
                    blflag = SaveORDER_PERSON(_dataProvider, ticketInfo, -1, -1);
                }
                
              
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveORDER_ITEM异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_POS_ORDER_ITEM_DISC
        /// </summary>
        public static bool SaveORDER_ITEM_DISC(DataProvider.IDataProvider _dataProvider, string orderNo, int ddly, R_PosGoodsItemInfo goods)
        {
            // Writes one ORDER_ITEM_DISC row per discount of a goods line, keyed by order number
            // and the line's ticket and line index. A null discList writes nothing and returns
            // true. A failed insert clears the flag and the loop goes on with the next discount.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();
                if (goods.discList != null)
                {
                    for (int k = 0; k <= goods.discList.Count - 1; k++)
                    {
                        sb.Length = 0;
                        // An empty cxdinx, or the literal text null, is replaced by 0 on the
                        // discount object itself before binding.
                        if (string.IsNullOrEmpty(goods.discList[k].cxdinx) || goods.discList[k].cxdinx == "null")
                        {
                            goods.discList[k].cxdinx = "0";
                        }
                        sb.Append("insert into ORDER_ITEM_DISC(ORDERNO,TCKT_INX,INX,ZKJE,ZKLX,ZKL,CXDBH,CXHDDBH,ZKFTBL,SSFTFS,JKD,CXJJ_HS,ZKSL,CXDINX)");
                        sb.Append("values (:ORDERNO,:TCKT_INX,:INX,:ZKJE,:ZKLX,:ZKL,:CXDBH,:CXHDDBH,:ZKFTBL,:SSFTFS,:JKD,:CXJJ_HS,:ZKSL,:CXDINX)");
                        // ZKJE goes through MoneyToString. The other discount fields, such as
                        // rate, promotion numbers and share settings, are bound as they are.
                        paramter = new
                        {
                            ORDERNO = orderNo,
                            TCKT_INX = goods.tickInx,
                            INX = goods.inx,
                            ZKJE = CommonUtils.MoneyToString(goods.discList[k].discMoney),
                            ZKLX = goods.discList[k].discType,
                            ZKL = goods.discList[k].discountRate,
                            CXDBH = goods.discList[k].cxdbh,
                            CXHDDBH = goods.discList[k].cxhdbh,
                            ZKFTBL = goods.discList[k].ftbl,
                            SSFTFS = goods.discList[k].ssftfs,
                            JKD = goods.discList[k].jkd,
                            CXJJ_HS = goods.discList[k].cxjj_hs,
                            ZKSL = goods.discList[k].discountCount,
                            CXDINX = goods.discList[k].cxdinx
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            blflag = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveORDER_ITEM_DISC异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Order_Item_Pay
        /// </summary>
        public static bool SaveOrder_Item_Pay(DataProvider.IDataProvider dataProvider, R_PosOrderInfo ticketInfo, R_PosGoodsItemInfo goods)
        {
            // Writes the payment split of one goods line to ORDER_ITEM_PAY, one row per entry in
            // goodsPamentDataList, which ProportionPaymentToGoods fills. A null list means there
            // is nothing to write and returns true. The first insert that does not affect exactly
            // one row is logged and returns false at once.
            int executeResult = -1;
            if (goods.goodsPamentDataList == null)
            {
                return true;
            }

            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            try
            {

                foreach (R_PosGoodsPamentData data in goods.goodsPamentDataList)
                {
                    sb.Length = 0;
                    sb.Append("insert into ORDER_ITEM_PAY(ORDERNO,SKTNO,JLBH,INX,TCKT_INX,SKFS,SKJE,SP_ID,GUID,DEPTID,YQBL)");
                    sb.Append("values (:ORDERNO,:SKTNO,:JLBH,:INX,:TCKT_INX,:SKFS,:SKJE,:SP_ID,:GUID,:DEPTID,:YQBL)");
                    // Each row takes the payment method id and amount from the split entry and the
                    // identity fields from the goods line. GUID is goods.guid, so every split row
                    // of one line carries the same value. YQBL is fixed at 0.
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        INX = goods.inx,
                        TCKT_INX = goods.tickInx,
                        SKFS = data.id,
                        SKJE = CommonUtils.MoneyToString(data.skje),
                        SP_ID = goods.id,
                        GUID = goods.guid,
                        DEPTID = goods.deptId,
                        YQBL = 0
                    };
                    executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), paramter);

                    if (executeResult != 1)
                    {
                        LogHelper.Error("ORDER_ITEM_PAY保存失败！orderNo=" + ticketInfo.orderNo, null);
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("ORDER_ITEM_PAY保存异常！orderNo=" + ticketInfo.orderNo, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转SQL_POS_ORDER_PERSON
        /// </summary>
        public static bool SaveORDER_PERSON(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, int deptid, int tickInx)
        {
            // Writes one ORDER_PERSON row per salesperson on the order. salerInfoList must be
            // non-null: a null list throws inside the try and returns false. A failed insert
            // clears the flag and the loop continues.
            bool blflag = true;
            MsgInfo msgInfo = null;
            try
            {

                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i < ticketInfo.salerInfoList.Count; i++)
                {
                    sb.Length = 0;
                    if (ticketInfo.ddly == 8)
                    {
                        // For source 8 the salesperson is resolved by code through
                        // PersonProc.GetPerson, and the result overwrites personId and
                        // personDeptId on the request. A null result returns false at once,
                        // without a log line.
                        var pArrary = PersonProc.GetPerson(ticketInfo.storeId, ticketInfo.salerInfoList[i].personCode, 0, "", out msgInfo, 8);
                        if (pArrary == null)
                        {
                            return false;
                        }
                        ticketInfo.salerInfoList[i].personDeptId = pArrary.PersonDeptId.ToString();
                        ticketInfo.salerInfoList[i].personId = pArrary.PersonId;
                    }
                    sb.Append("INSERT INTO ORDER_PERSON(ORDERNO,SKTNO, JLBH, TCKT_INX, YYY, DEPTID)");
                    sb.Append("VALUES (:ORDERNO,:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = ticketInfo.salerInfoList[i].tickInx,
                        YYY = ticketInfo.salerInfoList[i].personId,
                        DEPTID = ticketInfo.salerInfoList[i].personDeptId
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveORDER_PERSON异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_POS_ORDER_PAYMENT
        /// </summary>
        public static bool SaveORDER_PAY(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one ORDER_PAY row per payment, each with a new PAYGUID. It stops with false
            // at the first insert that does not affect exactly one row. Payment ids are parsed as
            // integers; a non-numeric id throws into the catch and gives false.
            bool blflag = true;
            try
            {
                int skje = 0;
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i <= ticketInfo.payList.Count - 1; i++)
                {
                    // Source 8 writes SKJE as money minus extraMoney, and any other source writes
                    // the full money. YYJE is extraMoney in both cases. Example: money 10000 with
                    // extraMoney 500 gives SKJE from 9500 for source 8 and from 10000 otherwise.
                    if (ticketInfo.ddly == 8)
                        //加油站用实收价钱计算收款方式，所以此处的skje是实收价钱
                        skje = ticketInfo.payList[i].money - ticketInfo.payList[i].extraMoney;
                    else
                        skje = ticketInfo.payList[i].money;
                    
                    sb.Length = 0;
                    sb.Append(" INSERT INTO ORDER_PAY(ORDERNO,SKTNO, JLBH, SKFS,SKJE,YYJE,PAYGUID)");
                    sb.Append(" VALUES (:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE,:PAYGUID)");
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        SKFS = int.Parse(ticketInfo.payList[i].id),
                        SKJE = CommonUtils.MoneyToDouble(skje).ToString(),
                        YYJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].extraMoney).ToString(),
                        PAYGUID = Guid.NewGuid().ToString("N")
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        LogHelper.Info("SaveORDER_PAY失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveORDER_PAY异常！", ex);
                blflag = false;
            }
            return blflag;
        }//SaveORDER_PAY

        /// <summary>
        /// 转SQL_POS_ORDER_PAYMENT_DETAIL
        /// </summary>
        public static bool SaveOrder_Payment_Detail(DataProvider.IDataProvider dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one ORDER_PAYMENT_DETAIL row per bank or third-party payment in yhkList,
            // stopping with false at the first failed insert. LX is 1 for refunds and 0 otherwise,
            // INX is the list position counted from 0, and STATUS and ISREPEAT are fixed at 1 and
            // 0.
            StringBuilder sb = new StringBuilder();
            try
            {
                object paramter = new object();
                int isrefund = 0;
                if (ticketInfo.totalMoney < 0)
                {
                    isrefund = 1;
                }
                for (int i = 0; i <= ticketInfo.yhkList.Count - 1; i++)
                {
                    DateTime jysj = DateTime.Now;
                    // A jysj of exactly 14 characters is parsed as yyyyMMddHHmmss; any other
                    // length falls back to the current time. A 14-character value that is not a
                    // valid date throws and returns false through the catch.
                    if (!string.IsNullOrEmpty(ticketInfo.yhkList[i].jysj) && ticketInfo.yhkList[i].jysj.Length == 14)
                    {
                        jysj = System.DateTime.ParseExact(ticketInfo.yhkList[i].jysj, "yyyyMMddHHmmss", null);
                    }
                    sb.Length = 0;
                    sb.Append("insert into ORDER_PAYMENT_DETAIL(ORDERNO,INX,SKFS,SKTNO,JLBH,JYSJ,LX,JYTYPE,SKJE,YHJE,YHJE_SHOP,YHID,KH,CKH,PZH,LSH,STATUS,GUID,ISREPEAT,WBDDH,SHDDH,ORDERSTATUS");
                    // When CommonUtils.CheckVersionBig reports a version beyond 1.08, three more
                    // columns are written, all as empty strings. The VALUES list repeats the same
                    // test so that both lists match.
                    if (CommonUtils.CheckVersionBig("1.08"))
                    {
                        sb.Append(",YJYRQ,YZDH,YXQ");
                    }
                    sb.Append(")");
                    sb.Append("values (:ORDERNO,:INX,:SKFS,:SKTNO,:JLBH,:JYSJ,:LX,:JYTYPE,:SKJE,:YHJE,:YHJE_SHOP,:YHID,:KH,:CKH,:PZH,:LSH,:STATUS,:GUID,:ISREPEAT,:WBDDH,:SHDDH,:ORDERSTATUS");
                    if (CommonUtils.CheckVersionBig("1.08"))
                    {
                        sb.Append(",:YJYRQ,:YZDH,:YXQ");
                    }
                    sb.Append(")");

                    // SKJE is the payment net of both discount shares: money 10000 with yhje 300
                    // and yhje_shop 200 is written from 9500. ORDERSTATUS takes jysj_old, and JLBH
                    // is the flow number cast to int.
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderNo,
                        INX = i,
                        SKFS = ticketInfo.yhkList[i].id,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = (int)ticketInfo.flowNo,
                        JYSJ = jysj,
                        LX = isrefund,
                        JYTYPE = ticketInfo.yhkList[i].id,
                        SKJE = CommonUtils.MoneyToDouble(ticketInfo.yhkList[i].money - ticketInfo.yhkList[i].yhje - ticketInfo.yhkList[i].yhje_shop),
                        YHJE = CommonUtils.MoneyToDouble(ticketInfo.yhkList[i].yhje),
                        YHJE_SHOP = CommonUtils.MoneyToDouble(ticketInfo.yhkList[i].yhje_shop),
                        YHID = ticketInfo.yhkList[i].channel,
                        KH = ticketInfo.yhkList[i].payno,
                        CKH = ticketInfo.yhkList[i].ckh,
                        PZH = ticketInfo.yhkList[i].pzh,
                        LSH = ticketInfo.yhkList[i].jylsh,
                        WBDDH = ticketInfo.yhkList[i].transactionId,
                        SHDDH = ticketInfo.yhkList[i].outTradeNo,
                        STATUS = 1,
                        ISREPEAT = 0,
                        ORDERSTATUS = ticketInfo.yhkList[i].jysj_old,
                        YJYRQ = "",
                        YZDH = "",
                        YXQ = "",
                        GUID = Guid.NewGuid().ToString("N"),
                        ISNEEDSAVE = 1
                    };

                    if (DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), paramter) != 1)
                    {
                        LogHelper.Info("SaveOrder_Payment_Detail失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveOrder_Payment_Detail异常！", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将付款明细按比例分配至商品
        /// </summary>
        public static bool ProportionPaymentToGoods(R_PosOrderInfo ticketInfo)
        {
            List<R_PosGoodsPamentData> moneybox = null;
            // Splits each payment over the goods lines into per-line entries in
            // goods.goodsPamentDataList. The first pass gives each line a truncated share, and
            // what is left of each payment is kept in pay.SYFTJE for the second pass. The method
            // returns true whether or not the split completed; an exception inside is only logged.
            if (ticketInfo.payList == null || !(ticketInfo.payList.Count > 0))
            {
                return true;
            }
            try
            {
                 
                    // Shares are measured against totalMoney, not against the sum of the line
                    // amounts. When the line amounts add up to totalMoney, the truncated shares
                    // add up to at most the payment money.
                    int ysje = ticketInfo.totalMoney;
                    int syje = 0;
                    moneybox = new List<R_PosGoodsPamentData>();
                    foreach (R_PosOrderPayItemInfo pay in ticketInfo.payList)
                    {
                        int skjetemp = 0;
                        pay.SYFTJE = 0;
                        // A payment of type 4 or 16 ends the whole method at once with true.
                        // Payments listed before it keep their first-pass split, those after it
                        // get none, and the second pass does not run.
                        if (pay.type != "4" && pay.type != "16")
                        {
                            foreach (R_PosGoodsItemInfo goods in ticketInfo.goodsList)
                            {
                                R_PosGoodsPamentData data = new R_PosGoodsPamentData();

                                if (goods.goodsPamentDataList == null)
                                    goods.goodsPamentDataList = new List<R_PosGoodsPamentData>();

                                // GetMoneyDataFromGoods returns the existing entry for this
                                // payment and line when there is one. Running this method twice on
                                // the same request therefore adds each share a second time.
                                data = GetMoneyDataFromGoods(goods.goodsPamentDataList, int.Parse(pay.id), goods);

                                int amounttemp = goods.amount;
                                double skjefp = (double)amounttemp / (double)ysje;
                                // The share is truncated toward zero. Example: three lines of 100
                                // on a total of 300 with a payment of 100 each get (int)(100/300 x
                                // 100) = 33. That leaves SYFTJE = 100 - 99 = 1 for the second
                                // pass.
                                int skjetemp_s = (int)(skjefp * pay.money);
                                data.skje = data.skje + skjetemp_s;
                                // cjftje records the line amount, the target the second pass
                                // compares against.
                                data.cjftje = goods.amount;
                                skjetemp = skjetemp + skjetemp_s;
                            }
                            pay.SYFTJE = pay.money - skjetemp;
                            syje = pay.money - skjetemp;
                        }
                        else
                        {
                            return true;
                        }
                    }

                     
                    foreach (R_PosOrderPayItemInfo pay in ticketInfo.payList)
                    {
                        if (pay.type != "4"  && pay.type != "16")
                        {
                            if (pay.SYFTJE != 0)
                            {
                                // The second pass adds or removes one unit per eligible item per
                                // round until SYFTJE reaches zero or a round assigns nothing. The
                                // sign follows the remainder, so it always moves toward zero.
                                int syftjePrev = 0;
                                while (pay.SYFTJE != 0 && pay.SYFTJE != syftjePrev)
                                {
                                    syftjePrev = pay.SYFTJE;

                                    foreach (R_PosGoodsItemInfo goods in ticketInfo.goodsList)
                                    {
                                        // A zero remainder ends the round early, so lines after
                                        // that point are not visited.
                                        if (pay.SYFTJE == 0)
                                        {
                                            break;
                                        }
                                        int skeip = 0;
                                        foreach (R_PosGoodsPamentData data in goods.goodsPamentDataList)
                                        {
                                            // skeip adds up everything already assigned to this
                                            // line across all payment methods.
                                            if (data.goodsId == goods.id && data.inx == goods.inx && data.tckInx == goods.tickInx)
                                            {
                                                skeip = skeip + data.skje;
                                            }
                                        }
                                        foreach (R_PosGoodsPamentData data in goods.goodsPamentDataList)
                                        {
                                            if (data.goodsId == goods.id && data.inx == goods.inx && data.tckInx == goods.tickInx && data.id == int.Parse(pay.id))
                                            {
                                                // A line takes a unit only while its assigned total
                                                // differs from its amount. In the example above, the
                                                // first line has 33 of 100 assigned, so it takes the
                                                // leftover 1: its entry becomes 34 and SYFTJE
                                                // becomes 0, which ends the round.
                                                if (data.cjftje - skeip != 0 && pay.SYFTJE != 0)
                                                {
                                                    if (pay.SYFTJE > 0)
                                                    {
                                                        data.skje = data.skje + 1;
                                                        pay.SYFTJE = pay.SYFTJE - 1;
                                                    }
                                                    else
                                                    {
                                                        data.skje = data.skje - 1;
                                                        pay.SYFTJE = pay.SYFTJE + 1;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }

                        }
                    }
              
            }

            catch (Exception ex)
            {
                LogHelper.Error("ProportionPaymentToGoods操作异常!", ex);
            }
            return true;
        }//ProportionPaymentToGoods


        /// <summary>
        /// 按支付类型从goods获取GoodsPamentData数据
        /// </summary>
        public static R_PosGoodsPamentData GetMoneyDataFromGoods(List<R_PosGoodsPamentData> moneybox, int skfsCode, R_PosGoodsItemInfo goods)
        {
            // Find-or-create lookup. An entry matches when payment id, goods id, line index,
            // ticket index and goods guid are all equal. A new entry starts at skje 0, copies the
            // line's identity and department, is appended to the list passed in and is returned,
            // so changes the caller makes to it land in that list.
            foreach (R_PosGoodsPamentData data in moneybox)
            {
                if (data.id == skfsCode && data.goodsId == goods.id && data.inx == goods.inx && data.tckInx == goods.tickInx && data.goodsGuid == goods.guid)
                {
                    return data;
                }
            }
            R_PosGoodsPamentData newdata = new R_PosGoodsPamentData();
            newdata.id = skfsCode;
            newdata.goodsId = goods.id;
            newdata.skje = 0;
            newdata.inx = goods.inx;
            newdata.tckInx = goods.tickInx;
            newdata.deptId = goods.deptId;
            newdata.goodsGuid = goods.guid;
            moneybox.Add(newdata);
            return newdata;
        }

        /// <summary>
        /// 获取终端流水号
        /// </summary>
        public static string GetNextval(string storeId)
        {
            // Returns the next value of the till sequence as text. It returns an empty string when
            // the query gives no row or throws. SQL Server calls a NEXTVAL function with the name
            // NEXTVALUE; every other database type reads S_XSJL_JLBH.Nextval from dual. storeId is
            // the store argument of SelectAll.
            DataTable dt = null;
            string jlbh = "";
            string projectCode = "";

            try
            {
                projectCode = ConfigurationManager.AppSettings["PROJECTCODE"];
            }
            catch (Exception)
            {
                projectCode = "";
            }

            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            try
            {
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.SqlServer)
                {
                    sb.Append("select NEXTVAL('NEXTVALUE') AS JLBH  ");
                }
                else
                {
                    sb.Append("select S_XSJL_JLBH.Nextval as JLBH from dual ");
                }

                // The statement has no placeholders, so an empty anonymous object is passed.
                paramter = new { };

                dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    jlbh = DbUtils.GetString(dt.Rows[0]["JLBH"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetNextval", "取订单序列异常", ex, "");
                return jlbh;
            }
            return jlbh;
        }

        /// <summary>
        /// IPOS取JLBH
        /// </summary>
        public static bool GetMaxJLBH(string sktno, out Int32 jlbh, string storeId = "-1")
        {
            // Computes the next flow number for a till from XSJL and SKTXSJL only: the larger of
            // the two MAX(JLBH) values plus one, or 1 when both are 0. Example: 120 and 135 give
            // 136. Unlike GetJLBH, the two queries share one try block, so any failure returns
            // false with jlbh still 0.
            StringBuilder sql = new StringBuilder();
            object paramter = new object();
            jlbh = 0;
            int tempJlbhXSJL = 0;
            int tempJlbhSKTXSJL = 0;
            int tempJlbh = 0;
            bool blflag = false;
            try
            {
                sql.Length = 0;
                sql.Append("SELECT MAX(JLBH) JLBH FROM XSJL WHERE SKTNO=:SKTNO");
                paramter = new
                {
                    SKTNO = sktno
                };
                DataTable dt = DbHelper.SelectAll(sql.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    tempJlbhXSJL = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                }
                sql.Length = 0;
                sql.Append("SELECT MAX(JLBH) JLBH FROM SKTXSJL WHERE SKTNO=:SKTNO");
                paramter = new
                {
                    SKTNO = sktno
                };
                dt = DbHelper.SelectAll(sql.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    tempJlbhSKTXSJL = DbUtils.GetInt(dt.Rows[0]["JLBH"]);
                }
                // tempJlbh starts at 0, so negative maxima never push the result below 1.
                if (tempJlbh < tempJlbhXSJL)
                {
                    tempJlbh = tempJlbhXSJL;
                }
                if (tempJlbh < tempJlbhSKTXSJL)
                {
                    tempJlbh = tempJlbhSKTXSJL;
                }
                if (tempJlbh == 0)
                {
                    jlbh = 1;
                }
                else
                {
                    jlbh = tempJlbh + 1;
                }
                blflag = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("取最大JLBH异常！", ex);
                return blflag;
            }
            return blflag;
        }

        /// <summary>
        /// 检查外部编号是否已生成销售记录
        /// </summary>
        public static bool CheckXSJLOrderNo(string sktno, string jlbh, string storeId = "-1")
        {
            // Despite the placeholder name :JLBH, the value is compared with the WBBH column of
            // XSJL, then of SKTXSJL, for the given till. SaveOrderInfo writes its request's
            // OrderNo into WBBH, so this reports whether such an order already has a sale row.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            try
            {
                sb.Length = 0;
                sb.Append("select 1 from XSJL where WBBH =:JLBH and SKTNO=:SKTNO");
                paramter = new
                {
                    JLBH = jlbh,
                    SKTNO = sktno
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("select 1 from SKTXSJL where  WBBH =:JLBH and SKTNO=:SKTNO");
                    paramter = new
                    {
                        JLBH = jlbh,
                        SKTNO = sktno
                    };
                    dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckXSJLOrderNo异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 转SQL_XSJL
        /// </summary> 
        public static bool SaveXSJL(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo, int xfjlid = 0)
        {
            // Writes the XSJL sale header for an order. Member data may first be read from the
            // CRM. One of several statements is then chosen by the ISSZCP setting or by project
            // code (CYRORIX, CYRERIO, default), and within each by whether an original sale is
            // given and by database type. A failed CRM lookup returns false, with msgInfo from
            // that call, before anything is written.
            msgInfo = null;
            bool blflag = true;
            int oldPersonID = -1;
            int vipidTemp = -1;
            string viptypeTemp = "-1";
            int personid = -1;
            int vipidtran = -1;
            // For refunds THFHR carries the cashier id parsed as an integer. The parse is outside
            // the try block, so a non-numeric personID throws to the caller.
            if (ticketInfo.totalMoney < 0)
            {
                oldPersonID = int.Parse(ticketInfo.personID);
            }
            // vipidTemp and viptypeTemp default to -1, so a sale without a member still writes a
            // value.
            if (ticketInfo.vipid > 0)
            {
                vipidTemp = ticketInfo.vipid;
            }
            if (!string.IsNullOrEmpty(ticketInfo.vipType))
            {
                viptypeTemp = ticketInfo.vipType;
            }
            DateTime jzrq = ticketInfo.jzrq;
            if (string.IsNullOrEmpty(ticketInfo.cashierNoOld))
            {
                ticketInfo.cashierNoOld = "";
            }
            bool isSZCP = false;
            try
            {
                // A missing ISSZCP key makes the indexer return null and the Equals call throw.
                // The catch turns that into false, so only the exact value Y enables the ISSZCP
                // statements.
                isSZCP = ConfigurationManager.AppSettings["ISSZCP"].Equals("Y"); ;
            }
            catch (Exception)
            {
                isSZCP = false;
            }
            string bz = VELLAVANProc.GetProjectCode("", "105");
            
            string sjhm = "";
            string vipno = "";
            // FENNOLOR_YY skips the CRM step entirely. Other projects query the CRM only when
            // vipid is positive and checkCrm is 0.
            if (!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.FENNOLOR_YY.ToString()))
            {
            }
            else
            {
                CommonService.CrmData.VipCard card = null;
                if (ticketInfo.vipid > 0 && ticketInfo.checkCrm == 0)
                {
                    QueryMemberInfoReq xreq = new QueryMemberInfoReq();
                    xreq.condType = (int)VellavanCrmCondType.VIP_ID;
                    xreq.condValue = ticketInfo.vipid.ToString();
                    xreq.sktno = ticketInfo.cashierNo;
                    xreq.storeCode = ticketInfo.storeCode;

                    // The card is looked up by member id, with the till number and store code
                    // attached to the request.
                    if (!CrmService.Query.CrmQuery.GetVipCard(xreq, ref card, ref msgInfo))
                    {
                        return false;
                    }
                }
                // A card found in the CRM replaces the member type with the card type and supplies
                // the card number and mobile number that the CYRORIX statements write.
                if (card != null)
                {
                    vipidTemp = ticketInfo.vipid;
                    viptypeTemp = card.cardTypeId.ToString();
                    vipno = card.cardCode;
                    sjhm = card.mobile;
                }
            }
            int oldPersonIDInt = 0;
            int personidInt = 0;
            // For MySQL the member type text and the cashier id are parsed into integers, and the
            // member id becomes 0. Values that do not parse stay 0. These integers feed the MySQL
            // parameter objects of the default statements.
            if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
            {
                int.TryParse(viptypeTemp, out oldPersonIDInt);
                int.TryParse(ticketInfo.personID, out personidInt);
                vipidtran = 0;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();

                if (!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.CJWLYY.ToString()))
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,THFHR,SKTNO_OLD,JLBH_OLD ");

                    sb.Append(",HYKNO,VIPNUM,XFJLID,SJHM");
                    

                    sb.Append(" ) VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:THFHR,:SKTNO_OLD,:JLBH_OLD");

                    sb.Append(",:HYKNO,:VIPNUM,:XFJLID,:SJHM");
                    

                    sb.Append(" ) ");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        JYSJ = ticketInfo.saleTime,
                        JZRQ = jzrq,
                        SKY = ticketInfo.personID,
                        VIPTYPE = viptypeTemp,
                        VIPID = vipidTemp,
                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                        THFHR = oldPersonID,
                        SKTNO_OLD = ticketInfo.cashierNoOld,
                        JLBH_OLD = ticketInfo.flowNoOld.ToString(),

                        HYKNO = ticketInfo.vipNo,
                        VIPNUM = ticketInfo.vipid,
                        XFJLID = xfjlid,
                        SJHM = ticketInfo.param1

                    };
                }
                else
                {
                    if (isSZCP)
                    {
                        // An original sale counts as given when cashierNoOld is non-empty and
                        // flowNoOld is positive. cashierNoOld was set to empty when null, so
                        // reading Length is safe here.
                        if (ticketInfo.cashierNoOld.Length > 0 && ticketInfo.flowNoOld > 0)
                        {
                            //if exists the old sktno and jlbh,then it will resault "it is refund/can not get seqence from db"
                            sb.Length = 0;
                            // ISSZCP refunds also write the member card number, the member type
                            // name in two columns, AREA CN and THHBJ 1. After the insert, the
                            // original sale is flagged FP_THHBJ = 1 in XSJL, or in SKTXSJL when
                            // the XSJL update does not change exactly one row.
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,THFHR,SKTNO_OLD,JLBH_OLD,HYKNO,VIPNUM,GRADE_DIS,GRADE,AREA,THHBJ )");
                            sb.Append("VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:THFHR,:SKTNO_OLD,:JLBH_OLD,:HYKNO,:VIPNUM,:GRADE_DIS,:GRADE,:AREA,:THHBJ)");
                            paramter = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = ticketInfo.flowNo.ToString(),
                                JYSJ = ticketInfo.saleTime,
                                JZRQ = jzrq,
                                SKY = ticketInfo.personID,
                                VIPTYPE = ticketInfo.vipType,
                                VIPID = ticketInfo.vipid,
                                XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                THFHR = oldPersonID,
                                SKTNO_OLD = ticketInfo.cashierNoOld,
                                JLBH_OLD = ticketInfo.flowNoOld.ToString(),
                                HYKNO = ticketInfo.vipNo,
                                VIPNUM = ticketInfo.vipid,
                                GRADE_DIS = ticketInfo.vipTypeName,
                                GRADE = ticketInfo.vipTypeName,
                                AREA = "CN",
                                THHBJ = "1"
                            };

                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                            sb.Length = 0;
                            sb.Append("UPDATE XSJL SET FP_THHBJ = :FP_THHBJ WHERE SKTNO = :SKTNO AND JLBH = :JLBH");

                            paramter = new
                            {
                                FP_THHBJ = "1",
                                SKTNO = ticketInfo.cashierNoOld,
                                JLBH = ticketInfo.flowNoOld
                            };
                            // When the XSJL update changes exactly one row, the SKTXSJL statement
                            // is not run. Only the SKTXSJL attempt can clear the flag.
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                sb.Length = 0;
                                sb.Append("UPDATE SKTXSJL SET FP_THHBJ = :FP_THHBJ WHERE SKTNO = :SKTNO AND JLBH = :JLBH");

                                paramter = new
                                {
                                    FP_THHBJ = "1",
                                    SKTNO = ticketInfo.cashierNoOld,
                                    JLBH = ticketInfo.flowNoOld
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                                {
                                    blflag = false;
                                }
                            }
                        }
                        else
                        {
                            // Non-refund ISSZCP sales write the member card number, the type name
                            // twice and AREA CN, without THFHR or the original till and flow
                            // number.
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,HYKNO,VIPNUM,GRADE_DIS,GRADE,AREA)");
                            sb.Append("VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:HYKNO,:VIPNUM,:GRADE_DIS,:GRADE,:AREA)");
                            // For MySQL the times are written as formatted strings, and member
                            // type and id as -1. Other databases receive the DateTime values and
                            // the request's own member fields.
                            if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                            {
                                paramter = new
                                {
                                    SKTNO = ticketInfo.cashierNo,
                                    JLBH = ticketInfo.flowNo,
                                    JYSJ = ticketInfo.saleTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    JZRQ = jzrq.ToString("yyyy-MM-dd"),
                                    SKY = ticketInfo.personID,
                                    VIPTYPE = -1,
                                    VIPID = -1,
                                    XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                    HYKNO = ticketInfo.vipNo,
                                    VIPNUM = ticketInfo.vipid,
                                    GRADE_DIS = ticketInfo.vipTypeName,
                                    GRADE = ticketInfo.vipTypeName,
                                    AREA = "CN"
                                };
                            }
                            else
                            {
                                paramter = new
                                {
                                    SKTNO = ticketInfo.cashierNo,
                                    JLBH = ticketInfo.flowNo,
                                    JYSJ = ticketInfo.saleTime,
                                    JZRQ = jzrq,
                                    SKY = ticketInfo.personID,
                                    VIPTYPE = ticketInfo.vipType,
                                    VIPID = ticketInfo.vipid,
                                    XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                    HYKNO = ticketInfo.vipNo,
                                    VIPNUM = ticketInfo.vipid,
                                    GRADE_DIS = ticketInfo.vipTypeName,
                                    GRADE = ticketInfo.vipTypeName,
                                    AREA = "CN"
                                };
                            }
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }

                    }
                    else if (!string.IsNullOrEmpty(bz) && bz.Equals("CYRORIX"))
                    {
                        // The CYRORIX statements write the CRM card number and mobile number, JYLX
                        // as the Terminal operation type, and XFJLID. The refund form adds THFHR
                        // and the original till and flow number.
                        if (ticketInfo.cashierNoOld.Length > 0 && ticketInfo.flowNoOld > 0)
                        {
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,THFHR,SKTNO_OLD,JLBH_OLD,VIPNO,SJHM,JYLX,XFJLID)");
                            sb.Append("VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:THFHR,:SKTNO_OLD,:JLBH_OLD,:VIPNO,:SJHM,:JYLX,:XFJLID)");
                            paramter = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = ticketInfo.flowNo.ToString(),
                                JYSJ = ticketInfo.saleTime,
                                JZRQ = jzrq,
                                SKY = ticketInfo.personID,
                                VIPTYPE = viptypeTemp,
                                VIPID = vipidTemp,
                                XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                THFHR = oldPersonID,
                                SKTNO_OLD = ticketInfo.cashierNoOld,
                                JLBH_OLD = ticketInfo.flowNoOld.ToString(),
                                VIPNO = vipno,
                                SJHM = sjhm,
                                JYLX = (int)OrderOptType.Terminal,
                                XFJLID = xfjlid
                            };
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                        else
                        {
                            // Non-refund CYRORIX sales leave out THFHR and the original till and
                            // flow number, but keep the CRM card, the mobile number and XFJLID.
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,VIPNO,SJHM,JYLX,XFJLID)");
                            sb.Append("VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:VIPNO,:SJHM,:JYLX,:XFJLID)");
                            paramter = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = ticketInfo.flowNo.ToString(),
                                JYSJ = ticketInfo.saleTime,
                                JZRQ = jzrq,
                                SKY = ticketInfo.personID,
                                VIPTYPE = viptypeTemp,
                                VIPID = vipidTemp,
                                XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                VIPNO = vipno,
                                SJHM = sjhm,
                                JYLX = (int)OrderOptType.Terminal,
                                XFJLID = xfjlid
                            };
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.CYRERIO.ToString()))
                    {
                        // CYRERIO uses the current time instead of saleTime when orderFunction is
                        // 5.
                        DateTime jysj = ticketInfo.saleTime;
                        if (ticketInfo.orderFunction == 5)
                        {
                            jysj = Convert.ToDateTime(DateTime.Now);
                        }

                        // LBDM starts as S1. A refund, meaning an original sale is given or the
                        // total is negative, uses RS1. Otherwise orderFunction 5, or a first
                        // deposit entry with status 1, gives S3.
                        string LBDM = "S1";
                        if ((ticketInfo.cashierNoOld.Length > 0 && ticketInfo.flowNoOld > 0) || ticketInfo.totalMoney < 0)
                        {
                            LBDM = "RS1";
                            sb.Length = 0;
                            sb.Append(" INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,THFHR,SKTNO_OLD,JLBH_OLD,WBBH,XFJLID,LBDM) ");
                            sb.Append(" VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:THFHR,:SKTNO_OLD,:JLBH_OLD,:WBBH,:XFJLID,:LBDM) ");
                            // In this branch WBBH receives xfjlid and XFJLID receives the order
                            // number.
                            paramter = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = ticketInfo.flowNo.ToString(),
                                JYSJ = jysj,
                                JZRQ = jzrq,
                                SKY = ticketInfo.personID,
                                VIPTYPE = viptypeTemp,
                                VIPID = vipidTemp,
                                XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                THFHR = oldPersonID,
                                SKTNO_OLD = ticketInfo.cashierNoOld,
                                JLBH_OLD = ticketInfo.flowNoOld.ToString(),

                                WBBH = xfjlid,
                                XFJLID = ticketInfo.orderNo,
                                LBDM = LBDM
                            };

                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                        else
                        {
                            if (ticketInfo.orderFunction == 5)
                            {
                                LBDM = "S3";
                            }

                            if (ticketInfo.djdList != null && ticketInfo.djdList.Count > 0)
                            {
                                if (ticketInfo.djdList[0].djdstatus == 1)
                                {
                                    LBDM = "S3";
                                }
                            }
                            // The non-refund CYRERIO statement leaves out THFHR and the original
                            // fields but keeps WBBH, XFJLID and LBDM.
                            sb.Length = 0;
                            sb.Append(" INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,WBBH,XFJLID,LBDM) ");
                            sb.Append(" VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:WBBH,:XFJLID,:LBDM)");
                            paramter = new
                            {
                                SKTNO = ticketInfo.cashierNo,
                                JLBH = ticketInfo.flowNo.ToString(),
                                JYSJ = jysj,
                                JZRQ = jzrq,
                                SKY = ticketInfo.personID,
                                VIPTYPE = viptypeTemp,
                                VIPID = vipidTemp,
                                XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                WBBH = xfjlid,
                                XFJLID = ticketInfo.orderNo,
                                LBDM = LBDM
                            };

                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                    }
                    else
                    {
                        // The default statements include XFJLID except when the request's version
                        // is 805. version must be non-null, because Equals is called on it; a null
                        // value throws into the catch and gives false.
                        if (ticketInfo.cashierNoOld.Length > 0 && ticketInfo.flowNoOld > 0)
                        {

                            //if exists the old sktno and jlbh,then it will resault 遇退货要求录入原交易的问题
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,THFHR,SKTNO_OLD,JLBH_OLD ");
                            if (!ticketInfo.version.Equals("805"))
                            {
                                sb.Append(",XFJLID ");
                            }
                            sb.Append(") VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE,:THFHR,:SKTNO_OLD,:JLBH_OLD ");
                            if (!ticketInfo.version.Equals("805"))
                            {
                                sb.Append(",:XFJLID");
                            }
                            sb.Append(" ) ");
                            // The MySQL objects use the integers parsed earlier: SKY from
                            // personidInt, VIPTYPE from the parsed member type and VIPID from
                            // vipidtran. Times are written as formatted strings.
                            if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                            {
                                paramter = new
                                {
                                    SKTNO = ticketInfo.cashierNo,
                                    JLBH = ticketInfo.flowNo,
                                    JYSJ = ticketInfo.saleTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    JZRQ = jzrq.ToString("yyyy-MM-dd"),
                                    SKY = personidInt,
                                    VIPTYPE = oldPersonIDInt,
                                    VIPID = vipidtran,
                                    XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                    THFHR = oldPersonID,
                                    SKTNO_OLD = ticketInfo.cashierNoOld,
                                    JLBH_OLD = ticketInfo.flowNoOld
                                };
                            }
                            else
                            {
                                // For other databases the two objects differ only in carrying
                                // XFJLID, which matches the column list built for the version.
                                if (ticketInfo.version.Equals("805"))
                                {
                                    paramter = new
                                    {
                                        SKTNO = ticketInfo.cashierNo,
                                        JLBH = ticketInfo.flowNo.ToString(),
                                        JYSJ = ticketInfo.saleTime,
                                        JZRQ = jzrq,
                                        SKY = ticketInfo.personID,
                                        VIPTYPE = viptypeTemp,
                                        VIPID = vipidTemp,
                                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                        THFHR = oldPersonID,
                                        SKTNO_OLD = ticketInfo.cashierNoOld,
                                        JLBH_OLD = ticketInfo.flowNoOld.ToString()
                                    };
                                }
                                else
                                {
                                    paramter = new
                                    {
                                        SKTNO = ticketInfo.cashierNo,
                                        JLBH = ticketInfo.flowNo.ToString(),
                                        JYSJ = ticketInfo.saleTime,
                                        JZRQ = jzrq,
                                        SKY = ticketInfo.personID,
                                        VIPTYPE = viptypeTemp,
                                        VIPID = vipidTemp,
                                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                        THFHR = oldPersonID,
                                        SKTNO_OLD = ticketInfo.cashierNoOld,
                                        JLBH_OLD = ticketInfo.flowNoOld.ToString(),
                                        XFJLID = xfjlid
                                    };
                                }
                            }
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                        else
                        {
                            // The non-refund default statement writes the basic header columns,
                            // plus XFJLID unless the version is 805.
                            sb.Length = 0;
                            sb.Append("INSERT INTO XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE ");
                            if (!ticketInfo.version.Equals("805"))
                            {
                                sb.Append(",XFJLID ");
                            }
                            sb.Append(") VALUES (:SKTNO,:JLBH,:JYSJ,:JZRQ,:SKY,:VIPTYPE,:VIPID,:XSJE ");
                            if (!ticketInfo.version.Equals("805"))
                            {
                                sb.Append(",:XFJLID");
                            }
                            sb.Append(" ) ");
                            if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                            {
                                paramter = new
                                {
                                    SKTNO = ticketInfo.cashierNo,
                                    JLBH = ticketInfo.flowNo,
                                    JYSJ = ticketInfo.saleTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    JZRQ = jzrq.ToString("yyyy-MM-dd"),
                                    SKY = personidInt,
                                    VIPTYPE = oldPersonIDInt,
                                    VIPID = vipidtran,
                                    XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                    XFJLID = xfjlid
                                };
                            }
                            else
                            {
                                if (ticketInfo.version.Equals("805"))
                                {
                                    paramter = new
                                    {
                                        SKTNO = ticketInfo.cashierNo,
                                        JLBH = ticketInfo.flowNo.ToString(),
                                        JYSJ = ticketInfo.saleTime,
                                        JZRQ = jzrq,
                                        SKY = ticketInfo.personID,
                                        VIPTYPE = viptypeTemp,
                                        VIPID = vipidTemp,
                                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney)
                                    };
                                }
                                else
                                {
                                    paramter = new
                                    {
                                        SKTNO = ticketInfo.cashierNo,
                                        JLBH = ticketInfo.flowNo.ToString(),
                                        JYSJ = ticketInfo.saleTime,
                                        JZRQ = jzrq,
                                        SKY = ticketInfo.personID,
                                        VIPTYPE = viptypeTemp,
                                        VIPID = vipidTemp,
                                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                                        XFJLID = xfjlid
                                    };
                                }
                            }
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJL异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_XSJLC
        /// </summary>
        public static bool SaveXSJLC(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one XSJLC row per goods line, using a column set chosen by project code. For
            // some projects it then writes discount and payment split rows per line, and finally
            // the salespeople. blflag stays false once set: after a failed line, later lines still
            // get their XSJLC row but skip the per-line extras, and the salesperson step does not
            // run.
            bool blflag = true;
            int tickInxTER = 0;

            int inxTER = 0;
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            string barCodeTER = "";
            bool isSZCP = false;
            try
            {
                // Same ISSZCP reading as SaveXSJL: only the exact value Y turns it on, and a
                // missing key ends in the catch as false.
                isSZCP = ConfigurationManager.AppSettings["ISSZCP"].Equals("Y"); ;
            }
            catch (Exception)
            {
                isSZCP = false;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    inxTER = ticketInfo.goodsList[j].inx;
                    if (isSZCP)
                    {
                        barCodeTER = ticketInfo.goodsList[j].code;
                        inxTER = ticketInfo.goodsList[j].inx + 1;
                    }
                    else
                    {
                        barCodeTER = ticketInfo.goodsList[j].barcode;
                    }
                    DataTable dtc = new DataTable();
                    // Source 7 always looks the goods up in SPXX, whereas SaveORDER_ITEM does so
                    // only when a field is missing. The barcode found replaces the value chosen
                    // above, and the code is written back onto the goods line.
                    if (ticketInfo.ddly == 7)
                    {
                        sb.Length = 0;
                        sb.AppendLine(" SELECT SPCODE,BARCODE FROM SPXX WHERE SP_ID=:SP_ID");
                        paramter = new
                        {
                            SP_ID = ticketInfo.goodsList[j].id
                        };
                        if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("SOLVEVAN"))
                        {
                            dtc = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId_virtual);
                        }
                        else
                        {
                            dtc = DbHelper.SelectAll(sb.ToString(), paramter);
                        }
                        if (dtc != null && dtc.Rows.Count > 0)
                        {
                            barCodeTER = DbUtils.GetString(dtc.Rows[0]["BARCODE"]);
                            ticketInfo.goodsList[j].code = DbUtils.GetString(dtc.Rows[0]["SPCODE"]); ;
                        }

                    }


                    sb.Length = 0;

                    // SOLVEVAN adds SPJX fixed at 1. CRM adds CRMINX equal to INX, MBYH 0, CRMYHJE
                    // from crmPreferentialAmount (which GetSkfs fills) and BRANDORDERNO as the
                    // order number. XSJE here is the line amount itself, while ORDER_ITEM stores
                    // amount plus discount.
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("SOLVEVAN"))
                    {
                        sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,DEPTID,SPJX)");
                        sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:DEPTID,:SPJX)");
                        paramter = new
                        {
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = ticketInfo.flowNo.ToString(),
                            TCKT_INX = ticketInfo.goodsList[j].tickInx,
                            INX = inxTER,
                            SP_ID = ticketInfo.goodsList[j].id,
                            BARCODE = barCodeTER,
                            LSDJ = CommonUtils.MoneyToString(ticketInfo.goodsList[j].price),
                            XSSL = ticketInfo.goodsList[j].count,
                            XSJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].amount),
                            ZKJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].discount),
                            YHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].preferentialAmount),
                            DEPTID = ticketInfo.goodsList[j].deptId,
                            SPJX = 1
                        };
                    }

                    else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.CRM.ToString()))
                    {
                        sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,DEPTID,CRMINX,MBYH,CRMYHJE,BRANDORDERNO)");
                        sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:DEPTID,:CRMINX,:MBYH,:CRMYHJE,:BRANDORDERNO)");
                        paramter = new
                        {
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = ticketInfo.flowNo.ToString(),
                            TCKT_INX = ticketInfo.goodsList[j].tickInx,
                            INX = inxTER,
                            SP_ID = ticketInfo.goodsList[j].id,
                            BARCODE = barCodeTER,
                            LSDJ = CommonUtils.MoneyToString(ticketInfo.goodsList[j].price),
                            XSSL = ticketInfo.goodsList[j].count,
                            XSJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].amount),
                            ZKJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].discount),
                            YHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].preferentialAmount),
                            DEPTID = ticketInfo.goodsList[j].deptId,
                            CRMINX = inxTER,
                            MBYH = 0,
                            CRMYHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].crmPreferentialAmount),
                            BRANDORDERNO = ticketInfo.orderNo
                        };
                    }
                    else
                    {
                        sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,DEPTID)");
                        sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:DEPTID)");
                        paramter = new
                        {
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = ticketInfo.flowNo.ToString(),
                            TCKT_INX = ticketInfo.goodsList[j].tickInx,
                            INX = inxTER,
                            SP_ID = ticketInfo.goodsList[j].id,
                            BARCODE = barCodeTER,
                            LSDJ = CommonUtils.MoneyToString(ticketInfo.goodsList[j].price),
                            XSSL = ticketInfo.goodsList[j].count,
                            XSJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].amount),
                            ZKJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].discount),
                            YHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].preferentialAmount),
                            DEPTID = ticketInfo.goodsList[j].deptId
                        };
                    }
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                    // Discount rows are written only for the BREAD, FENNOLOR and ElveTra projects.
                    // Payment split rows are written only for BREAD.
                    if (blflag && (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.FENNOLOR.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.ElveTra.ToString()))))
                    {
                        blflag = false;
                        // These discount rows are keyed by till and flow number, whereas
                        // ORDER_ITEM_DISC rows are keyed by order number.
                        blflag = SaveXSJLC_ZK(_dataProvider, ticketInfo.cashierNo, ticketInfo.flowNo, ticketInfo.ddly, ticketInfo.goodsList[j]);
                    }

                    if (blflag && (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()))))
                    {
                        blflag = false;
                        blflag = SaveXSJLC_SKFS(_dataProvider, ticketInfo, ticketInfo.goodsList[j]);
                    }
                }
                // For projects other than GARDELIX, a null salerInfoList throws inside SaveXSJLT,
                // which returns false, and this method then reports false too.
                if (blflag)
                {
                    blflag = false;
                    // GARDELIX writes salespeople through its own XSJLT saver.
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.GARDELIX.ToString()))
                    {
                        //此处调用的SaveXSJLT函数是重载了OrderProc_HZDS类中的。
                        blflag = OrderService.Order.GARDELIX.OrderProc_GARDELIX.SaveXSJLT(_dataProvider, ticketInfo, -1, -1);
                    }
                    else
                    {
                        blflag = SaveXSJLT(_dataProvider, ticketInfo, -1, -1);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLC异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_XSJLC  for 705
        /// </summary>
        public static bool SaveXSJLC_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // The 705 client's variant. It writes the goods code into BARCODE and the department
            // code into DEPTID. BZ (remark) is added only for Quareren.
            bool blflag = true;
            string projectCode = VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, "105");
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    DataTable dtc = new DataTable();
                    sb.Length = 0;
                    sb.Append(" INSERT INTO XSJLC(SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,LSDJ,XSSL,XSJE,DEPTID,ZKJE,YHJE");
                    if (!string.IsNullOrEmpty(projectCode)&&(projectCode.Equals(CommonService.PubData.ProjectCode.Quareren.ToString())))
                        sb.Append(",BZ");
                    sb.Append(")");

                    sb.Append(" VALUES(:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:DEPTID,:ZKJE,:YHJE");
                    if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.Quareren.ToString())))
                        sb.Append(",:BZ");
                    sb.Append(")");

                    // JLBH is the flow number cast to int, and money fields go through
                    // MoneyToDouble instead of MoneyToString. The BZ value is in every parameter
                    // object, but the statement names it only for Quareren.
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = (int)ticketInfo.flowNo,
                        TCKT_INX = ticketInfo.goodsList[j].tickInx,
                        INX = ticketInfo.goodsList[j].inx,
                        SP_ID = ticketInfo.goodsList[j].id,
                        BARCODE = ticketInfo.goodsList[j].code,
                        LSDJ = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].price),
                        XSSL = ticketInfo.goodsList[j].count,
                        XSJE = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].amount),
                        DEPTID = ticketInfo.goodsList[j].deptCode,
                        ZKJE = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].discount),
                        YHJE = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].preferentialAmount),
                        BZ=ticketInfo.goodsList[j].remark
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                        LogHelper.Info("SaveXSJLC失败了！", "");
                    }

                    // Each line whose insert succeeded gets its discount rows. Once any step
                    // fails, later lines still insert their XSJLC row but skip discounts, and the
                    // salespeople are not written.
                    if (blflag)
                    {
                        blflag = false;
                        blflag = SaveXSJLC_ZK(_dataProvider, ticketInfo.cashierNo, ticketInfo.flowNo, ticketInfo.ddly, ticketInfo.goodsList[j]);
                    }
                }

                if (blflag)
                {
                    blflag = false;
                    blflag = SaveXSJLT_705(_dataProvider, ticketInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLC异常！", ex);
                blflag = false;
            }
            return blflag;

        }//SaveXSJLC_705

        /// <summary>
        /// 转SQL_XSJLT_705
        /// </summary>
        public static bool SaveXSJLT_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one XSJLT row per salesperson, with the flow number cast to int and
            // personDeptId bound as it is. A null salerInfoList throws into the catch and gives
            // false. A failed insert clears the flag and the loop continues.
            bool blflag = true;
            MsgInfo msgInfo = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int k = 0; k < ticketInfo.salerInfoList.Count; k++)
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJLT(SKTNO, JLBH, TCKT_INX, YYY, DEPTID)");
                    sb.Append(" VALUES (:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = (int)ticketInfo.flowNo,
                        TCKT_INX = ticketInfo.salerInfoList[k].tickInx,
                        YYY = ticketInfo.salerInfoList[k].personId,
                        DEPTID = ticketInfo.salerInfoList[k].personDeptId
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLT_705异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_XSJLC 805版本
        /// </summary>
        public static bool SaveXSJLC_805(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes XSJLC with a discount type, the store id and two discount-slip columns fixed
            // at 0 instead of DEPTID. It writes no discount, payment or salesperson rows. ZKLX
            // comes from the first discount's type, or 0 when the line has none. A failed insert
            // clears the flag and the loop continues.
            bool blflag = true;
            int tickInxTER = 0;
            int inxTER = 0;
            string barCodeTER = "";
            string projectCode = VELLAVANProc.GetProjectCode("", "105");

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    sb.Length = 0;
                    // INX is the line index unchanged; there is no ISSZCP shift in this variant.
                    inxTER = ticketInfo.goodsList[j].inx;
                    DataTable dtc = new DataTable();
                    // Source 7 reads barcode and code from SPXX as SaveXSJLC does. Other sources
                    // use the line's own barcode.
                    if (ticketInfo.ddly == 7)
                    {
                        sb.Length = 0;
                        sb.AppendLine(" SELECT SPCODE,BARCODE FROM SPXX WHERE SP_ID=:SP_ID");
                        paramter = new
                        {
                            SP_ID = ticketInfo.goodsList[j].id
                        };
                        if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals("SOLVEVAN"))
                        {
                            dtc = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId_virtual);
                        }
                        else
                        {
                            dtc = DbHelper.SelectAll(sb.ToString(), paramter);
                        }
                        if (dtc != null && dtc.Rows.Count > 0)
                        {
                            barCodeTER = DbUtils.GetString(dtc.Rows[0]["BARCODE"]);
                            ticketInfo.goodsList[j].code = DbUtils.GetString(dtc.Rows[0]["SPCODE"]); ;
                        }

                    }
                    else
                    {
                        barCodeTER = ticketInfo.goodsList[j].barcode;
                    }

                    int zklx = 0;
                    if (ticketInfo.goodsList[j].discList != null && ticketInfo.goodsList[j].discList.Count > 0)
                    {
                        zklx = ticketInfo.goodsList[j].discList[0].discType;
                    }
                    sb.Length = 0;
                    sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,ZKLX,FDBH,ZKDBH,ZKDINX)");
                    sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:ZKLX,:FDBH,:ZKDBH,:ZKDINX)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = ticketInfo.goodsList[j].tickInx,
                        INX = inxTER,
                        SP_ID = ticketInfo.goodsList[j].id,
                        BARCODE = barCodeTER,
                        LSDJ = CommonUtils.MoneyToString(ticketInfo.goodsList[j].price),
                        XSSL = ticketInfo.goodsList[j].count,
                        XSJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].amount),
                        ZKJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].discount),
                        YHJE = CommonUtils.MoneyToString(ticketInfo.goodsList[j].preferentialAmount),
                        ZKLX = zklx,
                        FDBH = ticketInfo.storeId,
                        ZKDBH = 0,
                        ZKDINX = 0
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLC异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 更新原交易状态
        /// </summary>
        public static bool UpdateOldXSJL(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Flags the original sale of a refund with FP_THHBJ = 1, trying XSJL first and then
            // SKTXSJL when that update does not change exactly one row. With no original sale
            // (empty cashierNoOld or a flowNoOld that is not positive) it does nothing and returns
            // true. cashierNoOld must be non-null, since its Length is read.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();

                if (ticketInfo.cashierNoOld.Length > 0 && ticketInfo.flowNoOld > 0)
                {
                    sb.Length = 0;
                    sb.Append("UPDATE XSJL SET FP_THHBJ = :FP_THHBJ WHERE SKTNO = :SKTNO AND JLBH = :JLBH");

                    paramter = new
                    {
                        FP_THHBJ = "1",
                        SKTNO = ticketInfo.cashierNoOld,
                        JLBH = ticketInfo.flowNoOld
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        sb.Length = 0;
                        sb.Append("UPDATE SKTXSJL SET FP_THHBJ = :FP_THHBJ WHERE SKTNO = :SKTNO AND JLBH = :JLBH");

                        paramter = new
                        {
                            FP_THHBJ = "1",
                            SKTNO = ticketInfo.cashierNoOld,
                            JLBH = ticketInfo.flowNoOld
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            blflag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UpdateOldXSJL异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 记录在线交易
        /// </summary>
        public static bool SaveOrderOnline(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Inserts the ORDERTOXSJL row that links an order number, and its original order
            // number, to the till and flow number of its sale. CheckOrderOnline and
            // CheckOrderToOpenOrder follow this link to find the sale.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();
                sb.Length = 0;
                sb.Append("INSERT INTO ORDERTOXSJL(SKTNO,JLBH,ORDERNO,ORDERNO_OLD)");
                sb.Append("VALUES (:SKTNO,:JLBH,:ORDERNO,:ORDERNO_OLD)");
                paramter = new
                {
                    SKTNO = ticketInfo.cashierNo,
                    JLBH = ticketInfo.flowNo.ToString(),
                    ORDERNO = ticketInfo.orderNo,
                    ORDERNO_OLD = ticketInfo.oldOrderNo
                };

                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                {
                    blflag = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveOrderOnline异常！", ex);
                blflag = false;
            }
            return blflag;
        }//SaveOrderOnline

        /// <summary>
        /// 将付款明细按比例分配至商品
        /// </summary>
        public static List<GoodsPamentData> ProportionPaymentToGoods_801(R_PosOrderInfo ticketInfo)
        {
            //list按比例分配到商品中
            List<GoodsPamentData> moneybox = null;
            // Returns null without splitting when there are no payments or goods, or when the
            // first line already has split data. Otherwise the split entries go into a new list
            // returned to the caller, not into the goods lines.
            if (!(ticketInfo.payList != null && ticketInfo.payList.Count > 0 && ticketInfo.goodsList != null) || !(ticketInfo.goodsList.Count > 0) ||
                ticketInfo.goodsList[0].goodsPamentDataList != null && ticketInfo.goodsList[0].goodsPamentDataList.Count > 0)
                return moneybox;

            try
            {
                GoodsPamentData data = null;
                moneybox = new List<GoodsPamentData>();
                foreach (R_PosOrderPayItemInfo pay in ticketInfo.payList)
                {
                    int skjetemp = 0;
                    // Each line except the last gets RoundMoney of its net amount (amount minus
                    // discount) over totalMoney, times the payment. The last line takes the rest,
                    // so each payment's shares add up to its money. Example: net lines of 400 and
                    // 600 on a total of 1000 with a payment of 300: the first gets 120, the last
                    // 300 - 120 = 180.
                    for (int i = 0; i <= ticketInfo.goodsList.Count - 1; i++)
                    {
                        R_PosGoodsItemInfo goods = ticketInfo.goodsList[i];
                        // pay.id is parsed as an integer. A non-numeric id throws, and the catch
                        // returns the list built so far.
                        data = GetMoneyDataFromGoods_801(moneybox, int.Parse(pay.id), goods);

                        if (i == ticketInfo.goodsList.Count - 1)
                        {

                            data.Skje = data.Skje + (pay.money - skjetemp);
                            skjetemp = pay.money;
                        }
                        else
                        {
                            double skjefp = (double)(goods.amount - goods.discount) / (double)ticketInfo.totalMoney;
                            int skjetemp_s = CommonUtils.RoundMoney(skjefp * pay.money);
                            data.Skje = data.Skje + skjetemp_s;
                            skjetemp = skjetemp + skjetemp_s;
                        }
                    }
                }
            }
            catch (Exception ey)
            {
                LogHelper.Error("ProportionPaymentToGoods操作异常！flowNo=" + ticketInfo.flowNo, ey);
            }
            return moneybox;
        }//ProportionPaymentToGoods

        /// <summary>
        /// 按支付类型从goods获取GoodsPamentData数据
        /// </summary>
        private static GoodsPamentData GetMoneyDataFromGoods_801(List<GoodsPamentData> moneybox, int skfsCode, R_PosGoodsItemInfo goods)
        {
            // Same find-or-create as GetMoneyDataFromGoods, but the match ignores the goods guid.
            // Two lines with the same goods id, line index and ticket index share one entry.
            foreach (GoodsPamentData data in moneybox)
            {
                if (data.Id == skfsCode && data.GoodsId == goods.id && data.Inx == goods.inx && data.TckInx == goods.tickInx)
                {
                    return data;
                }
            }
            GoodsPamentData newdata = new GoodsPamentData();
            newdata.Id = skfsCode;
            newdata.GoodsId = goods.id;
            newdata.Skje = 0;
            newdata.Inx = goods.inx;
            newdata.TckInx = goods.tickInx;
            newdata.DeptId = goods.deptId;

            moneybox.Add(newdata);
            return newdata;
        }

        /// <summary>
        /// 转SQL_XSJLC_SKFS705
        /// </summary>
        public static bool SaveXSJLC_SKFS(DataProvider.IDataProvider dataProvider, R_PosOrderInfo ticketInfo, List<GoodsPamentData> goodsPaments)
        {
            // Writes one XSJLC_SKFS row per entry of a split list, such as the one
            // ProportionPaymentToGoods_801 returns. Ticket index, line index, goods id and payment
            // id come from each entry. A null list returns false before anything is written.
            int executeResult = -1;
            if (goodsPaments == null) return false;
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            try
            {
                foreach (GoodsPamentData data in goodsPaments)
                {
                    sb.Length = 0;
                    sb.Append("insert into XSJLC_SKFS(SKTNO,JLBH,TCKT_INX,INX,SKFS,SKJE,SP_ID)");
                    sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SKFS,:SKJE,:SP_ID)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = data.TckInx,
                        INX = data.Inx,
                        SKFS = data.Id,
                        SKJE = CommonUtils.MoneyToString(data.Skje),
                        SP_ID = data.GoodsId
                    };
                    executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), paramter);

                    if (executeResult != 1)
                    {
                        LogHelper.Error("XSJLC_SKFS保存失败！JLBH=" + ticketInfo.flowNo.ToString(), null);
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("XSJLC_SKFS保存异常！JLBH=" + ticketInfo.flowNo.ToString(), ex);
                return true;
            }
            return true;
        }

        /// <summary>
        /// 转SQL_XSJLC_SKFS805
        /// </summary>
        public static bool SaveXSJLC_SKFS(DataProvider.IDataProvider dataProvider, R_PosOrderInfo ticketInfo, R_PosGoodsItemInfo goods)
        {
            // Per-line form: writes one XSJLC_SKFS row per entry of goods.goodsPamentDataList,
            // which ProportionPaymentToGoods fills. A null list returns true with nothing written.
            // The first failed insert, or an exception, is logged and returns false. SaveXSJLC
            // calls this for the BREAD project.
            int executeResult = -1;
            if (goods.goodsPamentDataList == null)
            {
                return true;
            }

            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            try
            {

                foreach (R_PosGoodsPamentData data in goods.goodsPamentDataList)
                {
                    sb.Length = 0;
                    sb.Append("insert into XSJLC_SKFS(SKTNO,JLBH,TCKT_INX,INX,SKFS,SKJE,SP_ID)");
                    sb.Append("values (:SKTNO,:JLBH,:TCKT_INX,:INX,:SKFS,:SKJE,:SP_ID)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = goods.tickInx,
                        INX = goods.inx,
                        SKFS = data.id,
                        SKJE = CommonUtils.MoneyToString(data.skje),
                        SP_ID = goods.id
                    };
                    executeResult = DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), paramter);

                    if (executeResult != 1)
                    {
                        LogHelper.Error("XSJLC_SKFS保存失败！SKTNO=" + ticketInfo.cashierNo + ",JLBH=" + ticketInfo.flowNo.ToString(), null);
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("XSJLC_SKFS保存异常！SKTNO=" + ticketInfo.cashierNo + ",JLBH=" + ticketInfo.flowNo.ToString(), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转SQL_XSJLT
        /// </summary>
        public static bool SaveXSJLT(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, int deptid, int tickInx)
        {
            // Writes one XSJLT row per salesperson for the till and flow number, with personDeptId
            // written as text. A null salerInfoList throws into the catch and gives false. A
            // failed insert clears the flag and the loop continues.
            bool blflag = true;
            MsgInfo msgInfo = null;
            try
            {

                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i < ticketInfo.salerInfoList.Count; i++)
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJLT(SKTNO, JLBH, TCKT_INX, YYY, DEPTID)");
                    sb.Append("VALUES (:SKTNO,:JLBH,:TCKT_INX,:YYY,:DEPTID)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        TCKT_INX = ticketInfo.salerInfoList[i].tickInx,
                        YYY = ticketInfo.salerInfoList[i].personId,
                        DEPTID = ticketInfo.salerInfoList[i].personDeptId.ToString()
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLT异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_XSJLM
        /// </summary>
        public static bool SaveXSJLM(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one XSJLM row per payment: SKJE is money minus extraMoney and YYJE is
            // extraMoney. Example: money 5000 with extraMoney 200 gives SKJE from 4800 and YYJE
            // from 200. The subtraction applies to every source, whereas SaveORDER_PAY subtracts
            // only for source 8. The first failed insert is logged and returns false.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i <= ticketInfo.payList.Count - 1; i++)
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO XSJLM(SKTNO, JLBH, SKFS,SKJE,YYJE)");
                    sb.Append("VALUES (:SKTNO,:JLBH,:SKFS,:SKJE,:YYJE)");

                    // MySQL receives the amounts as doubles, other databases as their text form.
                    // The payment id is parsed as an integer in both; a non-numeric id throws into
                    // the catch.
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                    {
                        paramter = new
                        {
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = (int)ticketInfo.flowNo,
                            SKFS = int.Parse(ticketInfo.payList[i].id),
                            SKJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].money - ticketInfo.payList[i].extraMoney),
                            YYJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].extraMoney)
                        };
                    }
                    else
                    {
                        paramter = new
                        {
                            SKTNO = ticketInfo.cashierNo,
                            JLBH = (int)ticketInfo.flowNo,
                            SKFS = int.Parse(ticketInfo.payList[i].id),
                            SKJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].money - ticketInfo.payList[i].extraMoney).ToString(),
                            YYJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].extraMoney).ToString()
                        };
                    }
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        LogHelper.Info("SaveXSJLM失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLM异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_YHXSJL
        /// </summary>
        public static bool SaveYHXSJL(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Writes one YHXSJL row per bank or third-party payment. Before binding, empty fields
            // of each yhkList entry are filled with zero placeholders on the entry itself. INX
            // counts from 1 here, whereas ORDER_PAYMENT_DETAIL counts from 0. The first failed
            // insert is logged and returns false.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i <= ticketInfo.yhkList.Count - 1; i++)
                {
                    // JYLX is 1 for a sale and 2 for a refund.
                    int sumtype = 1;
                    if (ticketInfo.totalMoney < 0)
                    {
                        sumtype = 2;
                    }

                    string skno = ticketInfo.cashierNo;//收款台
                    long jlbh = ticketInfo.flowNo;//流水号
                    // For deposit refunds, meaning orderFunction 1 whose first deposit entry has
                    // status 2, and for orderFunction 6, the row is filed under the original till
                    // and flow number instead of the current ones.
                    if ((ticketInfo.orderFunction == 1 && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0 && ticketInfo.djdList[0].djdstatus == 2)
                        || ticketInfo.orderFunction == 6)
                    {
                        skno = ticketInfo.cashierNoOld;//收款台
                        jlbh = ticketInfo.flowNoOld;//流水号
                    }

                    DateTime jysj = DateTime.Now;
                    if (!string.IsNullOrEmpty(ticketInfo.yhkList[i].jysj) && ticketInfo.yhkList[i].jysj.Length == 14)
                    {
                        jysj = System.DateTime.ParseExact(ticketInfo.yhkList[i].jysj, "yyyyMMddHHmmss", null);
                    }

                    // An empty card number becomes ten zeros.
                    string kh = ticketInfo.yhkList[i].payno;//卡号
                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].payno))
                    {
                        kh = "0000000000";
                    }
                    string dh = ticketInfo.orderNo;
                    // A card number longer than 20 characters is treated as an order reference:
                    // XYKKH becomes ten zeros and ORDERNO takes the card value, cut to 64
                    // characters. Example: a 30-character payno gives an XYKKH of ten zeros and an
                    // ORDERNO equal to that payno.
                    if (!string.IsNullOrEmpty(ticketInfo.yhkList[i].payno) && ticketInfo.yhkList[i].payno.Length > 20)
                    {
                        kh = "0000000000";
                        dh = ticketInfo.yhkList[i].payno;
                        if (!string.IsNullOrEmpty(dh) && dh.Length > 64)
                        {
                            dh = dh.Substring(0, 64);
                        }
                    }
                    // An original serial longer than six characters is replaced by six zeros, not
                    // shortened.
                    if (!string.IsNullOrEmpty(ticketInfo.yhkList[i].jylsh_old) && ticketInfo.yhkList[i].jylsh_old.Length > 6)
                    {
                        ticketInfo.yhkList[i].jylsh_old = "000000";
                    }
                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].shh))
                    {
                        ticketInfo.yhkList[i].shh = "000000000000000";
                    }
                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].zdh))
                    {
                        ticketInfo.yhkList[i].zdh = "0000";
                    }

                    // sdhh is padded on the right to eight characters with zeros, so 123 becomes
                    // 12300000. Longer values are kept whole.
                    if (!string.IsNullOrEmpty(ticketInfo.yhkList[i].sdhh))
                    {
                        ticketInfo.yhkList[i].sdhh = ticketInfo.yhkList[i].sdhh.PadRight(8, '0');
                    }
                    else
                    {
                        ticketInfo.yhkList[i].sdhh = "00000000";
                    }

                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].jylsh))
                    {
                        ticketInfo.yhkList[i].jylsh = "000000";
                    }
                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].sdhName))
                    {
                        ticketInfo.yhkList[i].sdhName = "0";
                    }
                    if (string.IsNullOrEmpty(ticketInfo.yhkList[i].jylsh_old))
                    {
                        ticketInfo.yhkList[i].jylsh_old = "000000";
                    }

                    sb.Length = 0;
                    sb.Append("INSERT INTO YHXSJL(FDBH,SKTNO,JLBH,JYSJ,XYKKH,INX,JZRQ,SHH,ZDH,YHKTYPE,JYLSH,JYLX,JYJE,JYLSH_OLD,NWKBJ,CKH,CXH,ORDERNO,CODE,SDHH )");
                    sb.Append("VALUES (:FDBH,:SKTNO,:JLBH,:JYSJ,:XYKKH,:INX,:JZRQ,:SHH,:ZDH,:YHKTYPE,:JYLSH,:JYLX,:JYJE,:JYLSH_OLD,:NWKBJ,:CKH,:CXH,:ORDERNO,:CODE,:SDHH)");
                    // JZRQ is today's date from the clock, not the request's jzrq. JLBH is cast to
                    // int, and CODE is the payment id parsed as an integer.
                    paramter = new
                    {
                        FDBH = ticketInfo.storeId,
                        SKTNO = skno,
                        JLBH = (int)jlbh,
                        JYSJ = jysj,
                        XYKKH = kh,
                        INX = i + 1,
                        JZRQ = Convert.ToDateTime(DateTime.Now).Date,
                        SHH = ticketInfo.yhkList[i].shh,
                        ZDH = ticketInfo.yhkList[i].zdh,
                        YHKTYPE = ticketInfo.yhkList[i].sdhName,
                        JYLSH = ticketInfo.yhkList[i].jylsh,
                        JYLX = sumtype,
                        JYJE = CommonUtils.MoneyToDouble(ticketInfo.yhkList[i].money).ToString(),
                        JYLSH_OLD = ticketInfo.yhkList[i].jylsh_old,
                        NWKBJ = ticketInfo.yhkList[i].nwkbj,
                        CKH = ticketInfo.yhkList[i].ckh,
                        CXH = ticketInfo.yhkList[i].cxh,
                        ORDERNO = dh,
                        CODE = int.Parse(ticketInfo.yhkList[i].id),
                        SDHH = ticketInfo.yhkList[i].sdhh
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        LogHelper.Info("SaveYHXSJL失败！", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveYHXSJL异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 更新定金单状态
        /// </summary>
        public static bool UPDATESKTDJD(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            // Closes deposit slips used by this sale. For orderFunction 5 the slip is the one
            // whose ORDERNO equals this order: it gets status 2 and balance 0, its SKTDJD_SK
            // balances are set to zero, and one SKTDJD_CLJL record is written per payment row. For
            // other functions, each deposit entry with status 1 is set to status 2, its used
            // amount is recorded and taken off the matching SKTDJD_SK balance.
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                if (ticketInfo.orderFunction == 5)
                {
                    sb.Length = 0;
                    sb.Append(" update SKTDJD set STATUS=:STATUS,XS_CLSJ=:XS_CLSJ,XS_VELLAVAN=:XS_VELLAVAN,XS_SKY=:XS_SKY,XS_JZRQ=:XS_JZRQ,XS_SKJLBH = :XS_SKJLBH,YE = :YE,LBDM = :LBDM where ORDERNO=:ORDERNO");
                    paramter = new
                    {
                        STATUS = 2,
                        XS_CLSJ = Convert.ToDateTime(DateTime.Now),
                        XS_VELLAVAN = ticketInfo.cashierNo,
                        XS_SKY = ticketInfo.personID,
                        XS_JZRQ = ticketInfo.jzrq,
                        XS_SKJLBH = (int)ticketInfo.flowNo,
                        YE = 0,
                        ORDERNO = ticketInfo.orderNo,
                        LBDM = "S3"
                    };
                    // This update, like the SKTDJD_SK updates, counts any non-negative row count
                    // as success, so zero matching rows pass. The JLBH lookup that follows is what
                    // detects a missing slip.
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) < 0)
                    {
                        LogHelper.Info("UPDATESKTDJD失败！", "");
                        blflag = false;
                    }

                    long lsh = -1;
                    if (blflag)
                    {
                        sb.Length = 0;
                        sb.Append("select JLBH from SKTDJD WHERE ORDERNO = :ORDERNO ");
                        paramter = new
                        {
                            ORDERNO = ticketInfo.orderNo
                        };
                        // The slip's JLBH links SKTDJD to SKTDJD_SK and SKTDJD_CLJL. The lookup
                        // passes ticketInfo.storeId as the store argument of SelectAll.
                        DataTable dtc = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId);
                        if (dtc != null && dtc.Rows.Count > 0)
                        {
                            // lsh stays -1 when the slip is missing, but blflag is then false and
                            // the later steps do not run.
                            lsh = DbUtils.GetInt64(dtc.Rows[0]["JLBH"]);
                        }
                        else
                        {
                            LogHelper.Info("查SKTDJD失败！", "");
                            blflag = false;
                        }
                    }

                    if (blflag)
                    {
                        sb.Length = 0;
                        sb.Append(" update SKTDJD_SK set YE = :YE where JLBH=:JLBH");
                        paramter = new
                        {
                            JLBH = lsh.ToString(),
                            YE = 0
                        };
                        // One statement sets the balance of every SKTDJD_SK row of the slip to 0.
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) < 0)
                        {
                            LogHelper.Info("UPDATESKTDJD_SK失败！", "");
                            blflag = false;
                        }
                    }

                    if (blflag)
                    {
                        sb.Length = 0;
                        // The payment rows are read back after being zeroed, and each one gets a
                        // processing record that copies its SKFSID and writes SKJE as 0. No
                        // SKTDJD_SK rows for the slip counts as failure.
                        sb.Append("SELECT JLBH,SKFSID,SKJE,YE FROM SKTDJD_SK  WHERE JLBH = :JLBH ");
                        paramter = new
                        {
                            JLBH = lsh.ToString()
                        };
                        DataTable dtemp = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId);
                        if (dtemp != null && dtemp.Rows.Count > 0)
                        {
                            for (int j = 0; j < dtemp.Rows.Count; j++)
                            {
                                sb.Length = 0;
                                sb.Append(" INSERT INTO SKTDJD_CLJL(JLBH,XS_JZRQ,CLSJ,XS_SKY,XS_VELLAVAN,XS_SKTJLBH,SKFSID,SKJE)");
                                sb.Append(" VALUES(:JLBH,:XS_JZRQ,:CLSJ,:XS_SKY,:XS_VELLAVAN,:XS_SKTJLBH,:SKFSID,:SKJE)");
                                paramter = new
                                {
                                    JLBH = lsh.ToString(),
                                    XS_JZRQ = ticketInfo.jzrq,
                                    CLSJ = Convert.ToDateTime(DateTime.Now),
                                    XS_SKY = ticketInfo.cashierNo,
                                    XS_VELLAVAN = ticketInfo.personID,
                                    XS_SKTJLBH = (int)ticketInfo.flowNo,
                                    SKFSID = DbUtils.GetInt(dtemp.Rows[j]["SKFSID"]),
                                    SKJE = 0,
                                    YE = DbUtils.GetDouble(dtemp.Rows[j]["SKJE"])
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                                {
                                    LogHelper.Info("定金单处理记录失败！", "");
                                    blflag = false;
                                }
                            }

                        }
                        else
                        {
                            LogHelper.Info("查SKTDJD失败！", "");
                            blflag = false;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i <= ticketInfo.djdList.Count - 1; i++)
                    {
                        // Entries with other statuses are skipped. Once blflag is false, later
                        // entries still run this first update but skip the lookup, record and
                        // balance steps.
                        if (ticketInfo.djdList[i].djdstatus == 1)
                        {
                            sb.Length = 0;
                            sb.Append(" update SKTDJD set XS_CLSJ=:XS_CLSJ,XS_VELLAVAN=:XS_VELLAVAN,XS_SKY=:XS_SKY,XS_JZRQ=:XS_JZRQ,STATUS=:STATUS,XS_SKJLBH = :XS_SKJLBH,YE = :YE,LBDM = :LBDM where ORDERNO=:ORDERNO ");
                            paramter = new
                            {
                                XS_CLSJ = Convert.ToDateTime(DateTime.Now),
                                XS_VELLAVAN = ticketInfo.cashierNo,
                                XS_SKY = ticketInfo.personID,
                                XS_JZRQ = ticketInfo.jzrq,
                                STATUS = 2,
                                YE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].ye),
                                XS_SKJLBH = (int)ticketInfo.flowNo,
                                ORDERNO = ticketInfo.djdList[i].djdOrderno,
                                LBDM = "S3"
                            };
                            // Unlike the orderFunction 5 path, this update must change exactly one
                            // row.
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                LogHelper.Info("UPDATESKTDJD失败！", "");
                                blflag = false;
                            }

                            long lsh = -1;
                            if (blflag)
                            {
                                sb.Length = 0;
                                sb.Append("select JLBH from SKTDJD WHERE ORDERNO = :ORDERNO ");
                                paramter = new
                                {
                                    ORDERNO = ticketInfo.djdList[i].djdOrderno
                                };

                                DataTable dtc = DbHelper.SelectAll(sb.ToString(), paramter, ticketInfo.storeId);
                                if (dtc != null && dtc.Rows.Count > 0)
                                {
                                    lsh = DbUtils.GetInt64(dtc.Rows[0]["JLBH"]);
                                }
                                else
                                {
                                    LogHelper.Info("查SKTDJD失败！", "");
                                    blflag = false;
                                    // A slip that cannot be found stops the loop, and later
                                    // entries are not processed.
                                    break;
                                }
                            }

                            if (blflag)
                            {
                                sb.Length = 0;
                                sb.Append(" INSERT INTO SKTDJD_CLJL(JLBH,XS_JZRQ,CLSJ,XS_SKY,XS_VELLAVAN,XS_SKTJLBH,SKFSID,SKJE)");
                                sb.Append(" VALUES(:JLBH,:XS_JZRQ,:CLSJ,:XS_SKY,:XS_VELLAVAN,:XS_SKTJLBH,:SKFSID,:SKJE)");
                                paramter = new
                                {
                                    JLBH = lsh.ToString(),
                                    XS_JZRQ = ticketInfo.jzrq,
                                    CLSJ = Convert.ToDateTime(DateTime.Now),
                                    XS_SKY = ticketInfo.cashierNo,
                                    XS_VELLAVAN = ticketInfo.personID,
                                    XS_SKTJLBH = (int)ticketInfo.flowNo,
                                    SKFSID = ticketInfo.djdList[i].djdskfsCode,
                                    SKJE = 0,
                                    YE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].usedMoney)
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                                {
                                    LogHelper.Info("SKTDJD_CLJL失败！", "");
                                    blflag = false;
                                }
                            }

                            if (blflag)
                            {
                                sb.Length = 0;
                                // The balance is reduced in place by the used amount for that
                                // payment method: a YE of 300 with usedMoney converting to 120
                                // becomes 180.
                                sb.Append(" UPDATE SKTDJD_SK SET YE = YE - :SKJE WHERE JLBH = :JLBH AND SKFSID = :SKFSID");
                                paramter = new
                                {
                                    JLBH = lsh.ToString(),
                                    SKFSID = ticketInfo.djdList[i].djdskfsCode,
                                    SKJE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].usedMoney)
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) < 0)
                                {
                                    LogHelper.Info("UPDATESKTDJD_SK失败！", "");
                                    blflag = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UPDATESKTDJD异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_SKTXSJL_ZK805
        /// </summary>
        public static bool SaveXSJLC_ZK(DataProvider.IDataProvider _dataProvider, string cashierNo, long flowNo, int ddly, R_PosGoodsItemInfo goodsItem)
        {
            // Writes one XSJLC_ZK row per discount of a goods line. BREAD, FENNOLOR and ElveTra
            // use REFNO without the promotion columns, Caldanex uses the promotion columns without
            // REFNO, and other projects use both. The first failed insert returns false at once
            // without a log line. A null discList writes nothing and returns true.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                if (goodsItem.discList != null)
                {
                    for (int i = 0; i <= goodsItem.discList.Count - 1; i++)
                    {
                        sb.Length = 0;
                        if (!string.IsNullOrEmpty(projectCode) && (projectCode.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.FENNOLOR.ToString()) || projectCode.Equals(CommonService.PubData.ProjectCode.ElveTra.ToString())))
                        {
                            sb.Append(" INSERT INTO XSJLC_ZK(SKTNO, JLBH,TCKT_INX,INX,ZKLX,ZKJE,ZKL,REFNO)");
                            sb.Append(" VALUES (:SKTNO,:JLBH,:TCKT_INX,:INX,:ZKLX,:ZKJE,:ZKL,:REFNO)");
                        }
                        else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.Caldanex.ToString()))
                        {
                            sb.Append("INSERT INTO XSJLC_ZK(SKTNO, JLBH,TCKT_INX,INX,ZKLX,ZKJE,ZKL,CXDBH,CXDINX,CXDGZBH)");
                            // CXDGZBH is bound from the :CXHDDBH placeholder, which is fixed at 0,
                            // and CXDINX is also 0. CXDBH is the discount number.
                            sb.Append(" VALUES (:SKTNO,:JLBH,:TCKT_INX,:INX,:ZKLX,:ZKJE,:ZKL,:CXDBH,:CXDINX,:CXHDDBH)");
                        }
                        else
                        {
                            sb.Append("INSERT INTO XSJLC_ZK(SKTNO, JLBH,TCKT_INX,INX,ZKLX,ZKJE,ZKL,REFNO,CXDBH,CXDINX,CXDGZBH)");
                            sb.Append(" VALUES (:SKTNO,:JLBH,:TCKT_INX,:INX,:ZKLX,:ZKJE,:ZKL,:REFNO,:CXDBH,:CXDINX,:CXHDDBH)");
                        }

                        // MySQL receives numbers (JLBH as int, amount as double). Other databases
                        // receive text for JLBH, the amount and the rate.
                        if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                        {
                            paramter = new
                            {
                                SKTNO = cashierNo,
                                JLBH = (int)flowNo,
                                TCKT_INX = goodsItem.tickInx,
                                INX = goodsItem.inx,
                                ZKLX = goodsItem.discList[i].discType,
                                ZKJE = CommonUtils.MoneyToDouble(goodsItem.discList[i].discMoney),
                                ZKL = goodsItem.discList[i].discountRate,
                                REFNO = "",
                                CXDBH = goodsItem.discList[i].discNo,
                                CXDINX = 0,
                                CXHDDBH = 0
                            };
                        }
                        else
                        {
                            paramter = new
                            {
                                SKTNO = cashierNo,
                                JLBH = flowNo.ToString(),
                                TCKT_INX = goodsItem.tickInx,
                                INX = goodsItem.inx,
                                ZKLX = goodsItem.discList[i].discType,
                                ZKJE = CommonUtils.MoneyToString(goodsItem.discList[i].discMoney),
                                ZKL = goodsItem.discList[i].discountRate.ToString(),
                                REFNO = "",
                                CXDBH = goodsItem.discList[i].discNo,
                                CXDINX = 0,
                                CXHDDBH = 0
                            };
                        }

                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLC_ZK异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 存储过程 801
        /// </summary>
        public static bool ProcXSJL_801(DataProvider.IDataProvider dataProvider, string sktno, long jlbh, out string rMsg)
        {
            // Runs PROCXSJL for a till/flow pair. The parameter class depends on project code, and
            // FENNOLOR, BREAD and the rest each use different parameter names.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");

            string procName = "";
            rMsg = "";
            procName = "PROCXSJL";
            // All three parameter objects are created, but only the one matching the project is
            // filled and passed. BREAD passes the flow number as an int, the others as text.
            CommonService.Utils.Db.DbHelper.ProcxsjlReq param = new CommonService.Utils.Db.DbHelper.ProcxsjlReq();
            CommonService.Utils.Db.DbHelper.ProcxsjlReq1 param1 = new CommonService.Utils.Db.DbHelper.ProcxsjlReq1();
            CommonService.Utils.Db.DbHelper.ProcxsjlReq3 param2 = new CommonService.Utils.Db.DbHelper.ProcxsjlReq3();
            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.FENNOLOR.ToString()))
            {
                param1.p_SKTNO = sktno;
                param1.p_JLBH = jlbh.ToString();
            }
            else if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()))
            {
                param2.pSKTID = sktno;
                param2.pJLBH = (int)jlbh;
            }
            else
            {
                param.v_SKTID = sktno;
                param.v_JLBH = jlbh.ToString();
            }

            try
            {
                if(!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.FENNOLOR.ToString()))
                {
                    DbHelper.ExecuteProcedure(dataProvider, procName, param1);
                    LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param1) + " rMsg=" + rMsg);
                }
                else if(!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()))
                {
                    DbHelper.ExecuteProcedure(dataProvider, procName, param2);
                    LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param2) + " rMsg=" + rMsg);
                }
                else
                {
                    DbHelper.ExecuteProcedure(dataProvider, procName, param);
                    LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param) + " rMsg=" + rMsg);
                }
                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param) + " rMsg=" + rMsg);
                // rMsg stays empty on success. The method returns true once ExecuteProcedure
                // returns without throwing.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcXSJL-异常", sktno + jlbh.ToString(), ex);
                // On an exception rMsg holds a fixed prefix followed by the exception message, and
                // false is returned.
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Runs the procedure with the default parameter class for every project, passing the till
        /// as v_SKTID and the flow number as text. Returns true when the call does not throw;
        /// otherwise it returns false with rMsg set to the prefix plus the exception message.
        /// </summary>
        public static bool ProcXSJL_805(DataProvider.IDataProvider dataProvider, string sktno, long jlbh, out string rMsg)
        {
            rMsg = "";

            string procName = "PROCXSJL ";

            CommonService.Utils.Db.DbHelper.ProcxsjlReq param = new CommonService.Utils.Db.DbHelper.ProcxsjlReq();
            param.v_SKTID = sktno;
            param.v_JLBH = jlbh.ToString();
            try
            {

                DbHelper.ExecuteProcedure(dataProvider, procName, param);
                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param) + " rMsg=" + rMsg);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcXSJL-异常", sktno + jlbh.ToString(), ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Runs PROCXSJL with ProcxsjlReq2, passing the till as SKTID and the flow number cast to
        /// int. Success and failure are reported as in ProcXSJL_805.
        /// </summary>
        public static bool ProcXSJL_705(DataProvider.IDataProvider dataProvider, string sktno, long jlbh, out string rMsg)
        {

            string procName = "";
            rMsg = "";
            procName = "PROCXSJL";
            CommonService.Utils.Db.DbHelper.ProcxsjlReq2 param = new CommonService.Utils.Db.DbHelper.ProcxsjlReq2();
            param.SKTID = sktno;
            param.JLBH = (int)jlbh;
            try
            {
                DbHelper.ExecuteProcedure(dataProvider, procName, param);
                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param) + " rMsg=" + rMsg);
                LogHelper.Info("ProcXSJL", "ProcXSJL", " proc_param=" + JsonHelper.ToJson(param) + " rMsg=" + rMsg);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ProcXSJL-异常", sktno + jlbh.ToString(), ex);
                rMsg = "处理异常" + ex.Message;
                return false;
            }
        }
        #region 移动销售及定金单相关功能

        /// <summary>
        /// 转SQL_XSJLC_MOBILE
        /// </summary>
        public static bool SaveXSJLC_MOBILE(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Writes one XSJLC_MOBILE row per goods line with STATUS 0; CheckOrderToOpenOrder
            // later looks for these rows through the ORDERTOXSJL link. Every row takes its
            // salesperson from the first entry of salerInfoList, so an empty or null list throws
            // into the catch and gives false.
            msgInfo = null;
            bool blflag = true;
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";

            // The variable named jlbh holds the sale time after Convert.ToDateTime and is written
            // as JYSJ.
            DateTime jlbh = Convert.ToDateTime(ticketInfo.saleTime, datefmt);

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    // Amounts are bound as raw integers here, not through the money helpers. XSJE
                    // is net: amount minus discount minus preferentialAmount, so 1000, 100 and 50
                    // give 850.
                    sb.Length = 0;
                    sb.Append(" INSERT INTO XSJLC_MOBILE(MOBILE_JLBH,INX,YYY,STATUS,SKTNO,JLBH,DEPTID,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,JYSJ) ");
                    sb.Append(" VALUES (:MOBILE_JLBH,:INX,:YYY,:STATUS,:SKTNO,:JLBH,:DEPTID,:SP_ID,:BARCODE,:LSDJ,:XSSL,:XSJE,:ZKJE,:YHJE,:JYSJ)");
                    // MOBILE_JLBH is the last seven characters of the order number. With the
                    // 15-character layout from GetOrderNo that is the literal 1 plus the six
                    // sequence digits. An order number shorter than seven characters throws into
                    // the catch.
                    paramter = new
                    {
                        MOBILE_JLBH = ticketInfo.orderNo.Substring(ticketInfo.orderNo.Length - 7, 7),
                        INX = ticketInfo.goodsList[j].inx,
                        YYY = ticketInfo.salerInfoList[0].personId,
                        STATUS = 0,
                        SKTNO = ticketInfo.cashierNo,
                        JLBH = ticketInfo.flowNo.ToString(),
                        DEPTID = ticketInfo.goodsList[j].deptId,
                        SP_ID = ticketInfo.goodsList[j].id,
                        BARCODE = ticketInfo.goodsList[j].barcode,
                        LSDJ = ticketInfo.goodsList[j].price,
                        XSSL = ticketInfo.goodsList[j].count,
                        XSJE = ticketInfo.goodsList[j].amount - ticketInfo.goodsList[j].discount - ticketInfo.goodsList[j].preferentialAmount,
                        ZKJE = ticketInfo.goodsList[j].discount,
                        YHJE = ticketInfo.goodsList[j].preferentialAmount,
                        JYSJ = jlbh
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJLC_MOBILE异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Records a deposit slip for the 705 client. With an original order number, it marks that
        /// slip as returned: STATUS 1 plus the FH_ time, till, cashier and date, sent through
        /// DbHelper.InsertOrUpdateSqlWithTran rather than the given provider. Without one, it
        /// inserts a new SKTDJD row with status 0, keyed by the flow number. The cashier id is
        /// parsed as an integer in both paths; a non-numeric value throws into the catch and gives
        /// false.
        /// </summary>
        public static bool SaveSKTDJD_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;
            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";

            DateTime jlbh = Convert.ToDateTime(ticketInfo.saleTime, datefmt);

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();

                if (!string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                {

                    sb.Length = 0;
                    sb.Append(" UPDATE SKTDJD SET FH_CLSJ=:FH_CLSJ,FH_VELLAVAN=:FH_VELLAVAN,FH_SKY=:FH_SKY,FH_JZRQ=:FH_JZRQ,STATUS=1 where ORDERNO=:ORDERNO");
                    paramter = new
                    {
                        FH_CLSJ = Convert.ToDateTime(DateTime.Now),
                        FH_VELLAVAN = ticketInfo.cashierNo,
                        FH_SKY = Int32.Parse(ticketInfo.personID),
                        FH_JZRQ = ticketInfo.jzrq,
                        ORDERNO = ticketInfo.oldOrderNo
                    };

                    if (DbHelper.InsertOrUpdateSqlWithTran(sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
                else
                {
                    // A non-empty vipNo is cleared on the request, so VIPCODE is written empty, or
                    // null when vipNo was null, in this path.
                    if (!string.IsNullOrEmpty(ticketInfo.vipNo))
                    {
                        ticketInfo.vipNo = "";
                    }
                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD(JLBH,DEPTID,SPJE,DJJE,LXR,LXDH,LR_VELLAVAN,LR_SKY,STATUS,LR_CLSJ,LR_JZRQ,ORDERNO ");
                    sb.Append(",VIPID,VIPCODE");
                    sb.Append(") VALUES (:JLBH,:DEPTID,:SPJE,:DJJE,:LXR,:LXDH,:LR_VELLAVAN,:LR_SKY,:STATUS,:LR_CLSJ,:LR_JZRQ,:ORDERNO ");
                    sb.Append(",:VIPID,:VIPCODE");
                    sb.Append(" ) ");
                    // SPJE and DJJE both take the absolute total, so a negative total is stored as
                    // positive. DEPTID is the first goods line's department code, and LXDH comes
                    // from param1.
                    paramter = new
                    {
                        JLBH = Int32.Parse(ticketInfo.flowNo.ToString()),
                        DEPTID = ticketInfo.goodsList[0].deptCode,
                        SPJE = Math.Abs(CommonUtils.MoneyToDouble(ticketInfo.totalMoney)),
                        DJJE = Math.Abs(CommonUtils.MoneyToDouble(ticketInfo.totalMoney)),
                        LXR = ticketInfo.personID,
                        LXDH = ticketInfo.param1,
                        LR_VELLAVAN = ticketInfo.cashierNo,
                        LR_SKY = Int32.Parse(ticketInfo.personID),
                        STATUS = 0,
                        LR_CLSJ = jlbh,
                        LR_JZRQ = ticketInfo.jzrq,
                        VIPID = ticketInfo.vipid,
                        VIPCODE = ticketInfo.vipNo,
                        SKTNO = ticketInfo.cashierNo,
                        ORDERNO = ticketInfo.orderNo
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Marks each deposit entry's slip as used: status 2 with the XS_ time, till, cashier, date
        /// and flow number. The first update that does not change exactly one row stops the loop
        /// with false. An empty djdList changes nothing and returns true.
        /// </summary>
        public static bool UpdateSKTDJD_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo)
        {
            bool blflag = true;
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";

            DateTime jlbh = Convert.ToDateTime(ticketInfo.saleTime, datefmt);

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();

                foreach (R_PosOrderDjdInfo djdInfo in ticketInfo.djdList)
                {
                    sb.Length = 0;
                    sb.Append(" UPDATE SKTDJD SET STATUS=:STATUS,XS_CLSJ=:XS_CLSJ,XS_VELLAVAN=:XS_VELLAVAN,XS_SKY=:XS_SKY,XS_JZRQ=:XS_JZRQ,XS_SKJLBH=:XS_SKJLBH where ORDERNO=:ORDERNO");
                    paramter = new
                    {
                        STATUS = 2,
                        XS_CLSJ = Convert.ToDateTime(DateTime.Now),
                        XS_VELLAVAN = ticketInfo.cashierNo,
                        XS_SKY = Int32.Parse(ticketInfo.personID),
                        XS_JZRQ = ticketInfo.jzrq,
                        XS_SKJLBH = (int)ticketInfo.flowNo,
                        ORDERNO = djdInfo.djdOrderno
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Writes one SKTDJD_SP row per goods line, keyed by the flow number. YYY is the personId
        /// of the first salesperson whose tickInx equals the line's tickInx, or 0 when none matches
        /// or the list is null. DEPTID is the line's department code.
        /// </summary>
        public static bool SaveSKTDJD_SP_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();

                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    int yyy = 0;
                    if (ticketInfo.salerInfoList != null)
                    {
                        foreach (R_PosOrderSalerItemInfo item in ticketInfo.salerInfoList)
                        {
                            if (ticketInfo.goodsList[j].tickInx == item.tickInx)
                            {
                                yyy = item.personId;
                                break;
                            }
                        }
                    }

                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD_SP(JLBH,INX,SP_ID,LSDJ,SL,JE,YYY,DEPTID) ");
                    sb.Append(" VALUES (:JLBH,:INX,:SP_ID,:LSDJ,:SL,:JE,:YYY,:DEPTID) ");
                    paramter = new
                    {
                        JLBH = Int32.Parse(ticketInfo.flowNo.ToString()),
                        INX = ticketInfo.goodsList[j].inx,
                        SP_ID = ticketInfo.goodsList[j].id,
                        LSDJ = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].price),
                        SL = ticketInfo.goodsList[j].count,
                        JE = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].amount),
                        YYY = yyy,
                        DEPTID = ticketInfo.goodsList[j].deptCode
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD_SP异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Writes one SKTDJD_SK row per payment, with the flow number and payment id parsed as
        /// integers. No YE column is written here, whereas SaveSKTDJD_SK sets YE to the paid
        /// amount.
        /// </summary>
        public static bool SaveSKTDJD_SK_705(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;
            
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();

                for (int j = 0; j <= ticketInfo.payList.Count - 1; j++)
                {

                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD_SK (JLBH,SKFSID,SKJE) ");
                    sb.Append(" VALUES (:JLBH,:SKFSID,:SKJE) ");
                    paramter = new
                    {
                        JLBH = Int32.Parse(ticketInfo.flowNo.ToString()),
                        SKFSID = Int32.Parse(ticketInfo.payList[j].id),
                        SKJE = CommonUtils.MoneyToDouble(ticketInfo.payList[j].money)
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD_SK异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Records deposit slips in SKTDJD according to orderFunction: 1 handles each deposit entry
        /// by its status, 4 inserts one slip for the whole order, and 6 marks the original slip as
        /// returned. Any other orderFunction writes nothing and returns true. Slips are keyed by
        /// the till number followed by the flow number as text, so till 012 and flow 345 give
        /// 012345; SaveSKTDJD_SP and SaveSKTDJD_SK use the same key.
        /// </summary>
        public static bool SaveSKTDJD_IPOS(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            DateTimeFormatInfo datefmt = new DateTimeFormatInfo();
            datefmt.ShortDatePattern = "yyyy-MM-dd hh:mm:ss";

            DateTime jlbh = Convert.ToDateTime(ticketInfo.saleTime, datefmt);

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();
                string param1 = "";
                // A non-empty param1 is written as DJLX_CX; otherwise the column gets an empty
                // string.
                if (!string.IsNullOrEmpty(ticketInfo.param1))
                {
                    param1 = ticketInfo.param1;
                }
                if (ticketInfo.orderFunction == 1)
                {

                    for (int i = 0; i <= ticketInfo.djdList.Count - 1; i++)
                    {
                        string LBDM = "R2";
                        int LX = 0;

                        // Status 2 changes LBDM and LX, but status-2 entries take the update
                        // branch below. The insert branch therefore always writes R2 and STATUS 0.
                        if (ticketInfo.djdList[i].djdstatus == 2)
                        {
                            LBDM = "CR2";
                            LX = 1;
                        }

                        if (ticketInfo.djdList[i].djdstatus == 0)
                        {
                            sb.Length = 0;
                            sb.Append("INSERT INTO SKTDJD(JLBH,DEPTID,SPJE,DJJE,LXR,LXDH,LR_VELLAVAN,LR_SKY,STATUS,SKTJLBH,FDBH,LR_CLSJ,LR_JZRQ ");
                            // The CRM project adds LBDM, the till, the balance, the order number
                            // and the two slip-type columns. Other projects write only the base
                            // columns, although the object carries every value.
                            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.CRM.ToString()))
                            {
                                sb.Append(",LBDM,SKTNO,YE,ORDERNO,DJLX,DJLX_CX ");
                            }
                            sb.Append(") VALUES (:JLBH,:DEPTID,:SPJE,:DJJE,:LXR,:LXDH,:LR_VELLAVAN,:LR_SKY,:STATUS,:SKTJLBH,:FDBH,:LR_CLSJ,:LR_JZRQ ");
                            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.CRM.ToString()))
                            {
                                sb.Append(",:LBDM,:SKTNO,:YE,:ORDERNO ,:DJLX,:DJLX_CX ");
                            }
                            sb.Append(" ) ");

                            // SPJE and DJJE take the absolute total, YE is the entry's balance,
                            // and DJLX is 2 in this path.
                            paramter = new
                            {
                                JLBH = ticketInfo.cashierNo + ticketInfo.flowNo.ToString(),
                                DEPTID = ticketInfo.goodsList[0].deptId,
                                SPJE = Math.Abs(CommonUtils.MoneyToDouble(ticketInfo.totalMoney)),
                                DJJE = Math.Abs(CommonUtils.MoneyToDouble(ticketInfo.totalMoney)),
                                LXR = ticketInfo.personID,
                                LXDH = ticketInfo.djdList[i].phone,
                                LR_CLSJ = jlbh,
                                LR_VELLAVAN = ticketInfo.cashierNo,
                                LR_SKY = ticketInfo.personID,
                                LR_JZRQ = ticketInfo.jzrq,
                                STATUS = LX,
                                SKTJLBH = ticketInfo.flowNo.ToString(),
                                FDBH = ticketInfo.storeId,
                                LBDM = LBDM,
                                SKTNO = ticketInfo.cashierNo,
                                YE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].ye),
                                ORDERNO = ticketInfo.orderNo,
                                DJLX = 2,
                                DJLX_CX = param1
                            };
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                        else if (ticketInfo.djdList[i].djdstatus == 2)
                        {
                            // Status 2 marks the original order's slip as returned: STATUS 1, LBDM
                            // CR2 and the FH_ fields.
                            sb.Length = 0;
                            sb.Append(" update SKTDJD set STATUS=:STATUS,FH_CLSJ = :FH_CLSJ,FH_VELLAVAN = :FH_VELLAVAN,FH_SKY = :FH_SKY,FH_JZRQ = :FH_JZRQ,LBDM = :LBDM where ORDERNO=:ORDERNO");

                            paramter = new
                            {
                                STATUS = 1,
                                ORDERNO = ticketInfo.oldOrderNo,
                                FH_CLSJ = Convert.ToDateTime(DateTime.Now),
                                FH_VELLAVAN = ticketInfo.cashierNo,
                                FH_SKY = ticketInfo.personID,
                                FH_JZRQ = ticketInfo.jzrq,
                                LBDM = "CR2"
                            };

                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                        else
                        {
                            // Any other status, such as 1, is copied onto the original order's
                            // slip together with LBDM S3 and the entry's balance.
                            sb.Length = 0;
                            sb.Append(" update SKTDJD set STATUS=:STATUS,LBDM=:LBDM,YE=:YE where ORDERNO=:ORDERNO");

                            paramter = new
                            {
                                STATUS = ticketInfo.djdList[i].djdstatus,
                                LBDM = "S3",
                                YE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].ye),
                                ORDERNO = ticketInfo.oldOrderNo
                            };

                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                blflag = false;
                            }
                        }
                    }
                }
                else if (ticketInfo.orderFunction == 4)
                {
                    // orderFunction 4 uses CR2 for a negative total and R2 otherwise. It keeps the
                    // sign of the total in SPJE, DJJE and YE, unlike the Math.Abs used for
                    // orderFunction 1.
                    string LBDM = "R2";
                    if (ticketInfo.totalMoney < 0)
                    {
                        LBDM = "CR2";
                    }
                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD(JLBH,DEPTID,SPJE,DJJE,LXR,LR_VELLAVAN,LR_SKY,STATUS,SKTJLBH,FDBH,LR_CLSJ,LR_JZRQ ");
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.CRM.ToString()))
                    {
                        sb.Append(",LBDM,SKTNO,ORDERNO,YE,XSRQ_JZ,HYID,DJLX,DJLX_CX");
                    }
                    sb.Append(") VALUES (:JLBH,:DEPTID,:SPJE,:DJJE,:LXR,:LR_VELLAVAN,:LR_SKY,:STATUS,:SKTJLBH,:FDBH,:LR_CLSJ,:LR_JZRQ ");
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(CommonService.PubData.ProjectCode.CRM.ToString()))
                    {
                        sb.Append(",:LBDM,:SKTNO,:ORDERNO,:YE,:XSRQ_JZ,:HYID,:DJLX,:DJLX_CX )");
                    }
                    else
                    {
                        sb.Append(" ) ");
                    }

                    // XSRQ_JZ is the sale date as yyyyMMdd, HYID is the member id, and DJLX is 1.
                    paramter = new
                    {
                        JLBH = ticketInfo.cashierNo + ticketInfo.flowNo.ToString(),
                        DEPTID = ticketInfo.goodsList[0].deptId,
                        SPJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                        DJJE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                        LXR = ticketInfo.personID,
                        LR_CLSJ = jlbh,
                        LR_VELLAVAN = ticketInfo.cashierNo,
                        LR_SKY = ticketInfo.personID,
                        LR_JZRQ = ticketInfo.jzrq,
                        STATUS = 0,
                        SKTJLBH = ticketInfo.flowNo.ToString(),
                        FDBH = ticketInfo.storeId,
                        LBDM = LBDM,
                        SKTNO = ticketInfo.cashierNo,
                        ORDERNO = ticketInfo.orderNo,
                        YE = CommonUtils.MoneyToDouble(ticketInfo.totalMoney),
                        XSRQ_JZ = jlbh.Date.ToString("yyyyMMdd"),
                        HYID = ticketInfo.vipid,
                        DJLX = 1,
                        DJLX_CX = param1
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
                else if (ticketInfo.orderFunction == 6)
                {
                    // orderFunction 6 applies the same returned-slip update as a status-2 entry
                    // above.
                    sb.Length = 0;
                    sb.Append(" update SKTDJD set STATUS=:STATUS,FH_CLSJ = :FH_CLSJ,FH_VELLAVAN = :FH_VELLAVAN,FH_SKY = :FH_SKY,FH_JZRQ = :FH_JZRQ,LBDM = :LBDM where ORDERNO=:ORDERNO");

                    paramter = new
                    {
                        STATUS = 1,
                        ORDERNO = ticketInfo.oldOrderNo,
                        FH_CLSJ = Convert.ToDateTime(DateTime.Now),
                        FH_VELLAVAN = ticketInfo.cashierNo,
                        FH_SKY = ticketInfo.personID,
                        FH_JZRQ = ticketInfo.jzrq,
                        LBDM = "CR2"
                    };

                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Writes one SKTDJD_SP row per goods line under the till-plus-flow key used by
        /// SaveSKTDJD_IPOS, with price, quantity and amount. No salesperson or department column is
        /// written.
        /// </summary>
        public static bool SaveSKTDJD_SP(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();

                for (int j = 0; j <= ticketInfo.goodsList.Count - 1; j++)
                {
                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD_SP(JLBH,INX,SP_ID,LSDJ,SL,JE) ");
                    sb.Append(" VALUES (:JLBH,:INX,:SP_ID,:LSDJ,:SL,:JE) ");
                    paramter = new
                    {
                        JLBH = ticketInfo.cashierNo + ticketInfo.flowNo.ToString(),
                        INX = ticketInfo.goodsList[j].inx,
                        SP_ID = ticketInfo.goodsList[j].id,
                        LSDJ = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].price),
                        SL = ticketInfo.goodsList[j].count,
                        JE = CommonUtils.MoneyToDouble(ticketInfo.goodsList[j].amount)
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD_SP异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// Writes one SKTDJD_SK row per payment under the till-plus-flow key, with YE starting
        /// equal to the paid amount; UPDATESKTDJD later takes used amounts off YE. The payment id
        /// is bound as text.
        /// </summary>
        public static bool SaveSKTDJD_SK(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            bool blflag = true;

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dtc = new DataTable();

                for (int j = 0; j <= ticketInfo.payList.Count - 1; j++)
                {

                    sb.Length = 0;
                    sb.Append("INSERT INTO SKTDJD_SK (JLBH,SKFSID,SKJE,YE) ");
                    sb.Append(" VALUES (:JLBH,:SKFSID,:SKJE,:YE) ");
                    paramter = new
                    {
                        JLBH = ticketInfo.cashierNo + ticketInfo.flowNo.ToString(),
                        SKFSID = ticketInfo.payList[j].id,
                        SKJE = CommonUtils.MoneyToDouble(ticketInfo.payList[j].money),
                        YE = CommonUtils.MoneyToDouble(ticketInfo.payList[j].money)
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveSKTDJD_SK异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 更新定金单记账日期
        /// </summary>
        public static bool UpdateJzrq(R_ModifyOrderJzrqInfo ticketInfo, out MsgInfo msgInfo)
        {
            // Changes XSRQ_JZ for a list of deposit orders inside its own transaction on the
            // provider for the request's store code. Any failure rolls back every change made so
            // far and returns false with a message. Success commits once, after the whole list. An
            // empty list commits nothing and returns true. Getting the provider and beginning the
            // transaction happen before the try block, so errors there reach the caller.
            int result = -1;
            object paramter = new object();
            msgInfo = null;
            StringBuilder sb = new StringBuilder();
            DataProvider.IDataProvider dataProvider = DbHelper.PosProvider(ticketInfo.storeCode);
            DbHelper.BeginTransaction(dataProvider);
            try
            {
                for (int i = 0; i <= ticketInfo.orderList.Count - 1; i++)
                {
                    sb.Length = 0;
                    int count = -1;
                    sb.Append("select count(*) AS COUNT from SKTDJD where ORDERNO = :ORDERNO AND  LBDM = :LBDM ");
                    paramter = new
                    {
                        ORDERNO = ticketInfo.orderList[i].orderNo,
                        LBDM = "R2"
                    };
                    // The count query goes through SelectAll, which is not given the transaction's
                    // provider.
                    DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        count = DbUtils.GetInt(dt.Rows[0]["COUNT"]);
                    }

                    // A COUNT query returns one row even when nothing matches, so for an unknown
                    // order count comes back as 0 rather than staying -1, and control goes on to
                    // the update. There the rule of exactly one changed row applies: an unknown
                    // order updates 0 rows, everything is rolled back, and the method returns
                    // false.
                    if (count != -1)
                    {
                        sb.Length = 0;
                        sb.Append(" update SKTDJD set XSRQ_JZ=:XSRQ_JZ where ORDERNO = :ORDERNO");
                        // Dashes are removed from the given date text, so a yyyy-MM-dd value is
                        // stored as yyyyMMdd.
                        paramter = new
                        {
                            ORDERNO = ticketInfo.orderList[i].orderNo,
                            XSRQ_JZ = ticketInfo.orderList[i].jzrq.Replace("-", "")
                        };
                        // The update runs on the transaction's provider, so a rollback undoes it
                        // along with the earlier ones.
                        result = DbHelper.InsertOrUpdateSql(dataProvider, sb.ToString(), paramter);
                        if (result != 1)
                        {
                            DbHelper.RollBackTransaction(dataProvider);
                            msgInfo = ErrorMsg.E2001("更新记账日期失败", "UpdateJzrq失败！", TipsMsg.GetTipInfo("20045"));
                            return false;
                        }
                    }
                    else
                    {
                        DbHelper.RollBackTransaction(dataProvider);
                        msgInfo = ErrorMsg.E2001("更新记账日期失败", "未找到该笔交易！", TipsMsg.GetTipInfo("20045"));
                        return false;
                    }
                }
                // The commit happens once, after every order in the list has been updated.
                DbHelper.CommitTransaction(dataProvider);
            }
            catch (Exception ex)
            {
                DbHelper.RollBackTransaction(dataProvider);
                msgInfo = ErrorMsg.E1002("更新记账日期失败", "", ex, TipsMsg.GetTipInfo("20045"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新定金单使用状态及定金单付款记录
        /// </summary>
        public static bool UpdatePos_orderStatus_105(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out string msg)
        {
            // For each deposit entry with status 1, marks the deposit order as used and adds the
            // amount used to ORDER_PAY_DJD for this order. Entries with other statuses are
            // skipped. msg is set only when an ORDER_PAY_DJD write fails.
            msg = "";
            bool blflag = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                for (int i = 0; i <= ticketInfo.djdList.Count - 1; i++)
                {
                    if (ticketInfo.djdList[i].djdstatus == 1)
                    {
                        sb.Length = 0;
                        // The status is concatenated into the SQL text, and in this branch it is
                        // always 1. Only deposit headers, rows with DDGN = 1, are updated, first
                        // in POS_ORDER and then in SKTPOS_ORDER. If neither changes exactly one
                        // row, the failure is logged but does not affect the result.
                        sb.Append(" update POS_ORDER set DJDSTATUS= " + ticketInfo.djdList[i].djdstatus);
                        sb.Append(",DJDSYRQ = :DJDSYRQ");
                        sb.Append(",DJDCLORDERNO =:DJDCLORDERNO ");
                        sb.Append(" where ORDERNO =:DJDH  AND  DDGN = 1");
                        paramter = new
                        {
                            DJDCLORDERNO = ticketInfo.orderNo,
                            DJDH = ticketInfo.djdList[i].djdOrderno,
                            DJDSYRQ = ticketInfo.saleTime
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            sb.Length = 0;
                            sb.Append(" update SKTPOS_ORDER set DJDSTATUS= " + ticketInfo.djdList[i].djdstatus);
                            sb.Append(",DJDSYRQ = :DJDSYRQ");
                            sb.Append(",DJDCLORDERNO =:DJDCLORDERNO ");
                            sb.Append(" where ORDERNO =:DJDH  AND  DDGN = 1");
                            paramter = new
                            {
                                DJDCLORDERNO = ticketInfo.orderNo,
                                DJDH = ticketInfo.djdList[i].djdOrderno,
                                DJDSYRQ = ticketInfo.saleTime
                            };
                            if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                            {
                                LogHelper.Info("定金单状态更新异常！", "");
                            }
                        }

                        // Once blflag is false, later entries still mark their deposit order but
                        // skip the ORDER_PAY_DJD step.
                        if (blflag)
                        {
                            int skje = 0;
                            sb.Length = 0;
                            sb.Append("select SKJE from ORDER_PAY_DJD WHERE ORDERNO = :ORDERNO AND SKFS = :SKFS");
                            paramter = new
                            {
                                ORDERNO = ticketInfo.orderNo,
                                SKFS = ticketInfo.djdList[i].djdskfsCode
                            };
                            // Amounts used for the same order and payment method add up in one
                            // row. An existing SKJE, read through DbUtils.GetMoney, gets usedMoney
                            // added and is written back. With no row, a new one is inserted with
                            // DJDINX set to the entry's position.
                            DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                skje = DbUtils.GetMoney(dt.Rows[0]["SKJE"]) + ticketInfo.djdList[i].usedMoney;
                                sb.Length = 0;
                                sb.Append(" UPDATE ORDER_PAY_DJD SET SKJE = :SKJE WHERE ORDERNO = :ORDERNO AND SKFS = :SKFS");
                                paramter = new
                                {
                                    SKJE = CommonUtils.MoneyToDouble(skje),
                                    ORDERNO = ticketInfo.orderNo,
                                    SKFS = ticketInfo.djdList[i].djdskfsCode
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                                {
                                    LogHelper.Info("更新ORDER_PAY_DJD失败！", "");
                                    msg = "更新ORDER_PAY_DJD失败";
                                    blflag = false;
                                }
                            }
                            else
                            {
                                sb.Length = 0;
                                sb.Append(" INSERT INTO ORDER_PAY_DJD(ORDERNO,SKTNO,JLBH,SKFS,SKJE,DJDH,DJDINX)");
                                sb.Append(" VALUES(:ORDERNO,:SKTNO,:JLBH,:SKFS,:SKJE,:DJDH,:DJDINX)");
                                paramter = new
                                {
                                    ORDERNO = ticketInfo.orderNo,
                                    SKTNO = ticketInfo.cashierNo,
                                    JLBH = (int)ticketInfo.flowNo,
                                    SKFS = ticketInfo.djdList[i].djdskfsCode,
                                    SKJE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].usedMoney),
                                    DJDH = ticketInfo.djdList[i].djdOrderno,
                                    DJDINX = i
                                };
                                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                                {
                                    LogHelper.Info("保存ORDER_PAY_DJD失败！", "");
                                    msg = "保存ORDER_PAY_DJD失败:" + ticketInfo.djdList[i].djdOrderno + ",付款方式：" + ticketInfo.djdList[i].djdskfsCode;
                                    blflag = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("定金单状态更新异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 保存定金单处理记录
        /// </summary>
        public static bool SaveORDER_DJD_CLJL(DataProvider.IDataProvider _dataProvider, R_PosOrderInfo ticketInfo, out string msg)
        {
            // Writes processing records for deposit slips into ORDER_DJD_CLJL, chosen by the first
            // deposit entry's status. With status 1 there is one record per deposit entry: ORDERNO
            // is the slip, CLORDERNO this order, with the used amount. Otherwise there is one
            // record per payment, with the amount net of extraMoney. An empty djdList throws into
            // the catch, leaving the exception text in msg; goodsList needs an entry whenever a
            // record is written.
            msg = "";
            bool blflag = true;
            try
            {
                string djdOrderNo = "";
                string srcOrderNo = "";
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                if (ticketInfo.djdList[0].djdstatus == 1)
                {
                    for (int i = 0; i <= ticketInfo.djdList.Count - 1; i++)
                    {
                        djdOrderNo = ticketInfo.djdList[i].djdOrderno;
                        sb.Length = 0;
                        sb.Append(" INSERT INTO ORDER_DJD_CLJL(ORDERNO,CLORDERNO,CZLX,CLJZRQ,CLSJ,CL_SKY,CL_VELLAVAN,SKFS,SKJE,PARAM1,PARAM2,CL_JLBH,GUID)");
                        sb.Append(" VALUES(:ORDERNO,:CLORDERNO,:CZLX,:CLJZRQ,:CLSJ,:CL_SKY,:CL_VELLAVAN,:SKFS,:SKJE,:PARAM1,:PARAM2,:CL_JLBH,:GUID)");
                        paramter = new
                        {
                            ORDERNO = djdOrderNo,
                            CLORDERNO = ticketInfo.orderNo,
                            CZLX = ticketInfo.djdList[i].djdstatus,
                            CLJZRQ = ticketInfo.jzrq,
                            CLSJ = ticketInfo.saleTime,
                            CL_SKY = ticketInfo.personID,
                            CL_VELLAVAN = ticketInfo.cashierNo,
                            SKFS = ticketInfo.djdList[i].djdskfsCode,
                            SKJE = CommonUtils.MoneyToDouble(ticketInfo.djdList[i].usedMoney),
                            PARAM1 = ticketInfo.goodsList[0].deptId,
                            PARAM2 = ticketInfo.goodsList[0].deptCode,
                            CL_JLBH = ticketInfo.flowNo.ToString(),
                            GUID = Guid.NewGuid().ToString("N")
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            LogHelper.Info("保存ORDER_DJD_CLJL失败！", "");
                            msg = "保存ORDER_DJD_CLJL失败:" + ticketInfo.djdList[i].djdOrderno + ",付款方式：" + ticketInfo.djdList[i].djdskfsCode;
                            blflag = false;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i <= ticketInfo.payList.Count - 1; i++)
                    {
                        // Status 0 files the record under this order for both numbers. Status 2
                        // puts the original order in ORDERNO and this order in CLORDERNO. Any
                        // other status leaves both as empty strings.
                        if (ticketInfo.djdList[0].djdstatus == 0)
                        {
                            djdOrderNo = ticketInfo.orderNo;
                            srcOrderNo = ticketInfo.orderNo;
                        }
                        else if (ticketInfo.djdList[0].djdstatus == 2)
                        {
                            srcOrderNo = ticketInfo.oldOrderNo;
                            djdOrderNo = ticketInfo.orderNo;
                        }
                        sb.Length = 0;
                        sb.Append(" INSERT INTO ORDER_DJD_CLJL(ORDERNO,CLORDERNO,CZLX,CLJZRQ,CLSJ,CL_SKY,CL_VELLAVAN,SKFS,SKJE,PARAM1,PARAM2,CL_JLBH,GUID)");
                        sb.Append(" VALUES(:ORDERNO,:CLORDERNO,:CZLX,:CLJZRQ,:CLSJ,:CL_SKY,:CL_VELLAVAN,:SKFS,:SKJE,:PARAM1,:PARAM2,:CL_JLBH,:GUID)");
                        paramter = new
                        {
                            ORDERNO = srcOrderNo,
                            CLORDERNO = djdOrderNo,
                            CZLX = ticketInfo.djdList[0].djdstatus,
                            CLJZRQ = ticketInfo.jzrq,
                            CLSJ = ticketInfo.saleTime,
                            CL_SKY = ticketInfo.personID,
                            CL_VELLAVAN = ticketInfo.cashierNo,
                            SKFS = ticketInfo.payList[i].id,
                            SKJE = CommonUtils.MoneyToDouble(ticketInfo.payList[i].money - ticketInfo.payList[i].extraMoney),
                            PARAM1 = ticketInfo.goodsList[0].deptId,
                            PARAM2 = ticketInfo.goodsList[0].deptCode,
                            CL_JLBH = ticketInfo.flowNo.ToString(),
                            GUID = Guid.NewGuid().ToString("N")
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            LogHelper.Info("保存ORDER_DJD_CLJL失败！", "");
                            msg = "保存ORDER_DJD_CLJL失败:" + ticketInfo.djdList[i].djdOrderno + ",付款方式：" + ticketInfo.djdList[i].djdskfsCode;
                            blflag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("保存ORDER_DJD_CLJL异常！", ex);
                msg = "保存ORDER_DJD_CLJL失败:" + ex;
                blflag = false;
            }
            return blflag;
        }

        //按订单查找记账日期重载，返回系统日期
        public static DateTime getJZRQByRCL()
        {
            // Returns the booking date for a new sale: the day after the latest RQ in RCL, but not
            // earlier than today. Example: a latest RQ of two days ago gives yesterday, which is
            // before today, so today is returned; a latest RQ of today gives tomorrow. On an
            // exception the date held at that moment is returned, which is today unless the RCL
            // value had already been read.
            DateTime dtNow = DateTime.Now;
            DateTime date = dtNow.Date;
            StringBuilder sb = new StringBuilder();
            object paramter = new object();

            try
            {
                sb.Length = 0;
                sb.Append("SELECT MAX(RQ) RQ FROM RCL");
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    date = DbUtils.GetDateTime(dt.Rows[0]["RQ"]);
                    date = date.AddDays(1);
                }
                DateTime jzrq = date;
                dtNow = DateTime.Now;
                // DateTime.Compare below zero means the candidate falls before today's date, so
                // today replaces it.
                if (DateTime.Compare(jzrq, dtNow.Date) < 0)
                {
                    dtNow = DateTime.Now;
                    date = dtNow.Date;
                }
                LogHelper.Info("", "getJZRQByRCL", "jzrq=" + date, "");
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找记账日期异常！", ex);
                dtNow = date;
                return dtNow;
            }
            return date;
        }

        /// <summary>
        /// 根据SKTNO获取收款台信息
        /// </summary>
        public static bool FinishOrderInfo(ReqPosOrderInfo posOrderInfo, out string msg)
        {
            // Completes an external order request from till configuration and checks its payments.
            // The first query joins ZL_WLDWMX, SPXX and VELLAVAN for the till and fills the code,
            // department, goods, salesperson, cashier and goods code from the first row. Each
            // third-party payment id is then mapped to a payment method code. The payment total
            // and the discount total are checked against SaleMoney and CouponMoney.
            bool blflag = true;
            msg = "";
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            try
            {
                sb.Length = 0;
                sb.Append(" select Z.CODE,Z.DEPTID,Z.SP_ID,Z.YYR,Z.SKY,X.SPCODE,nvl(T.XSLX,0) XSLX from ZL_WLDWMX Z,SPXX X,VELLAVAN T");
                sb.Append(" where Z.SP_ID=X.SP_ID and T.SKTNO=Z.SKTNO and Z.SKTNO=:SKTNO");
                paramter = new
                {
                    SKTNO = posOrderInfo.CashierNo
                };

                dt = DbHelper.SelectAll(sb.ToString(), paramter);

                if (dt != null && dt.Rows.Count > 0)
                {
                    int posOrderType = 0;
                    posOrderInfo.Code = DbUtils.GetString(dt.Rows[0]["CODE"]);
                    posOrderInfo.DeptId = DbUtils.GetInt(dt.Rows[0]["DEPTID"]);
                    posOrderInfo.GoodsId = DbUtils.GetInt(dt.Rows[0]["SP_ID"]);
                    posOrderInfo.ShopmanId = DbUtils.GetInt(dt.Rows[0]["YYR"]);
                    posOrderInfo.CashierId = DbUtils.GetInt(dt.Rows[0]["SKY"]);
                    posOrderInfo.GoodsCode = DbUtils.GetString(dt.Rows[0]["SPCODE"]);
                    posOrderType = DbUtils.GetInt(dt.Rows[0]["XSLX"]);

                    // XSLX maps 3 to Mobile, 4 to Aotu, 5 to OMS and 6 to CRM_MANAGE. Any other
                    // value, including the 0 that nvl gives for a null, means POS.
                    switch (posOrderType)
                    {
                        case 3:
                            posOrderInfo.CashierType = (int)OrderOptType.Mobile;
                            break;
                        case 4:
                            posOrderInfo.CashierType = (int)OrderOptType.Aotu;
                            break;
                        case 5:
                            posOrderInfo.CashierType = (int)OrderOptType.OMS;
                            break;
                        case 6:
                            posOrderInfo.CashierType = (int)OrderOptType.CRM_MANAGE;
                            break;
                        default:
                            posOrderInfo.CashierType = (int)OrderOptType.POS;
                            break;
                    }
                    int skfsmoney = 0;
                    int yhmoney = 0;
                    // A payment without a mapping stops the loop with a message, but the total
                    // checks below still run, so msg ends up as the last failed check. Example:
                    // payments of 5000 mapped and 3000 unmapped, with SaleMoney 8000 and
                    // CouponMoney 0, stop at the second payment; 5000 differs from 8000, so msg
                    // reports the total mismatch.
                    for (int i = 0; i < posOrderInfo.PayList.Count; i++)
                    {
                        sb.Length = 0;
                        sb.Append("select Z.ERP_SKFS,S.TYPE,nvl(S.BJ_YH,0) as YHBJ from ZL_SKFS Z,SKFS S  where Z.ERP_SKFS=S.CODE and Z.CODE=:CODE and Z.SKFS=:SKFS");
                        paramter = new
                        {
                            CODE = posOrderInfo.Code,
                            SKFS = posOrderInfo.PayList[i].ThreePayId

                        };

                        dt = DbHelper.SelectAll(sb.ToString(), paramter);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            posOrderInfo.PayList[i].PayId = DbUtils.GetInt(dt.Rows[0]["ERP_SKFS"]);
                            skfsmoney = skfsmoney + posOrderInfo.PayList[i].PayMoney;
                            // Only payment methods of TYPE 3 or 4 whose BJ_YH is 0 count toward
                            // the discount total. Example: cash of 8000 with TYPE 1 and a coupon
                            // of 2000 with TYPE 3 and BJ_YH 0 give totals of 10000 and 2000, which
                            // must equal SaleMoney and CouponMoney.
                            if (DbUtils.GetInt(dt.Rows[0]["TYPE"]) == 3 || DbUtils.GetInt(dt.Rows[0]["TYPE"]) == 4)
                            {
                                if (DbUtils.GetInt(dt.Rows[0]["YHBJ"]) == 0)
                                    yhmoney = yhmoney + posOrderInfo.PayList[i].PayMoney;
                            }

                        }
                        else
                        {
                            msg = "没有找到收款方式[" + posOrderInfo.PayList[i].ThreePayId + "]的配置";
                            blflag = false;
                            break;
                        }
                    }
                    if (skfsmoney != posOrderInfo.SaleMoney)
                    {
                        msg = "收款明细总金额[" + skfsmoney + "]，销售金额[" + posOrderInfo.SaleMoney + "],不一致！";
                        blflag = false;
                    }
                    if (yhmoney != posOrderInfo.CouponMoney)
                    {
                        msg = "收款明细计优惠总金额[" + yhmoney + "]，优惠金额[" + posOrderInfo.CouponMoney + "],不一致！";
                        blflag = false;
                    }
                }
                else
                {
                    // No till configuration row gives false with a message listing possible
                    // causes.
                    msg = "没有找到收款台[" + posOrderInfo.CashierNo + "]的配置,可能是没有ZL_WLDWMX数据，或者没有定义收款台，也可能是没定义商品！";
                    blflag = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("订单查找收款台信息异常！", ex);
                blflag = false;
                return blflag;
            }
            return blflag;
        }

        /// <summary>
        /// 转SQL_XSJL
        /// </summary>
        public static bool SaveOrderInfo(DataProvider.IDataProvider _dataProvider, ReqPosOrderInfo ticketInfo)
        {
            // Writes a complete one-line sale for an external order prepared by FinishOrderInfo:
            // an XSJL header, a single XSJLC line, one XSJLM row per payment and one XSJLT row.
            // Each step runs only if the earlier ones succeeded. A failed XSJLM insert returns
            // false at once.
            bool blflag = true;
            int oldPersonID = -1;
            if (ticketInfo.SaleMoney < 0)
            {
                oldPersonID = ticketInfo.CashierId;
            }

            DateTime jzrq = ticketInfo.BillDate;

            try
            {
                StringBuilder sb = new StringBuilder();
                object paramter = new object();
                DataTable dt = new DataTable();

                sb.Length = 0;
                sb.Append("insert into XSJL(SKTNO,JLBH,JYSJ,JZRQ,SKY,VIPTYPE,VIPID,XSJE,ZLJE,XFJLID,LBDM,ZLBJ,SCBJ,WBBH,JYBS)");
                // JYSJ comes from the expression that DbUtils.GetSYSDATE builds, not from a
                // parameter. JZRQ is bound as yyyy-MM-dd text inside the expression from
                // DbUtils.GetToDate. VIPTYPE and VIPID are -1, ZLJE is 0, XFJLID is -1 and SCBJ is
                // 1. WBBH holds the external order number that CheckXSJLOrderNo looks up.
                sb.Append("values (:SKTNO,:JLBH," + DbUtils.GetSYSDATE("sysdate") + "," + DbUtils.GetToDate("to_date(:JZRQ,'yyyy-MM-dd')") + ",:SKY,-1,-1,:XSJE,0,-1,:LBDM,:ZLBJ,1,:WBBH,:JYBS)");

                paramter = new
                {
                    SKTNO = ticketInfo.CashierNo,
                    JLBH = ticketInfo.TicketId,
                    JZRQ = jzrq.ToString("yyyy-MM-dd"),
                    SKY = ticketInfo.CashierId,
                    XSJE = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                    LBDM = ticketInfo.Transactiontype,
                    ZLBJ = ticketInfo.CashierType,
                    WBBH = ticketInfo.OrderNo,
                    JYBS = ticketInfo.TranNum
                };
                if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                {
                    blflag = false;
                }

                if (blflag)
                {
                    sb.Length = 0;
                    sb.Append("insert into XSJLC(SKTNO,JLBH,TCKT_INX,INX,DEPTID,SP_ID,BARCODE,LSDJ,XSSL,XSJE,ZKJE,YHJE,CRMINX,MBYH,CRMYHJE)");
                    // The whole sale is booked on one line: ticket and line index 0, quantity 1,
                    // and both price and amount equal to SaleMoney, with CouponMoney as YHJE.
                    sb.Append("values (:SKTNO,:JLBH,0,0,:DEPTID,:SP_ID,:BARCODE,:LSDJ,1,:XSJE,0,:YHJE,-1,0,0)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.CashierNo,
                        JLBH = ticketInfo.TicketId,
                        DEPTID = ticketInfo.DeptId,
                        SP_ID = ticketInfo.GoodsId,
                        BARCODE = ticketInfo.GoodsCode,
                        LSDJ = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                        XSJE = CommonUtils.MoneyToString(ticketInfo.SaleMoney),
                        YHJE = CommonUtils.MoneyToString(ticketInfo.CouponMoney)
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }

                if (blflag)
                {
                    for (int i = 0; i < ticketInfo.PayList.Count; i++)
                    {
                        sb.Length = 0;
                        sb.Append("insert into XSJLM(SKTNO, JLBH, SKFS,SKJE)");
                        sb.Append("values (:SKTNO,:JLBH,:SKFS,:SKJE)");

                        paramter = new
                        {
                            SKTNO = ticketInfo.CashierNo,
                            JLBH = ticketInfo.TicketId,
                            SKFS = ticketInfo.PayList[i].PayId,
                            SKJE = CommonUtils.MoneyToString(ticketInfo.PayList[i].PayMoney)
                        };
                        if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                        {
                            LogHelper.Info("SaveXSJLM失败！", "");
                            return false;
                        }
                    }
                }

                if (blflag)
                {
                    sb.Length = 0;
                    sb.Append("insert into XSJLT(SKTNO,JLBH,TCKT_INX,YYY,DEPTID)");
                    // A single salesperson row carries the ShopmanId and the department from
                    // FinishOrderInfo.
                    sb.Append("values (:SKTNO,:JLBH,0,:YYY,:DEPTID)");
                    paramter = new
                    {
                        SKTNO = ticketInfo.CashierNo,
                        JLBH = ticketInfo.TicketId,
                        YYY = ticketInfo.ShopmanId,
                        DEPTID = ticketInfo.DeptId
                    };
                    if (DbHelper.InsertOrUpdateSql(_dataProvider, sb.ToString(), paramter) != 1)
                    {
                        blflag = false;
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("SaveXSJL异常！", ex);
                blflag = false;
            }
            return blflag;
        }

        /// <summary>
        /// 根据SKTNO获取收款台信息
        /// </summary>
        public static bool GetSktnoAndPerson(string storeId, out string SKTNO, out string skyId, out string fdbh)
        {
            // Reads the till, cashier id and real store id defined for a virtual store in
            // FD_SKTDEF, taking the first row. storeId is both the FDBH_VIRTUAL value and the
            // store argument of SelectAll. Returns false with empty outputs when no row exists or
            // an error occurs.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            SKTNO = "";
            fdbh = "";
            skyId = "";
            try
            {
                sb.Length = 0;
                sb.Append("SELECT SKTNO,PERSONID,FDBH FROM FD_SKTDEF WHERE  FDBH_VIRTUAL = :FDBH_VIRTUAL");
                paramter = new
                {
                    FDBH_VIRTUAL = storeId
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    SKTNO = DbUtils.GetString(dt.Rows[0]["SKTNO"]);
                    skyId = DbUtils.GetInt(dt.Rows[0]["PERSONID"]).ToString();
                    fdbh = DbUtils.GetInt(dt.Rows[0]["FDBH"]).ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSktnoAndPerson异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 根据SKTNO获取收款台,营业员
        /// </summary>
        public static bool GetBaseInfo(string storeId, string SKTNO, out BaseInfo baseInfo, out MsgInfo msg, string storeCode= "-1")
        {
            // Reads default till and staff settings from SAVEORDERBASEINFODEF for a store. The
            // query is narrowed to one till when SKTNO is given and, for BREAD, also to VAL2 equal
            // to storeCode. The first row fills a new BaseInfo; with no row, baseInfo stays null
            // and the method returns false. msg stays null in every path.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            msg = null;
            baseInfo = null;
            string param = "";
            string bz = VELLAVANProc.GetProjectCode("", "");

            if (!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()))
            {
                param = storeCode;
            }

            try
            {
                sb.Length = 0;
                sb.Append(" SELECT VAL1,CASHERID,SALERID,VAL2,VAL3,VAL4,VAL5 FROM SAVEORDERBASEINFODEF WHERE  FDBH = :FDBH");
                if (!string.IsNullOrEmpty(SKTNO))
                {
                    sb.Append(" AND VAL1 = :VAL1");
                }

                if(!string.IsNullOrEmpty(bz) && bz.Equals(CommonService.PubData.ProjectCode.BREAD.ToString()))
                {
                    sb.Append(" AND VAL2 = :VAL2");
                }
                // The object always carries VAL1 and VAL2; the statement names them only when its
                // optional conditions were added.
                paramter = new
                {
                    FDBH = storeId,
                    VAL1 = SKTNO,
                    VAL2 = param
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    baseInfo = new BaseInfo();
                    baseInfo.casherId = DbUtils.GetInt(dt.Rows[0]["CASHERID"]).ToString();
                    baseInfo.salerId = DbUtils.GetInt(dt.Rows[0]["SALERID"]).ToString();
                    baseInfo.VAL1 = DbUtils.GetString(dt.Rows[0]["VAL1"]);
                    baseInfo.VAL2 = DbUtils.GetString(dt.Rows[0]["VAL2"]);
                    baseInfo.VAL3 = DbUtils.GetString(dt.Rows[0]["VAL3"]);
                    baseInfo.VAL4 = DbUtils.GetString(dt.Rows[0]["VAL4"]);
                    baseInfo.VAL5 = DbUtils.GetString(dt.Rows[0]["VAL5"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetBaseInfo异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 根据SKTNO获取部门
        /// </summary>
        public static bool GetDeptidBySktno(string SKTNO, out string deptid, out string deptCode, out MsgInfo msg)
        {
            // Returns the department id and code of a till from VELLAVAN joined to BM, taking the
            // first row. Returns false with empty outputs when the till has none or on error.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            msg = null;
            deptid = "";
            deptCode = "";
            try
            {
                sb.Length = 0;
                sb.Append(" SELECT S.DEPTID,B.BMDM FROM VELLAVAN S, BM B WHERE S.DEPTID = B.DEPTID AND S.SKTNO = :SKTNO");
                paramter = new
                {
                    SKTNO = SKTNO
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    deptid = DbUtils.GetInt(dt.Rows[0]["DEPTID"]).ToString();
                    deptCode = DbUtils.GetString(dt.Rows[0]["BMDM"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetDeptidBySktno异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 根据部门代码获取部门ID
        /// </summary>
        public static bool GetDeptidByDeptCode(ref List<R_PosGoodsItemInfo> goodsList, string storeId, out MsgInfo msg)
        {
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            msg = null;

            // Builds a quoted, comma-separated list of the lines' department codes, doubling
            // single quotes; a null code becomes ''. Repeated codes are kept, so lines with A01,
            // A01 and B02 give 'A01','A01','B02'.
            string DeptCode = "";
            for (int i = 0; i < goodsList.Count; i++)
            {
                if (i != 0)
                {
                    DeptCode = DeptCode + ",'" + (goodsList[i].deptCode ?? "").Replace("'", "''") + "'";
                }
                else
                {
                    DeptCode = "'" + (goodsList[i].deptCode ?? "").Replace("'", "''") + "'";
                }
            }

            try
            {
                sb.Length = 0;
                sb.Append(" SELECT B.DEPTID,B.BMDM FROM  BM B WHERE B.BMDM IN (" + DeptCode + ") ");
                paramter = new
                {
                    BMDM = DeptCode
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Each returned BM row sets deptId on every line with that code. Lines whose
                    // code has no row keep their previous deptId. The result is true when at least
                    // one row came back, even if some lines found no match.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        DeptCode = DbUtils.GetString(dt.Rows[j]["BMDM"]);
                        for (int i = 0; i < goodsList.Count; i++)
                        {
                            if (DeptCode.ToString().Equals(goodsList[i].deptCode))
                            {
                                goodsList[i].deptId = DbUtils.GetInt(dt.Rows[j]["DEPTID"]);
                            }
                        }
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetDeptidByDeptCode异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 根据商品编码获取商品ID
        /// </summary>
        public static bool GetSpid(string storeId, string spcode, out int spid)
        {
            // Finds the goods id for a code within one store, matching SPCODE and FDBH, and takes
            // the first row. Returns false with spid 0 when there is none.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            spid = 0;

            try
            {
                sb.Length = 0;
                sb.Append(" SELECT SP_ID FROM SPXX WHERE SPCODE=:SPCODE AND FDBH=:FDBH");
                paramter = new
                {
                    SPCODE = spcode,
                    FDBH=storeId
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    spid = DbUtils.GetInt(dt.Rows[0]["SP_ID"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSpid异常！", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 获取付款方式
        /// </summary>
        public static bool GetSkfs(string storeId, ref List<R_PosOrderPayItemInfo> payList, ref List<R_YHKJItemInfo> yhkList,
                                    ref List<R_PosGoodsItemInfo> goodsList)
        {

            // Reads payment method settings from SKFS for all payment ids on the order and copies
            // them into the lists. Matching payments get name and type, matching bank payments get
            // type and the code as nwkbj, and for coupon methods the amounts already split onto
            // goods go into crmPreferentialAmount. Returns true only when at least one SKFS row
            // came back without error.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool rFlag = false;
            string code = "";

            int code_t = -1;
            int yhqid = 0;
            int bj_yh = 1;
            try
            {
                for (int i = 0; i < payList.Count; i++)
                {
                    if (i != 0)
                    {
                        // Each id is parsed as an integer and written unquoted into the IN list; a
                        // non-numeric id throws into the catch and gives false. Matching later
                        // compares the code's text with the raw id, so an id of 01 finds its row
                        // but, since 1 differs from 01, gets no name or type.
                        code = code + "," + int.Parse(payList[i].id);
                    }
                    else
                    {
                        code = int.Parse(payList[i].id).ToString();
                    }
                }
                sb.Length = 0;
                sb.Append(" SELECT CODE,NAME,TYPE,YHQID,BJ_YH  FROM SKFS WHERE CODE IN (" + code + ") ");
                paramter = new
                {
                    CODE = code
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter, storeId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        code_t = DbUtils.GetInt(dt.Rows[j]["CODE"]);
                        yhqid = DbUtils.GetInt(dt.Rows[j]["YHQID"]);
                        bj_yh = DbUtils.GetInt(dt.Rows[j]["BJ_YH"]);

                        for (int i = 0; i < payList.Count; i++)
                        {
                            if (code_t.ToString().Equals(payList[i].id))
                            {
                                payList[i].name = DbUtils.GetString(dt.Rows[j]["NAME"]);
                                payList[i].type = DbUtils.GetInt(dt.Rows[j]["TYPE"]).ToString();
                            }
                        }
                        if (yhkList != null && yhkList.Count > 0)
                        {
                            for (int i = 0; i < yhkList.Count; i++)
                            {
                                if (code_t.ToString().Equals(yhkList[i].id))
                                {
                                    yhkList[i].type = DbUtils.GetInt(dt.Rows[j]["TYPE"]).ToString();
                                    yhkList[i].nwkbj = DbUtils.GetInt(dt.Rows[j]["CODE"]);
                                }
                            }
                        }

                        //记录历史交易时，计算优惠券使用的金额
                        //yhqid > 0 说明是优惠券付款方式；
                        //bj_yh = 0 说明付款方式记优惠金额，还上行表示会员交易
                        if(yhqid <= 0 || bj_yh != 0)
                        {
                            continue;
                        }

                        // Coupon methods, those with YHQID above 0 and BJ_YH 0, add each line's
                        // split amount for that method to crmPreferentialAmount. The addition
                        // accumulates, so calling GetSkfs twice on the same goods doubles it.
                        // Lines without split data are skipped, so ProportionPaymentToGoods has to
                        // run first for anything to be added.
                        for (int i = 0; i < goodsList.Count; ++i)
                        {
                            if(goodsList[i].goodsPamentDataList == null || goodsList[i].goodsPamentDataList.Count <= 0)
                            {
                                continue;
                            }

                            for (int j2 = 0; j2 < goodsList[i].goodsPamentDataList.Count; j2++)
                            {
                                if(!code_t.Equals(goodsList[i].goodsPamentDataList[j2].id))
                                {
                                    continue;
                                }

                                if(yhqid > 0 && bj_yh == 0)
                                {
                                    goodsList[i].crmPreferentialAmount = goodsList[i].crmPreferentialAmount + goodsList[i].goodsPamentDataList[j2].skje;
                                }
                            }
                        }
                    }
                    rFlag = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSkfs异常！", ex);
                return rFlag;
            }
            return rFlag;
        }

        /// <summary>
        /// 根据商品编码获取商品ID和条码
        /// </summary>
        public static bool GetSpidAndBarcode(string spcode, out int spid, out string barcode)
        {
            // Finds goods id and barcode by code across all stores, taking the first row. Returns
            // false with 0 and an empty barcode when there is none.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            spid = 0;
            barcode = "";

            try
            {
                sb.Length = 0;
                sb.Append(" SELECT SP_ID,BARCODE FROM SPXX WHERE SPCODE=:SPCODE");
                paramter = new
                {
                    SPCODE = spcode
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                    spid = DbUtils.GetInt(dt.Rows[0]["SP_ID"]);
                    barcode = DbUtils.GetString(dt.Rows[0]["BARCODE"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSpid异常！", ex);
                return result;
            }
            return result;
        }


        /// <summary>
        /// 检查订单是不能已经生成
        /// </summary>
        public static bool CheckXSJLOrderNo(string orderNo)
        {
            // Returns true when XSJL, or failing that SKTXSJL, has a row whose ORDERNO equals the
            // given order number. Unlike the overload with till and store arguments, it reads
            // ORDERNO rather than WBBH and takes no till or store argument.
            StringBuilder sb = new StringBuilder();
            object paramter = new object();
            bool result = false;
            try
            {
                sb.Length = 0;
                sb.Append("select 1 from XSJL where ORDERNO =:JLBH");
                paramter = new
                {
                    JLBH = orderNo
                };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), paramter);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = true;
                }
                else
                {
                    sb.Length = 0;
                    sb.Append("select 1 from SKTXSJL where  ORDERNO =:JLBH");
                    paramter = new
                    {
                        JLBH = orderNo
                    };
                    dt = DbHelper.SelectAll(sb.ToString(), paramter);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckXSJLOrderNo异常！", ex);
                return result;
            }
            return result;
        }
        #endregion
    }
}
