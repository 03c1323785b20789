/*
 * Searches one store's goods table and turns the matching rows of one page into goods entries. The
 * method first checks and normalises the request by filling in the store id, checking the counter
 * number and clamping the page values. It then builds the select list and WHERE clause from the
 * top-level queryType and each queryList entry. DbUtils.GetToRN wraps the query for paging, and
 * DbHelper.SelectAll runs it with an anonymous parameter object. Each row is read back under the
 * same conditions that added its optional columns. On every failure path msgInfo is set and null
 * is returned.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using CommonService;
using CommonService.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace GoodsService.Bussiness
{
   public class GoodsProc_CZDFYHC
    {
        /// <summary>
        /// On success msgInfo stays null and the result holds one entry per returned row, in query
        /// order.
        /// </summary>
        public static CategoryInfo SearchGoodsList(P_SearchBase paramInfo, out MsgInfo msgInfo)
        {
            CategoryInfo retGoodsList = null;
            msgInfo = null;
            string checkYylx = "";
            try
            {
                // storeCode is the fallback when storeId is empty; paramInfo is changed in place,
                // so the caller's object keeps the filled-in value.
                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    paramInfo.storeId = paramInfo.storeCode;
                }

                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的分店", TipsMsg.GetTipInfo("20052"));
                    return retGoodsList;
                }

                // Query type 3 cannot run without a counter number (sktno), so it fails before any
                // SQL is built.
                if (paramInfo.queryType == "3" && string.IsNullOrEmpty(paramInfo.sktno))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的款台", "");
                    return retGoodsList;
                }


                // A page number of 0 or below becomes 1, so start below is never negative for a
                // non-negative page size.
                if (paramInfo.pageNo <= 1)
                {
                    paramInfo.pageNo = 1;
                }

                if (paramInfo.pageSize <= 0)
                {
                    paramInfo.pageSize = 0;
                }
                // For type 5 the top-level queryData is copied into shopid before the query is
                // built.
                if (paramInfo.queryType == "5")
                {
                    paramInfo.shopid = paramInfo.queryData;
                }
               
                List<TradeMark> tradeMarks = new List<TradeMark>();
                StringBuilder sb = new StringBuilder();
                object p = new object();

                // With pageNo 3 and pageSize 20, start is 40 and end is 60.
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;
                int n = 0;
                sb.Length = 0;
                // XSSL, GOODGUID, URL and KCSL are constant columns, so the row reader below finds
                // every column it asks for.
                sb.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,0 XSSL,'' GOODGUID,'' URL");
                sb.Append(" ,X.SPGG,X.SP_ID,0 KCSL,X.FKCXSBJ");

                // This version check is repeated when rows are read; both checks must agree,
                // because reading a column the select lacks makes the DataTable indexer throw, and
                // the catch then turns the whole search into a server error.
                if (CommonUtils.CheckVersionBig("1.19"))
                {
                    sb.Append(",X.LSDJ_MIN,X.HSFS,X.LYKCBJ ");
                }
                // These two columns are read back only under the same queryType "2" condition
                // further down.
                if (paramInfo.queryType == "2")
                {
                    sb.Append(",X.item1name,X.item2name");
                }
                // A type 9 entry with data selects the goods' brand name as SBNAME, read for each
                // row below.
                if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                {
                    foreach (var item in paramInfo.queryList)
                    {
                        if (item.queryType == "9" && !string.IsNullOrEmpty(item.queryData))
                        {
                            sb.Append(" ,(select SP.NAME from SPSB SP where SP.SBID=X.SB) AS SBNAME ");
                        }
                    }
                }

                sb.Append(" & from SPXX X");
                sb.Append(" WHERE X.FDBH=:FDBH");


                // Every entry with a type adds its own AND clause, so the clauses narrow the
                // result together. Entries with empty data add nothing.
                if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                {
                    foreach (var item in paramInfo.queryList)
                    {
                        if (!string.IsNullOrEmpty(item.queryType))
                        {
                            if (item.queryType == "-1")
                            {
                                if (!string.IsNullOrEmpty(item.queryData))
                                {
                                    // For data "ab", the name pattern becomes %AB% against
                                    // upper(NAME), so the name match ignores case, while SPCODE
                                    // and BARCODE are matched with %ab% as given.
                                    sb.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + item.queryData.ToUpper() + "%") + " OR X.SPCODE like " + CommonUtils.StringToSql("%" + item.queryData + "%") + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + item.queryData + "%") + ")");
                                }
                            }
                            if (item.queryType == "0")
                            {
                                if (!string.IsNullOrEmpty(item.queryData))
                                {
                                    sb.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + item.queryData.ToUpper() + "%") + ")");
                                }
                            }
                            if (item.queryType == "1")
                            {
                                if (!string.IsNullOrEmpty(item.queryData))
                                {
                                    sb.Append(" AND (X.SPCODE like " + CommonUtils.StringToSql("%" + item.queryData + "%") + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + item.queryData + "%") + ")");
                                }
                            }
                            if (item.queryType == "2")
                            {
                                if (!string.IsNullOrEmpty(item.queryData))
                                {
                                    // Type 2 is an exact match on HH, not a pattern.
                                    sb.Append(" AND X.HH=" + CommonUtils.StringToSql(item.queryData));
                                }
                            }
                            if (item.queryType == "5")
                            {
                                if (!string.IsNullOrEmpty(item.queryData))
                                {
                                    sb.Append(" and X.SHOPID=" + CommonUtils.StringToSql(item.queryData) + " ");
                                }
                            }
                            // Type 8 adds no clause; its data only reaches the query as the
                            // checkyylx parameter, and a later type 8 entry replaces an earlier
                            // one.
                            if (item.queryType == "8")
                            {
                                checkYylx = item.queryData;
                            }
                        }

                    }
                }
                // Sort key 1 orders by price, key 2 by XSSL, which the select sets to the constant
                // 0, and any other value by SPFL.
                if (paramInfo.sortKeyword == "1")
                {
                    sb.Append(" order by X.LSDJ");
                }
                else if (paramInfo.sortKeyword == "2")
                {
                    sb.Append(" order by XSSL");
                }
                else
                {
                    sb.Append(" order by X.SPFL ");
                }


                // Only sortType "2" adds desc, and it applies to the single sort column chosen
                // above.
                if (paramInfo.sortType == "2")
                {
                    sb.Append(" desc");
                }

                // The ORDER BY must already be in the string, because the page is taken from the
                // ordered result.
                string sql = DbUtils.GetToRN(sb.ToString(), paramInfo.pageNo, paramInfo.pageSize);
                // Replaces the placeholder object created earlier with the named values passed to
                // SelectAll.
                p = new
                {
                    fdbh = paramInfo.storeId,
                    pp = paramInfo.tradeMarkId,
                    start = start,
                    end = end,
                    vellavanNo = paramInfo.sktno,
                    checkyylx = checkYylx,
                };

                DataTable dt = DbHelper.SelectAll(sql, p);
                if (dt != null && dt.Rows.Count > 0)
                {
                    retGoodsList = new CategoryInfo();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CategoryGoodsInfo item = new CategoryGoodsInfo();
                        item.code = DbUtils.GetString(dt.Rows[i]["SPCODE"]);
                        item.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        item.barcode = DbUtils.GetString(dt.Rows[i]["BARCODE"]);
                        item.price = DbUtils.GetDouble(dt.Rows[i]["LSDJ"]).ToString();
                        item.spfl = DbUtils.GetString(dt.Rows[i]["SPFL"]);
                        // inx counts from 0 within this page, so it restarts on every page rather
                        // than giving the overall row position.
                        item.inx = n;
                        item.ctrlNegSell = DbUtils.GetInt(dt.Rows[i]["FKCXSBJ"]);
                        item.count = DbUtils.GetDouble(dt.Rows[i]["XSSL"]).ToString();
                        item.goodsGuid = DbUtils.GetString(dt.Rows[i]["GOODGUID"]);
                        item.imageUrl = DbUtils.GetString(dt.Rows[i]["URL"]);
                        item.specification = DbUtils.GetString(dt.Rows[i]["SPGG"]);
                        item.stock = DbUtils.GetDouble(dt.Rows[i]["KCSL"]).ToString();
                        item.id = DbUtils.GetInt(dt.Rows[i]["SP_ID"]).ToString();

                        if (paramInfo.queryType == "2")
                        {
                            item.item1name = DbUtils.GetString(dt.Rows[i]["item1name"]);
                            item.item2name = DbUtils.GetString(dt.Rows[i]["item2name"]);
                        }

                        if (CommonUtils.CheckVersionBig("1.19"))
                        {
                            item.minPrice = DbUtils.GetDouble(dt.Rows[i]["LSDJ_MIN"]).ToString();
                            item.hsfs = DbUtils.GetInt(dt.Rows[i]["HSFS"]);
                            item.lykcbj = DbUtils.GetInt(dt.Rows[i]["LYKCBJ"]);
                        }
                        // SBNAME is read only when a type 9 entry with data exists, which is the
                        // same condition that added it to the select.
                        if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                        {
                            foreach (QueryType_Data qData in paramInfo.queryList)
                            {
                                if (qData.queryType == "9")
                                {
                                    if (!string.IsNullOrEmpty(qData.queryData))
                                    {
                                        item.sbName = DbUtils.GetString(dt.Rows[i]["SBNAME"]);
                                    }
                                }
                            }
                        }
                        retGoodsList.goodsList.Add(item);
                        n++;
                    }
                }
                else
                {
                    // A null table or zero rows is reported as "not found" with a null result, not
                    // as an empty list.
                    retGoodsList = null;
                    msgInfo = ErrorMsg.E2001("没有找到商品");
                    return retGoodsList;
                }

            }
            catch (Exception es)
            {
                // Any exception, including a missing column, is logged, and the caller gets null
                // with a server-error message.
                retGoodsList = null;
                msgInfo = ErrorMsg.E2002("搜索商品信息，服务器异常", TipsMsg.GetTipInfo("20053"));
                LogHelper.Error("SearchGoodsList", "搜索商品信息异常", es,"");
            }

            return retGoodsList;
        }

    }
}
