/*
 * Looks up goods for the sale terminal and checks whether they can be sold. It covers short lists
 * and paged searches, lookup of one item by barcode, goods code or SP_ID, parsing of weighed-goods
 * barcodes, department checks and stock checks. Every method is static. The query methods build
 * SQL in a StringBuilder, bind named parameters from an anonymous object and read rows through
 * DbHelper.SelectAll and the DbUtils getters. The Goods-returning GetGoodsInfo chains the most: it
 * calls CheckBulkProc before its queries, then QueryGoldGoodsInfo, QueryOrderJDGoodsInfo and
 * ProcBulk. Selected columns depend on VELLAVAN terminal settings, the project code and
 * CommonUtils.CheckVersionBig.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using CommonService.PubData;
using static CommonService.PubData.PlatformERPData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using BaseService.Common;
using PlatformService.Proc;

namespace GoodsService.Bussiness
{
    /// <summary>
    /// Has no fields, so no state is shared between calls. Each method works only from its
    /// arguments, the database and configuration it reads, and any Goods object passed in, which
    /// several methods fill in place.
    /// </summary>
    public class GoodsProc
    {
        /***
         * 取商品参数列表
         * **/
        public static bool GetSPList(int izg, string fdbh,int shopid,string deptid, out List<BaseGoods> splist, out MsgInfo msgInfo, int maxPageSize = 10, string deptCode = "")
        {
            // The list is created before anything can fail, so callers get an empty list rather
            // than null when no row matches. On an exception it holds whatever rows were added
            // before the throw.
            splist = new List<BaseGoods>();
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            DataTable dt;

            // The project code is read here with an empty terminal number. It decides both the
            // status list and which of the two queries below runs.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");

            try
            {
                object obj = new object();
                sbSql.Length = 0;
                // The status list is spliced into the IN clause of the shop query: normally STATUS
                // in (0,3), and in (0,3,4) for Project_DF. The department query below does not use
                // it and keeps STATUS = 0.
                String bnsp = "0,3";
                if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_DF.ToString()))
                {
                    bnsp = bnsp + ",4";
                }
                // The shop query runs when izg is 0, or for Project_HengYang whenever shopid is
                // not -1; otherwise the department query runs. For example, izg 1 and shopid 7
                // under any other project take the department branch, where deptid or deptCode
                // matter and shopid does not.
                if (izg == 0 ||(shopid != -1 && !string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_HengYang.ToString())))
                {
                    // Joins SPXX to GTSP on both SHOPID and SP_ID, so a goods row is listed only
                    // if the shop has a matching GTSP row; rows are ordered by BARCODE, then SPFL.
                    sbSql.Append(" select S.NAME,S.SPCODE,S.BARCODE,S.LSDJ,S.SPTYPE &");
                    sbSql.Append(" from SPXX S ,GTSP G  ");
                    sbSql.Append(" where  S.STATUS  in (" + bnsp + ")  AND S.SHOPID =:SHOPID   AND S.FDBH =:FDBH   ");
                    sbSql.Append(" AND  S.SHOPID = G.SHOPID" +
                        " AND S.SP_ID = G.SP_ID  ORDER BY BARCODE,SPFL");
                    obj = new { SHOPID = shopid, FDBH = fdbh ,pageSize = maxPageSize};
                }
                else{
                    // Joins GTSP to SPXX by SP_ID and to BM by DEPTID; BM is needed so the BMDM
                    // prefix filter below can be applied.
                    sbSql.Append("select C.NAME,C.SPCODE,C.BARCODE,C.LSDJ,C.SPTYPE &");
                    sbSql.Append(" from GTSP B,SPXX C,BM M ");
                    sbSql.Append(" where  B.SP_ID = C.SP_ID " +
                        " AND C.STATUS = 0 AND B.DEPTID = M.DEPTID");
                    // Without deptCode the match is the single department deptid. With deptCode,
                    // every department whose BMDM starts with it matches: deptCode "03" gives BMDM
                    // LIKE '03%', and the DEPTID condition is left out.
                    if (string.IsNullOrEmpty(deptCode))
                    {
                        sbSql.Append(" AND B.DEPTID =:DEPTID" +
                            "  AND C.FDBH =:FDBH" +
                            "  ORDER BY BARCODE,SPFL");
                    }
                    else
                    {
                        sbSql.Append(" and M.BMDM LIKE " + CommonUtils.StringToSql(deptCode + "%") +
                         "  AND C.FDBH =:FDBH" +
                         "  ORDER BY BARCODE,SPFL");
                    }
                    obj = new { DEPTID = deptid, FDBH = fdbh ,pageSize= maxPageSize};
                }
                // DbUtils.GetToRN receives page 1 and maxPageSize, so only the first maxPageSize
                // rows in ORDER BY sequence come back (10 by default). This method offers no way
                // to ask for a later page.
                dt = DbHelper.SelectAll(DbUtils.GetToRN(sbSql.ToString(), 1, maxPageSize, ""), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        BaseGoods brGoods = new BaseGoods();
                        // LSDJ is copied as a string into price, while SPTYPE is read as an int
                        // into goodsType.
                        brGoods.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        brGoods.code = DbUtils.GetString(dt.Rows[i]["SPCODE"]);
                        brGoods.barcode = DbUtils.GetString(dt.Rows[i]["BARCODE"]);
                        brGoods.price = DbUtils.GetString(dt.Rows[i]["LSDJ"]);
                        brGoods.goodsType = DbUtils.GetInt(dt.Rows[i]["SPTYPE"]);
                        splist.Add(brGoods);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database error becomes false with an E1002 message. An empty result is not
                // an error and returns true with an empty list.
                msgInfo = ErrorMsg.E1002("GetSPList", "", ex, TipsMsg.GetTipInfo("20022"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// 精确查询商品接口
        /// 根据商品id，条码，品名或货号查询商品信息
        /// </summary>
        /// <param name="paramInfo">品名或助记码，门店Id，类型，货号，页号，页大小</param>
        /// <param name="msgInfo">返回提示信息</param>
        /// <returns>商品列表对象</returns>
        public static CategoryInfo SearchGoodsList(P_SearchBase paramInfo, out MsgInfo msgInfo)
        {
            // categoryInfo stays null on every early exit and on failure, and each of those paths
            // sets msgInfo. The one exception is the hand-off to GoodsProc_CZDFYHC, whose result
            // is returned as is.
            CategoryInfo categoryInfo = null;
            msgInfo = null;
            string YHLJLXDM = "";

            try
            {
                // storeCode serves as a fallback when storeId is empty. The chosen value is later
                // bound as FDBH and, when spjx is given, parsed with int.Parse, so in that case it
                // must be numeric.
                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    paramInfo.storeId = paramInfo.storeCode;
                }
                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的分店", TipsMsg.GetTipInfo("20052"));
                    return categoryInfo;
                }
                // queryType "3" lists goods sold at one terminal, so it cannot run without sktno.
                if (paramInfo.queryType == "3" && string.IsNullOrEmpty(paramInfo.sktno))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的款台", "");
                    return categoryInfo;
                }

                // 特定项目调用专用的查询商品方法
                if (!string.IsNullOrEmpty(paramInfo.sktno))
                {
                   // When sktno is given and its project code is Project_CzDFYHC,
                   // GoodsProc_CZDFYHC does the whole search instead, paging and inventory
                   // included.
                   if (BaseService.Common.VELLAVANProc.GetProjectCode(paramInfo.sktno, "105") == ProjectCode.Project_CzDFYHC.ToString())
                    {
                        return GoodsProc_CZDFYHC.SearchGoodsList(paramInfo, out msgInfo);
                    }
                }

                //解析分页
                if (paramInfo.pageNo <= 1)
                {
                    // pageNo is clamped to at least 1 and pageSize to at least 0 before the row
                    // bounds are computed.
                    paramInfo.pageNo = 1;
                }
                if (paramInfo.pageSize <= 0)
                {
                    paramInfo.pageSize = 0;
                }

                //按店铺查询
                if (paramInfo.queryType == "5")
                    paramInfo.shopid = paramInfo.queryData;
                
                //解析查询条件

                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                // start and end are the row bounds of the page. For example, pageNo 3 and pageSize
                // 20 give start 40 and end 60, and a pageSize of 0 gives 0 and 0; both go into the
                // bind object below. Just above, queryType "5" copies queryData into shopid, which
                // later switches on the flavor lookup.
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;  
                // inx numbers the goods in result order and starts at 0 on every call, so
                // numbering restarts on each page.
                int inx = 0; // 排序                   
                sbSql.Length = 0;

                //判断是否已经使用过此合同
                if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                {
                    // Before any search, each queryList entry of type "6" is checked against
                    // POS_XSHT and SKTPOS_XSHT. If that number is found with STATUS 3, 1, 4 or 7,
                    // the search stops and returns null, passing queryData to the message.
                    foreach (QueryType_Data queryList in paramInfo.queryList)
                    {
                        //合同号
                        if (queryList.queryType == "6")
                        {
                            sbSql.Append("SELECT * FROM POS_XSHT WHERE XSHTH=:XSHTH AND STATUS IN(3,1,4,7)");
                            sbSql.Append(" UNION SELECT * FROM SKTPOS_XSHT WHERE XSHTH=:XSHTH AND STATUS IN(3,1,4,7)");
                            obj = new
                            {
                                XSHTH = queryList.queryData
                            };
                            DataTable dtt = DbHelper.SelectAll(sbSql.ToString(), obj);
                            if (dtt != null && dtt.Rows.Count > 0)
                            {
                                msgInfo = ErrorMsg.E2001("", "合同号已使用不能再录入商品", queryList.queryData);
                                return null;
                            }
                        }
                    }
                }


                // The builder may still hold the contract query, so it is cleared before the goods
                // query is built.
                sbSql.Length = 0;
                // queryType "3" takes goods from the sales of one terminal, and every other type
                // takes them from SPXX with GTSP stock. Both shapes return the same column names,
                // with XSSL, KCSL, GOODGUID and URL filled by constants where unused, so the row
                // mapping below can read either.
                if (paramInfo.queryType == "3")
                {
                    // In this branch XSSL is the sum of ORDER_ITEM.XSSL over POS_ORDER rows with
                    // STATUS 1 for this terminal and store, while KCSL is the constant 0.
                    sbSql.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,SUM(A.XSSL) XSSL ,'' GOODGUID,'' URL");
                    sbSql.Append(",X.SPGG,X.SP_ID,0 KCSL,X.FKCXSBJ");
                    // The three version 1.19 columns must be added in the same cases here, in the
                    // GROUP BY below and in the row mapping, which reads them under the same
                    // check.
                    if (CommonUtils.CheckVersionBig("1.19"))
                    {
                        sbSql.Append(",X.LSDJ_MIN,X.HSFS,X.LYKCBJ ");
                    }
                    sbSql.Append(" & from SPXX X,ORDER_ITEM A,POS_ORDER C");
                    // SPXX joins ORDER_ITEM by SP_ID and POS_ORDER by ORDERNO, and SPXX and
                    // POS_ORDER must share FDBH, so only goods of this store appear.
                    sbSql.Append(" WHERE X.FDBH=C.FDBH");
                    sbSql.Append(" AND X.SP_ID=A.SP_ID");
                    sbSql.Append(" AND A.ORDERNO=C.ORDERNO");
                    sbSql.Append(" AND C.STATUS=1");
                    sbSql.Append(" AND A.SKTNO=:SKTNO");
                    sbSql.Append(" AND C.FDBH=:FDBH");
                    // The GROUP BY lists every selected SPXX column, the version 1.19 ones too.
                    sbSql.Append(" GROUP BY X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,X.SPGG,X.SP_ID,X.FKCXSBJ");
                    if (CommonUtils.CheckVersionBig("1.19"))
                    {
                        sbSql.Append(",X.LSDJ_MIN,X.HSFS,X.LYKCBJ ");
                    }
                    // Goods whose XSSL sum is 0 or negative are dropped from the list.
                    sbSql.Append(" HAVING SUM(A.XSSL) > 0");
                }
                else
                {
                    sbSql.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,0 XSSL,'' GOODGUID,'' URL");
                    // KCSL is computed per GTSP row as GZKCSL minus XSSL; for example, 50 and 12
                    // give 38. In this branch the output XSSL is the constant 0.
                    sbSql.Append(" ,X.SPGG,X.SP_ID,(G.GZKCSL-G.XSSL) AS KCSL,X.FKCXSBJ");
                    if (CommonUtils.CheckVersionBig("1.19"))
                    {
                        sbSql.Append(",X.LSDJ_MIN,X.HSFS,X.LYKCBJ ");
                    }
                    // item1name and item2name exist in the result only for queryType "2", and the
                    // mapping reads them only in that case.
                    if (paramInfo.queryType == "2")
                    {
                        sbSql.Append(",X.item1name,X.item2name");
                    }
                    if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                    {
                        foreach (QueryType_Data queryList in paramInfo.queryList)
                        {
                            // A non-empty type "9" entry adds SBNAME here, SPSB to the FROM list
                            // and the SP.SBID join further down. All three parts must stay in step
                            // or the SQL breaks.
                            if (queryList.queryType == "9")
                            {
                                if (!string.IsNullOrEmpty(queryList.queryData))
                                {
                                    sbSql.Append(" ,SP.NAME AS SBNAME ");
                                }
                            }
                        }
                    }
                    // SPFL L, GTSP G and BM B are always joined: L for the class filter, G for
                    // stock and department, and B for the BMDM filters.
                    sbSql.Append(" & from SPXX X,SPFL L,GTSP G,BM B");

                    if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                    {
                        foreach (QueryType_Data queryList in paramInfo.queryList)
                        {
                            // WY_SHOPITEM W is added for a type "6" entry so the contract filter
                            // below can join it to GTSP and SPXX.
                            if (queryList.queryType == "6")
                            {
                                sbSql.Append(" ,WY_SHOPITEM W ");
                            }
                            if (queryList.queryType == "9")
                            {
                                if (!string.IsNullOrEmpty(queryList.queryData))
                                {
                                    sbSql.Append(" ,SPSB SP ");
                                }
                            }

                        }
                    }
                    // Only FDBH is bound in the WHERE clause. The queryList filters below splice
                    // their values into the text through CommonUtils.StringToSql.
                    sbSql.Append(" WHERE X.FDBH=:FDBH");
                    sbSql.Append(" AND X.SP_ID=G.SP_ID " +
                        "  AND B.DEPTID=G.DEPTID ");

                    // Each queryList entry adds its own condition with AND, so entries narrow the
                    // result together. For example, type "0" with "ab" and type "4" with "03"
                    // require both a name match and a BMDM containing 03. Entries with an empty
                    // queryType add nothing, and for most types so does an empty queryData.
                    if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                    {
                        foreach (QueryType_Data queryList in paramInfo.queryList)
                        {
                            if (!string.IsNullOrEmpty(queryList.queryType))
                            {
                                //混合条件查商品
                                if (queryList.queryType == "-1")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // In a mixed search only the name side is upper-cased, so
                                        // "ab" becomes upper(X.NAME) LIKE '%AB%' OR X.SPCODE LIKE
                                        // '%ab%' OR X.BARCODE LIKE '%ab%'. The OR group is wrapped
                                        // in parentheses so it stays a single AND term.
                                        sbSql.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + queryList.queryData.ToUpper() + "%")
                                        + " OR X.SPCODE like " + CommonUtils.StringToSql("%" + queryList.queryData + "%")
                                        + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + queryList.queryData + "%")
                                        + ")"
                                        );
                                    }
                                }
                                //品名查询
                                else if (queryList.queryType == "0")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        sbSql.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + queryList.queryData.ToUpper() + "%") + ")");
                                    }
                                }
                                //编码或条码查询
                                else if (queryList.queryType == "1")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // Code search matches SPCODE or BARCODE as substrings.
                                        // Type "2" below is different: HH must equal queryData
                                        // exactly.
                                        sbSql.Append(" AND (X.SPCODE like " + CommonUtils.StringToSql("%" + queryList.queryData + "%")
                                        + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + queryList.queryData + "%")
                                        + ")"
                                        );
                                    }
                                }
                                //货号查询
                                else if (queryList.queryType == "2")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        sbSql.Append(" AND X.HH=" + CommonUtils.StringToSql(queryList.queryData));
                                    }
                                }
                                //部门代码查询
                                else if (queryList.queryType == "4")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // Type "4" matches queryData anywhere in BMDM, because
                                        // both sides are wildcarded. Type "7" below requires BMDM
                                        // to equal queryData.
                                        sbSql.Append(" and B.BMDM LIKE " + CommonUtils.StringToSql("%" + queryList.queryData + "%"));
                                    }
                                }
                                //店铺查询
                                else if (queryList.queryType == "5")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // Type "5" limits X.SHOPID to queryData. When "5" is the
                                        // top-level queryType it has also filled shopid, which
                                        // triggers the flavor lookup.
                                        sbSql.Append(" and X.SHOPID=" + CommonUtils.StringToSql(queryList.queryData) + " ");
                                    }
                                }
                                //合同号查询
                                else if (queryList.queryType == "6")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // In a contract search, X.HTH must equal the HTH returned
                                        // by the HT_JKPD/JKPDLYD subquery for queryData. It must
                                        // also belong to a contract linked through RYXX_SHOP,
                                        // WY_WLDPITEM, WY_WLDPDEF and HT to the person and
                                        // terminal bound as PERSON_ID and SKTNO. Because the first
                                        // test uses "=", the subquery may return at most one row;
                                        // a second row makes the database raise an error, which
                                        // ends in the catch.
                                        sbSql.Append(" AND W.DEPTID=G.DEPTID and W.HTH=X.HTH ");
                                        sbSql.Append(" and X.HTH = ( select J.HTH "
                                            + " from HT_JKPD H,JKPDLYD J " +
                                            " where H.status = 0 " +
                                            " and H.pzlx = 0 " +
                                            " and J.STATUS = 1 " +
                                            " AND H.JKPDJLBH = J.JLBH " +
                                            " and H.jkpzh =" + CommonUtils.StringToSql(queryList.queryData) +
                                            ")" +
                                            " AND X.HTH in ( SELECT T.HTH " +
                                            " FROM RYXX_SHOP P,WY_WLDPITEM M,WY_WLDPDEF F,HT T,VELLAVAN_SHOP H" +
                                            " WHERE P.SHOPID = M.SHOPID" +
                                            " AND M.WLDPID = F.WLDPID" +
                                            " AND T.HTH = M.HTH" +
                                            " AND P.PERSON_ID =:PERSON_ID" +
                                            " AND H.SHOPID = P.SHOPID AND H.SKTNO =:SKTNO )"
                                            );
                                    }
                                }
                                //根据部门编码集合查询
                                else if (queryList.queryType == "7")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        sbSql.Append(" and B.BMDM = " + CommonUtils.StringToSql(queryList.queryData) + " ");
                                    }
                                }
                                else if (queryList.queryType == "8")
                                {
                                    // Type "8" adds no SQL. Its queryData only travels into the
                                    // bind object as YHLJLXDM, and a later type "8" entry replaces
                                    // an earlier one.
                                    YHLJLXDM = queryList.queryData;
                                }
                                //拼音助记码查询
                                else if (queryList.queryType == "9")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        // The pinyin search requires PYM to contain queryData.
                                        // SP.SBID = X.SB ties each row to its SPSB row, which also
                                        // limits results to goods that have one.
                                        sbSql.Append(" and X.PYM  LIKE " + CommonUtils.StringToSql("%" + queryList.queryData + "%"));
                                        sbSql.Append(" AND SP.SBID=X.SB");
                                    }
                                }


                            }
                        }
                    }
                    else
                    {
                        // Without queryList, the top-level queryType and queryData pair is used,
                        // limited to types -1, 0, 1, 2, 4 and 5. Contract, exact BMDM and pinyin
                        // searches are only possible through queryList.
                        if (!string.IsNullOrEmpty(paramInfo.queryType))
                        {
                            //混合条件查商品
                            if (paramInfo.queryType == "-1")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + paramInfo.queryData.ToUpper() + "%")
                                    + " OR X.SPCODE like " + CommonUtils.StringToSql("%" + paramInfo.queryData + "%")
                                    + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + paramInfo.queryData + "%")
                                    + ")"
                                    );
                                }
                            }
                            //品名查询
                            else if (paramInfo.queryType == "0")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" AND (upper(X.NAME) like " + CommonUtils.StringToSql("%" + paramInfo.queryData.ToUpper() + "%") + ")");
                                }
                            }
                            //编码或条码查询
                            else if (paramInfo.queryType == "1")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" AND (X.SPCODE like " + CommonUtils.StringToSql("%" + paramInfo.queryData + "%")
                                    + " OR X.BARCODE like " + CommonUtils.StringToSql("%" + paramInfo.queryData + "%")
                                    + ")"
                                    );
                                }
                            }
                            //货号查询
                            else if (paramInfo.queryType == "2")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" AND X.HH=" + CommonUtils.StringToSql(paramInfo.queryData));
                                }
                            }
                            //部门代码查询
                            else if (paramInfo.queryType == "4")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" and B.BMDM LIKE " + CommonUtils.StringToSql("%" + paramInfo.queryData + "%"));
                                }
                            }
                            //店铺查询
                            else if (paramInfo.queryType == "5")
                            {
                                if (!string.IsNullOrEmpty(paramInfo.queryData))
                                {
                                    sbSql.Append(" and X.SHOPID=" + CommonUtils.StringToSql(paramInfo.queryData) + " ");
                                }
                            }
                        }
                    }

                    //选择大类查询
                    if (!string.IsNullOrEmpty(paramInfo.type))
                    {
                        // With a class type, L is the class row equal to type, and X.SPFL must
                        // start with it. For example, type "01" matches X.SPFL "0102" because
                        // substr("0102",1,2) is "01". Without a type, L simply joins on equal
                        // SPFL.
                        sbSql.Append(" and L.SPFL=" + CommonUtils.StringToSql(paramInfo.type));
                        sbSql.Append(" AND substr(X.SPFL,1,length(L.SPFL)) = L.SPFL");
                    }
                    else
                    {
                        sbSql.Append(" AND X.SPFL = L.SPFL");
                    }
                }

                //排序
                if (paramInfo.sortKeyword == "1") //按单价
                {
                    // sortKeyword "1" sorts by LSDJ. "2" sorts by XSSL, which is the sold quantity
                    // for queryType "3" and 0 on every row otherwise. Any other value sorts by
                    // SPFL. Order is ascending unless sortType is "2".
                    sbSql.Append(" order by X.LSDJ");
                }
                else if (paramInfo.sortKeyword == "2") //销售数量
                {
                    sbSql.Append(" order by XSSL");
                }
                else
                {
                    sbSql.Append(" order by X.SPFL ");//按类别
                }
                if (paramInfo.sortType == "2")
                {
                    sbSql.Append(" desc");
                }
                // GetToRN receives the normalised pageNo and pageSize, and its returned SQL is
                // what DbHelper runs.
                string sql = DbUtils.GetToRN(sbSql.ToString(), paramInfo.pageNo, paramInfo.pageSize, "");
                // BMID comes from tradeMarkId and YHLJLXDM from a type "8" entry. sktno is bound
                // for the terminal conditions; PERSON_ID is not part of this object.
                obj = new { FDBH = paramInfo.storeId, BMID = paramInfo.tradeMarkId, start = start, end = end, sktno = paramInfo.sktno, YHLJLXDM = YHLJLXDM };
                DataTable dataTable = DbHelper.SelectAll(sql, obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // categoryInfo is created only when at least one row comes back, and its
                    // goodsList receives the goods in query order.
                    categoryInfo = new CategoryInfo();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        CategoryGoodsInfo goods = new CategoryGoodsInfo();
                        goods.code = DbUtils.GetString(dataTable.Rows[i]["SPCODE"]);
                        goods.name = DbUtils.GetString(dataTable.Rows[i]["NAME"]);
                        goods.barcode = DbUtils.GetString(dataTable.Rows[i]["BARCODE"]);
                        // price is formatted from a double through ToString, so it follows the
                        // current culture's number format. GetSPList differs: it copies LSDJ
                        // straight as a string.
                        goods.price = DbUtils.GetDouble(dataTable.Rows[i]["LSDJ"]).ToString();
                        goods.spfl = DbUtils.GetString(dataTable.Rows[i]["SPFL"]);
                        goods.inx = inx;
                        goods.ctrlNegSell = DbUtils.GetInt(dataTable.Rows[i]["FKCXSBJ"]);
                        goods.count = DbUtils.GetDouble(dataTable.Rows[i]["XSSL"]).ToString();
                        goods.goodsGuid = DbUtils.GetString(dataTable.Rows[i]["GOODGUID"]);
                        goods.imageUrl = DbUtils.GetString(dataTable.Rows[i]["URL"]);
                        goods.specification = DbUtils.GetString(dataTable.Rows[i]["SPGG"]);
                        // stock carries KCSL, which is 0 for queryType "3" and the GTSP difference
                        // otherwise.
                        goods.stock = DbUtils.GetDouble(dataTable.Rows[i]["KCSL"]).ToString();
                        goods.id = DbUtils.GetInt(dataTable.Rows[i]["SP_ID"]).ToString();
                        // The reads below mirror the conditional SELECT parts. DataRow throws
                        // ArgumentException for a column the query did not return, so each check
                        // here must match the one that added the column.
                        if (paramInfo.queryType == "2")
                        {
                            goods.item1name = DbUtils.GetString(dataTable.Rows[i]["item1name"]);
                            goods.item2name = DbUtils.GetString(dataTable.Rows[i]["item2name"]);
                        }
                        if (CommonUtils.CheckVersionBig("1.19"))
                        {
                            goods.minPrice = DbUtils.GetDouble(dataTable.Rows[i]["LSDJ_MIN"]).ToString();
                            goods.hsfs = DbUtils.GetInt(dataTable.Rows[i]["HSFS"]);
                            goods.lykcbj = DbUtils.GetInt(dataTable.Rows[i]["LYKCBJ"]);
                        }
                        if (paramInfo.queryList != null && paramInfo.queryList.Count > 0)
                        {
                            foreach (QueryType_Data queryList in paramInfo.queryList)
                            {
                                if (queryList.queryType == "9")
                                {
                                    if (!string.IsNullOrEmpty(queryList.queryData))
                                    {
                                        goods.sbName = DbUtils.GetString(dataTable.Rows[i]["SBNAME"]);
                                    }
                                }
                            }
                        }
                        // With spjx set, price and minPrice are replaced from the SPXX_FDJX row
                        // for this store and spjx when such a row exists. storeId must parse as an
                        // int here.
                        if (!string.IsNullOrEmpty(paramInfo.spjx))
                        {
                            QueryOrderJDGoodsInfo(int.Parse(paramInfo.storeId), paramInfo.spjx, goods, out msgInfo);
                        }
                        categoryInfo.goodsList.Add(goods);
                        inx++;
                    }
                }
                else
                {
                    // No rows, whether from no match or from a page past the end, returns null
                    // with a not-found message, and the flavor and inventory steps are skipped.
                    categoryInfo = null;
                    msgInfo = ErrorMsg.E2001("没有找到商品");
                    return categoryInfo;
                }
                //添加商品附加项
                if (!string.IsNullOrEmpty(paramInfo.shopid))
                {
                    // For a shop search, each listed goods gets its flavor list from
                    // GoodsFlavorProc. shopid and each goods id must parse as int; otherwise the
                    // exception ends the whole search with null.
                    foreach (CategoryGoodsInfo goods in categoryInfo.goodsList)
                    {
                        goods.flavorList = GoodsFlavorProc.GetCYGoodsFlavorList(int.Parse(paramInfo.shopid), int.Parse(goods.id), out msgInfo);
                    }
                }

           

                //盘点
                string LSH = "";
                // The inventory step copies per-goods counts onto the listed goods. It uses the
                // store's most recent POS_INVENTORY record of today for the given BJ, once for
                // TYPE 0 and once for TYPE 2, 3 or 4.
                if (categoryInfo != null && paramInfo.queryInventory)
                {
                    sbSql.Length = 0;
                    // The same-day test is written per database: DATE_FORMAT with NOW() for MySQL,
                    // and TRUNC against SYSDATE for the other database type.
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.DbType_Mysql)
                    {
                        sbSql.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE=0 AND BJ=:BJ "
                        + " AND DATE_FORMAT(SJ,'%Y-%m-%d')=DATE_FORMAT(NOW(),'%Y-%m-%d') "
                        + " ORDER BY SJ DESC ");
                    }
                    else
                    {
                        sbSql.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE=0 AND BJ=:BJ "
                            + " AND TRUNC(SJ)=TRUNC(SYSDATE) "
                            + " ORDER BY SJ DESC ");
                    }
                    obj = new { FDBH = paramInfo.storeId, BJ = paramInfo.bj };
                    dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Rows are ordered by SJ descending, so row 0 is the latest record of the
                        // day; earlier records from the same day are ignored.
                        LSH = DbUtils.GetString(dataTable.Rows[0]["LSH"]);

                        sbSql.Length = 0;
                        sbSql.Append("SELECT COUNT,SPID from POS_INVENTORY_ITEM ");
                        sbSql.Append(" WHERE LSH=:LSH AND TYPE=0 AND FDBH=:FDBH ");

                        obj = new { LSH = LSH, FDBH = paramInfo.storeId };
                        dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                        if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                            {
                                // Each item row is matched to the page's goods by comparing SPID
                                // as text with goods.id, which was built from SP_ID as an int.
                                // Goods absent from the record are left unchanged. The work grows
                                // as item rows times goods on the page.
                                for (int j = 0; j < categoryInfo.goodsList.Count; j++)
                                {
                                    if (DbUtils.GetString(dataTable.Rows[i]["SPID"]) == categoryInfo.goodsList[j].id)
                                    {
                                        categoryInfo.goodsList[j].inventoryGoodCount = DbUtils.GetDouble(dataTable.Rows[i]["COUNT"]).ToString();
                                    }
                                }
                            }
                        }
                    }

                    // One record serves all three counts: the latest of today's records with TYPE
                    // 2, 3 or 4. Its items are then split by their own TYPE.
                    sbSql.Length = 0;
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.DbType_Mysql)
                    {
                        sbSql.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE in (2,3,4) AND BJ=:BJ "
                      + " AND DATE_FORMAT(SJ,'%Y-%m-%d')=DATE_FORMAT(NOW(),'%Y-%m-%d') "
                      + " ORDER BY SJ DESC ");
                    }
                    else
                    {
                        sbSql.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE in (2,3,4) " +
                            " AND BJ=:BJ " +
                            " AND TRUNC(SJ)=TRUNC(SYSDATE) " +
                            " ORDER BY SJ DESC ");
                    }
                    obj = new { FDBH = paramInfo.storeId, BJ = paramInfo.bj };
                    dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        LSH = DbUtils.GetString(dataTable.Rows[0]["LSH"]);

                        sbSql.Length = 0;
                        sbSql.Append("SELECT COUNT,SPID,TYPE from POS_INVENTORY_ITEM ");
                        sbSql.Append(" WHERE LSH=:LSH AND TYPE in (2,3,4) " +
                            " AND FDBH=:FDBH ");

                        obj = new { LSH = LSH, FDBH = paramInfo.storeId };
                        dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                        if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                            {
                                for (int j = 0; j < categoryInfo.goodsList.Count; j++)
                                {
                                    if (DbUtils.GetString(dataTable.Rows[i]["SPID"]) == categoryInfo.goodsList[j].id)
                                    {
                                        // Item TYPE 2 fills requireGoodCount, 3 fills
                                        // lossGoodCount and 4 fills surplusGoodCount; any other
                                        // TYPE is ignored.
                                        if (DbUtils.GetInt(dataTable.Rows[i]["TYPE"]) == 2)
                                        {
                                            categoryInfo.goodsList[j].requireGoodCount = DbUtils.GetDouble(dataTable.Rows[i]["COUNT"]).ToString();
                                        }
                                        else if (DbUtils.GetInt(dataTable.Rows[i]["TYPE"]) == 3)
                                        {
                                            categoryInfo.goodsList[j].lossGoodCount = DbUtils.GetDouble(dataTable.Rows[i]["COUNT"]).ToString();
                                        }
                                        else if (DbUtils.GetInt(dataTable.Rows[i]["TYPE"]) == 4)
                                        {
                                            categoryInfo.goodsList[j].surplusGoodCount = DbUtils.GetDouble(dataTable.Rows[i]["COUNT"]).ToString();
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
                // Any failure discards the whole result and returns null, including one in the
                // flavor or inventory steps after goods were found. The exception is logged.
                categoryInfo = null;
                msgInfo = ErrorMsg.E2002("搜索商品信息，服务器异常", TipsMsg.GetTipInfo("20053"));
                LogHelper.Error("SearchGoodsList", "搜索商品信息异常", ex, "");
            }

            return categoryInfo;
        }

        /// <summary>
        /// 查询YOYO报价的商品
        /// </summary>
        /// <param name="paramInfo">品名或助记码，门店Id，类型，货号，页号，页大小</param>
        /// <param name="msgInfo">返回提示信息</param>
        /// <returns>商品列表对象</returns>
        public static List<YoYoItemInfo> SearchGoodsForYOYO(P_SearchBase paramInfo, out MsgInfo msgInfo)
        {
            // Returns null both when nothing matches and on failure, with msgInfo set each time,
            // so an empty list is never returned.
            List<YoYoItemInfo> yoyoItemList = null;
            msgInfo = null;
            try
            {
                // Applies the same store fallback and terminal checks as SearchGoodsList, with the
                // same error texts.
                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    paramInfo.storeId = paramInfo.storeCode;
                }
                if (string.IsNullOrEmpty(paramInfo.storeId))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的分店", TipsMsg.GetTipInfo("20052"));
                    return yoyoItemList;
                }
                if (paramInfo.queryType == "3" && string.IsNullOrEmpty(paramInfo.sktno))
                {
                    msgInfo = ErrorMsg.E2001("SearchGoodsList", "无效的款台", "");
                    return yoyoItemList;
                }

                //解析查询条件
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;
                sbSql.Length = 0;
                // Only SPXX rows for the store with SZSPBJ = 1 are listed, with no GTSP, SPFL or
                // BM join. The SQL is not passed through GetToRN, so every matching row comes
                // back, although start and end are bound.
                sbSql.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SZSPBJ,X.HH");
                sbSql.Append(" from SPXX X ");
                sbSql.Append(" WHERE X.FDBH=:FDBH ");
                sbSql.Append(" AND X.SZSPBJ=1");

                //排序
                if (paramInfo.sortKeyword == "1") //按单价
                {
                    sbSql.Append(" order by X.LSDJ");
                }
                else if (paramInfo.sortKeyword == "2") //销售数量
                {
                    // XSSL is the goods' sales quantity in SPXX.
                    sbSql.Append(" order by XSSL");
                }
                else
                {
                    // The default order here is SPCODE, where SearchGoodsList uses SPFL.
                    sbSql.Append(" order by X.SPCODE ");//按编码
                }
                if (paramInfo.sortType == "2")
                {
                    sbSql.Append(" desc");
                }
                string sql = sbSql.ToString();
                obj = new { FDBH = paramInfo.storeId, start = start, end = end };
                DataTable dataTable = DbHelper.SelectAll(sql, obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    yoyoItemList = new List<YoYoItemInfo>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        YoYoItemInfo item = new YoYoItemInfo();
                        // HH goes to itemCode, NAME to itemName and SPCODE to plu; unitPrice is
                        // read through DbUtils.GetMoney.
                        item.itemCode = DbUtils.GetString(dataTable.Rows[i]["HH"]);
                        item.itemName = DbUtils.GetString(dataTable.Rows[i]["NAME"]);
                        item.plu = DbUtils.GetString(dataTable.Rows[i]["SPCODE"]);
                        item.unitPrice = DbUtils.GetMoney(dataTable.Rows[i]["LSDJ"]);
                        item.unitType = 0;
                        int szspbj = DbUtils.GetInt(dataTable.Rows[i]["SZSPBJ"]);
                        // unitType is 1 only when SZSPBJ is 2, otherwise 0. isLock is always 0 and
                        // isOn always 1.
                        if (szspbj == 2)
                        {
                            item.unitType = 1;
                        }
                        item.isLock = 0;
                        item.isOn = 1;
                        yoyoItemList.Add(item);

                    }
                }
                else
                {
                    yoyoItemList = null;
                    msgInfo = ErrorMsg.E2002("没有找到商品", TipsMsg.GetTipInfo("20053"));
                }
            }
            catch (Exception ex)
            {
                yoyoItemList = null;
                msgInfo = ErrorMsg.E2002("搜索商品信息，服务器异常", TipsMsg.GetTipInfo("20053"));
                LogHelper.Error("SearchGoodsList", "搜索商品信息异常", ex, "");
            }
            return yoyoItemList;
        }

        /// <summary>
        /// 处理称重商品
        /// </summary>
        /// <param name="storeId">门店id</param>
        /// <param name="InputCode">条码</param>
        /// <param name="goods">输出商品类</param>
        public static bool CheckBulkProc(int storeId, string InputCode, Goods goods)
        {


            //不需要处理
            if (string.IsNullOrEmpty(InputCode))
            {
                // An empty code returns true without touching goods. GetGoodsInfo looks only at
                // this result, so a lookup without a code still counts as parsed there.
                return true;
            }
            //处理散装
            string BulkSP_ZL;
            string BulkSP_JE;
            string BulkSP_SL;
            int length = 0;
            // The starting value of 5 is replaced by PLULENGTH from the store configuration before
            // any parsing.
            int detalPLULength = 5;
            string code = "";
            Boolean tempBool = false;
            string mTempCode = InputCode;

            ConfigData.ConfigDataItem configData;
            MsgInfo msgInfo=null;
            // The store configuration supplies the three two-character prefixes compared below and
            // the PLU length. The msgInfo from this call is not inspected.
            configData = ConfigProc.GetConfigData(storeId.ToString(), out msgInfo);
            
            BulkSP_ZL = configData.BulkSP_ZL; //获取称重商品条码前两位数
            BulkSP_JE = configData.BulkSP_JE; //获取计金额前两位数
            BulkSP_SL = configData.BulkSP_SL;  //获取计数量前两位数
            detalPLULength = configData.PLULENGTH;//PLUBarCodeLength
            
            // iPluMode is 2 only when the PLUMode app setting is "2", otherwise 0. Mode 2 moves
            // the PLU start from index 2 back to index 0 and widens the value field by two
            // characters.
            string PLUMode = ConfigurationManager.AppSettings["PLUMode"];
            int iPluMode = 0;
            if (!string.IsNullOrEmpty(PLUMode) && PLUMode.ToUpper() == "2")
            {
                iPluMode = 2;
            }

            // Only 13- and 18-character codes are parsed. Any other length returns false, with
            // CodeBulk set to an empty string.
            length = mTempCode.Length;
            //18位码
            if (length == 18)
            {
                //计数量
                if (mTempCode.Substring(0, 2) == BulkSP_SL)
                {
                    // For 18-character codes the prefixes are tested in the order SL, ZL, JE, so
                    // if two configured prefixes are equal, the earlier test wins. Non-digit
                    // characters in a parsed field make Convert throw, and this method has no
                    // catch.
                    goods.BulkSpType = 4;
                    // The PLU is detalPLULength characters starting at index 2 - iPluMode. With
                    // length 5 and mode 0 that is characters 2 to 6; with mode 2 it is characters
                    // 0 to 4, which include the prefix.
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);

                    // The money field starts right after the PLU and always ends before index 12,
                    // since 2 - iPluMode + detalPLULength + 15 + iPluMode - 5 - detalPLULength =
                    // 12. With PLU length 5 and mode 0 it is characters 7 to 11; with mode 2 it is
                    // characters 5 to 11; with PLU length 6 and mode 0 it is characters 8 to 11.
                    goods.SaleMoney = Convert.ToInt32(mTempCode.Substring(2 - iPluMode + detalPLULength, 15 + iPluMode - 5 - detalPLULength).ToString());   //金额
                    // The count is characters 12 to 16 read as a whole number, so "00003" gives 3.
                    // The final character at index 17 is not read.
                    goods.SaleCount = Convert.ToDouble(mTempCode.Substring(12, 5));     //数量
                    tempBool = true;
                }
                //计重
                else if (mTempCode.Substring(0, 2) == BulkSP_ZL)
                {
                    goods.BulkSpType = 1;
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);

                    goods.SaleMoney = Convert.ToInt32(mTempCode.Substring(2 - iPluMode + detalPLULength, 15 + iPluMode - 5 - detalPLULength).ToString());   //金额
                    // For ZL and JE the same five characters are divided by 1000 and rounded to
                    // three places, so "01250" gives 1.25. Both set BulkSpType 1, so ProcBulk
                    // derives the price from money and count.
                    goods.SaleCount = Math.Round(Convert.ToDouble(mTempCode.Substring(12, 5)) / 1000.0, 3);     //数量
                    tempBool = true;
                }
                //计金额
                else if (mTempCode.Substring(0, 2) == BulkSP_JE)
                {
                    goods.BulkSpType = 1;
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);

                    goods.SaleMoney = Convert.ToInt32(mTempCode.Substring(2 - iPluMode + detalPLULength, 15 + iPluMode - 5 - detalPLULength).ToString());   //金额
                    goods.SaleCount = Math.Round(Convert.ToDouble(mTempCode.Substring(12, 5)) / 1000.0, 3);     //数量
                    tempBool = true;
                }
            }
            //13位码
            else if (length == 13)
            {
                // For 13-character codes the order is ZL, JE, SL. The value field again runs from
                // after the PLU to index 11 and leaves the last character unread; with PLU length
                // 5 and mode 0 it is characters 7 to 11.
                if (mTempCode.Substring(0, 2) == BulkSP_ZL)
                {
                    goods.BulkSpType = 2;
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);
                    double val = Convert.ToDouble(mTempCode.Substring(2 - iPluMode + detalPLULength, 10 + iPluMode - detalPLULength));
                    // ZL divides the value by 1000 and rounds to three places, so "01250" gives
                    // SaleCount 1.25, with BulkSpType 2.
                    goods.SaleCount = Math.Round(val / 1000.0, 3);
                    tempBool = true;
                }
                else if (mTempCode.Substring(0, 2) == BulkSP_JE)
                {
                    goods.BulkSpType = 3;
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);
                    // JE keeps the value whole as SaleMoney, with BulkSpType 3, and leaves
                    // SaleCount for ProcBulk to derive.
                    goods.SaleMoney = Convert.ToInt32(mTempCode.Substring(2 - iPluMode + detalPLULength, 10 + iPluMode - detalPLULength).ToString());   //金额
                    tempBool = true;
                }
                else if (mTempCode.Substring(0, 2) == BulkSP_SL)
                {
                    goods.BulkSpType = 4;
                    code = mTempCode.Substring(2 - iPluMode, detalPLULength);
                    // SL takes the value as SaleCount without scaling, with BulkSpType 4.
                    goods.SaleCount = Convert.ToDouble(mTempCode.Substring(2 - iPluMode + detalPLULength, (10 + iPluMode - detalPLULength)).ToString());   // 计数量
                    tempBool = true;
                }
            }



            // CodeBulk receives the parsed PLU, or an empty string when no prefix matched;
            // GetGoodsInfo uses it in place of the scanned code.
            goods.CodeBulk = code;
            return tempBool;
        }

        /// <summary>
        /// 称重商品处理
        /// </summary>
        /// <param name="goods">输出称重商品类</param>
        public static bool ProcBulk(Goods goods)
        {
            // Derives whichever of SaleMoney, Price and SaleCount the barcode did not carry,
            // chosen by BulkSpType. Any other type value changes nothing, and the method always
            // returns true.
            switch (goods.BulkSpType)
            {
                case 0:
                    // Types 0 and 4 compute money as Price times SaleCount, rounded to a whole
                    // number by Convert.ToInt32, which rounds halves to even. For example, 1250 ×
                    // 1.234 = 1542.5 gives 1542.
                    goods.SaleMoney = Convert.ToInt32(goods.Price * goods.SaleCount);
                    break;
                case 1:
                    // Type 1 already carries both money and count from an 18-character code, so
                    // the unit price is derived: 1500 / 1.2 gives 1250.
                    goods.Price = Convert.ToInt32(goods.SaleMoney / goods.SaleCount);
                    break;
                case 2:
                    // Type 2 computes money only for SPTYPE 0 goods; other goods keep SaleMoney as
                    // it was.
                    if (goods.GoodsType == 0) //单品正常商品
                    {
                        goods.SaleMoney = Convert.ToInt32(goods.Price * goods.SaleCount);
                    }
                    break;
                case 3:
                    if (goods.GoodsType == 0) //单品正常商品
                    {
                        // Type 3 for SPTYPE 0 computes the count as money over price to three
                        // places, so 1000 / 800 gives 1.25. Other goods become one unit priced at
                        // the scanned money.
                        goods.SaleCount = Math.Round(Convert.ToDouble(goods.SaleMoney) / Convert.ToDouble(goods.Price), 3);
                    }
                    else
                    {
                        goods.SaleCount = 1;
                        goods.Price = goods.SaleMoney;
                    }
                    break;
                case 4:
                    goods.SaleMoney = Convert.ToInt32(goods.Price * goods.SaleCount);
                    break;
            }
            return true;
        }

        /// <summary>
        /// 根据商品ID获得商品详细信息
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="storeId">门店ID</param>
        /// <param name="orderNo">流水号</param>
        /// <param name="sktno">款台号</param>
        /// <param name="flag">0:整单退货,1:退条码，其它：什么检查都没有</param>
        /// <returns></returns>
        public static bool GetGoodsInfo(Goods goods, int storeId, string orderNo, string sktno, int flag = 0)
        {
            // msgInfo is local, so messages set here never reach the caller, and problems are
            // reported only through the return value.
            MsgInfo msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();

            VELLAVAN vellavan;
            // The terminal settings decide which optional columns are read; without them the
            // method returns false before touching goods.
            VELLAVANProc.GetVELLAVANInfo(sktno, storeId.ToString(), out vellavan, out msgInfo, 0);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return false;
            }
            try
            {
                sbSql.Length = 0;
                // Fills the passed goods from the SPXX row matching goods.Id and storeId. If no
                // row matches it returns true and leaves goods unchanged, so true does not prove
                // the goods exist.
                sbSql.Append(" select SP_ID,SPCODE,BARCODE,NAME,UNIT,SPGG,PACKED,szspbj,FKCXSBJ,SPTYPE,HSFS,LSDJ,HYLSDJ,STATUS,SPFL,SHOPID,SLYXS,FKCXSSJ,LYKCBJ");
                // The duty-free columns are selected only when permit_freetax is 1, and they are
                // read under the same test below.
                if (vellavan.permit_freetax == 1)
                {
                    sbSql.Append("," + DbUtils.GetNvl("nvl(WEIGHT,0)") + " as WEIGHT,FREE_TZBJ,FREE_TZJS,MS_XLMC");
                }

                if (CommonUtils.CheckVersionBig("1.19"))
                {
                    sbSql.Append(",LSDJ_MIN");
                }
                if (CommonUtils.CheckVersionBig("1.25"))
                {
                    sbSql.Append(",HH,SPHS ");
                }
                // HTH is selected for Project_CZYH or when CheckVersionBig("1.36") holds, and it
                // is read under the same condition.
                if (vellavan.projectCode == CommonService.PubData.ProjectCode.Project_CZYH.ToString() || CommonUtils.CheckVersionBig("1.36"))
                {
                    sbSql.Append(",HTH ");
                }
                sbSql.Append(",SB ");
                sbSql.Append(" from SPXX ");
                sbSql.Append(" where SP_ID=:SP_ID");
                sbSql.Append(" and FDBH=:FDBH");
                obj = new { SP_ID = goods.Id, FDBH = storeId };
                DataTable dt = new DataTable();
          
                dt = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the fields below are copied. Id, Code, BarCode and Price stay as the
                    // caller set them, while VipPrice, MinPrice and the descriptive fields are
                    // replaced.
                    goods.Name = DbUtils.GetString(dt.Rows[0]["NAME"]);
                    goods.Unit = DbUtils.GetString(dt.Rows[0]["UNIT"]);
                    goods.GoodsType = DbUtils.GetInt(dt.Rows[0]["SPTYPE"]);
                    goods.Packaged = DbUtils.GetBool(dt.Rows[0]["PACKED"]);
                    goods.CanDecimal = DbUtils.GetInt(dt.Rows[0]["SLYXS"]) == 1;
                    goods.ClassType = DbUtils.GetString(dt.Rows[0]["SPFL"]);
                    goods.IHsfs = DbUtils.GetInt(dt.Rows[0]["HSFS"]);
                    goods.Status = DbUtils.GetInt(dt.Rows[0]["STATUS"]);
                    goods.CtrlNegSell = DbUtils.GetInt(dt.Rows[0]["FKCXSBJ"]);
                    goods.NegSell = DbUtils.GetInt(dt.Rows[0]["FKCXSSJ"]);
                    goods.VipPrice = DbUtils.GetMoney(dt.Rows[0]["HYLSDJ"]);
                    goods.ShopId =DbUtils.GetInt(dt.Rows[0]["SHOPID"]);
                    if (CommonUtils.CheckVersionBig("1.19"))
                    {
                        goods.MinPrice = DbUtils.GetMoney(dt.Rows[0]["LSDJ_MIN"]);
                    }

                    goods.Spgg = DbUtils.GetString(dt.Rows[0]["SPGG"]);
                    if (CommonUtils.CheckVersionBig("1.25"))
                    {
                        goods.Sphh = DbUtils.GetString(dt.Rows[0]["HH"]);
                        goods.Sphs = DbUtils.GetString(dt.Rows[0]["SPHS"]);
                        goods.Sphs = DbUtils.GetString(dt.Rows[0]["SPHS"]);
                    }
                    goods.Lykcbj = DbUtils.GetInt(dt.Rows[0]["LYKCBJ"]);
                    if (vellavan.permit_freetax == 1)
                    {
                        goods.Weight = DbUtils.GetDouble(dt.Rows[0]["WEIGHT"]);
                        goods.IsSuit = DbUtils.GetInt(dt.Rows[0]["FREE_TZBJ"]);
                        goods.Free_tzjs = DbUtils.GetInt(dt.Rows[0]["FREE_TZJS"]);
                        goods.Ms_xlmc = DbUtils.GetString(dt.Rows[0]["MS_XLMC"]);
                    }
                    if (vellavan.projectCode == CommonService.PubData.ProjectCode.Project_CZYH.ToString() || CommonUtils.CheckVersionBig("1.36"))
                    {
                        goods.HTH = DbUtils.GetInt(dt.Rows[0]["HTH"]);
                    }
                    goods.SbId = DbUtils.GetInt(dt.Rows[0]["SB"]);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("通过商品id查商品信息", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据条码或商品ID获得商品详细信息
        /// </summary>
        /// <param name="storeId">门店code</param>
        /// <param name="orderJYLX">销售类型,0:销售,1:退货,2:现金归还</param>
        /// <param name="inputCode">条码spcode</param>
        /// <param name="orderNo">流水号</param>
        /// <param name="sktno">款台号</param>
        /// <param name="msgInfo">返回提示信息</param>
        /// <param name="giftGoods">0非赠品、1赠品剔除方式、2赠品抵扣方式</param>
        /// <param name="spid">商品id，默认-1，传入则根据商品id查询（若传入商品id，inputCode为空）</param>
        /// <param name="spjx">商品价格校验，默认-1不校验</param>
        /// <param name="yyyInfo">营业员信息，默认null不限，若有指定则会将营业员所属门店和部门限制性商品查询范围。</param>
        /// <returns></returns>
        public static Goods GetGoodsInfo(int storeId, OrderJYLX orderJYLX, string inputCode, string orderNo, string sktno, out MsgInfo msgInfo, int giftGoods = 0, int spid = -1, int spjx = -1, Person yyyInfo = null)
        {
            
            // Finds one sellable goods by scanned code or SP_ID. It parses a bulk barcode, maps
            // the code through SPBARCODE, reads SPXX by SP_ID, SPCODE or BARCODE, then applies the
            // duty-free, status and price rules and the gold, spjx and bulk adjustments. A failed
            // rule returns null with msgInfo set.
            Goods goods = null;
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();
            VELLAVAN vellavan;
            // Without terminal settings nothing else can be decided, because they drive the
            // duty-free filters and columns.
            VELLAVANProc.GetVELLAVANInfo(sktno, storeId.ToString(), out vellavan, out msgInfo, 0);
            if (vellavan == null)
            {
                msgInfo = ErrorMsg.E2001("没有查到款台配置");
                return goods;
            }
            else if (string.IsNullOrEmpty(inputCode) && spid < 0)
            {
                // A lookup needs a code or a non-negative spid. A spid of 0 passes this check but
                // counts as absent in the spid <= 0 test below.
                msgInfo = ErrorMsg.E2001("传入条件无效");
                return goods;
            }
            double tmpRmainder = 0;
            goods = new Goods();
            goods.Spjx = spjx;
            // CheckBulkProc runs outside the try block, so a parsing exception propagates to the
            // caller. It also returns true for an empty code, so a lookup by spid alone still
            // reaches ProcBulk at the end.
            Boolean istrue = CheckBulkProc(storeId, inputCode, goods);
            if (istrue)
            {
                tmpRmainder = goods.SaleCount;
                // A SaleCount of exactly -1 negates both SaleCount and Price before the lookups.
                if (tmpRmainder == -1)
                {
                    goods.SaleCount = -goods.SaleCount;
                    goods.Price = -goods.Price;
                }
                // For a bulk code, the PLU replaces the scanned code in every following lookup and
                // message.
                inputCode = goods.CodeBulk;
            }
            sbSql.Length = 0;
            obj = new object();
            DataTable dtTable = new DataTable();
            try
            {
               
                // SPBARCODE is consulted only when no positive spid was given. A hit supplies the
                // spid for the SPXX query; a miss leaves spid unchanged, so the query by SPCODE
                // runs.
                if (spid <=0)
                {
                    //1.先查条码表
                    try
                    {
                        // yyyInfo limits the barcode to goods with a GTSP row in the person's shop
                        // when ShopID is positive, otherwise in the person's department. These ids
                        // are spliced into the text as numbers.
                        sbSql.Append("select A.SP_ID,A.LX from SPBARCODE A");
                        if (yyyInfo != null){
                            sbSql.Append(" ,GTSP B");
                        }
                        sbSql.Append(" where A.BARCODE =:BARCODE ");
                        // permit_freetax -1 adds no FREE_SPBJ filter here. Otherwise a duty-free
                        // terminal selling non-gift goods needs FREE_SPBJ 1, and a non-duty-free
                        // terminal or any gift needs FREE_SPBJ 0; for example, permit_freetax 1
                        // with giftGoods 2 gives FREE_SPBJ=0.
                        if (vellavan.permit_freetax != -1)
                        {
                            if (vellavan.permit_freetax == 1 && giftGoods == 0)
                            {
                                sbSql.Append(" AND A.FREE_SPBJ =1");
                            }
                            else if (vellavan.permit_freetax == 0 || giftGoods != 0)
                            {
                                sbSql.Append(" AND A.FREE_SPBJ=0");
                            }
                        }
                        if (yyyInfo != null){
                           if (yyyInfo.ShopID > 0)
                           {
                               sbSql.Append(" AND A.SP_ID=B.SP_ID AND B.SHOPID = " + yyyInfo.ShopID);
                           }else{
                               sbSql.Append(" AND A.SP_ID=B.SP_ID AND B.DEPTID = " + yyyInfo.PersonDeptId);
                           } 
                        }
                        
                        obj = new { BARCODE = inputCode };
                        dtTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                        if (dtTable != null && dtTable.Rows.Count > 0)
                        {
                            
                            // When several barcode rows match, the first one supplies SP_ID. LX 5
                            // also keeps the scanned code in Xj_Barcode.
                            spid = DbUtils.GetInt(dtTable.Rows[0]["SP_ID"]);
                            int spbarcode_lx = DbUtils.GetInt(dtTable.Rows[0]["LX"]);
                            if (spbarcode_lx == 5)
                            {
                                goods.Xj_Barcode = inputCode;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the barcode step returns null at once, without reaching the
                        // outer catch.
                        msgInfo = ErrorMsg.E1002("GetGoodsInfo", "", ex, "");
                        return null;
                    }
                }
                sbSql.Length = 0;
                // The SPXX query is keyed by spid when one is known, and otherwise by SPCODE equal
                // to the code. If that finds nothing, the same columns are queried again by
                // BARCODE.
                sbSql.Append(" select SP_ID,SPCODE,BARCODE,SPXX.NAME AS NAME,UNIT,SPGG,PACKED,szspbj,FKCXSBJ,SPTYPE,HSFS,LSDJ,HYLSDJ,STATUS,SPFL,SHOPID,SLYXS,FKCXSSJ,LYKCBJ");
                if (CommonUtils.CheckVersionBig("1.19"))
                {
                    sbSql.Append(",LSDJ_MIN");
                }
                if (vellavan.permit_freetax == 1)
                {
                    sbSql.Append(",MS_SL,MS_SPDL,MS_SPXL,MS_WSJG,ECODE,FREE_SPBJ," + DbUtils.GetNvl("nvl(WEIGHT, 0)") + " as WEIGHT,FREE_TZBJ,FREE_TZJS,MS_XLMC");
                }
                else if (vellavan.permit_freetax == 0)
                {
                    sbSql.Append(",FREE_SPBJ ");
                }

                if (CommonUtils.CheckVersionBig("1.25"))
                {
                    sbSql.Append(",HH,SPHS");
                }

                // With version 1.13, SPSB joins on SBID = SB, so neither query finds an SPXX row
                // without a matching SPSB row.
                if (CommonUtils.CheckVersionBig("1.13"))
                {
                    sbSql.Append(",SPSB.NAME AS SBNAME ");
                }
                sbSql.Append(" from SPXX ");
                if (CommonUtils.CheckVersionBig("1.13"))
                {
                    sbSql.Append(",SPSB ");
                }
                if (spid > 0)
                {
                    sbSql.Append(" where SP_ID=:SP_ID");
                    sbSql.Append(" and SPXX.FDBH=:FDBH");
                    obj = new { SP_ID = spid, FDBH = storeId };
                }
                else
                {
                    sbSql.Append(" where SPCODE=:SPCODE");
                    sbSql.Append(" and SPXX.FDBH=:FDBH");
                    obj = new { SPCODE = inputCode, FDBH = storeId };
                }

                // Unlike the barcode step, this filter has no guard for permit_freetax -1. With -1
                // and a gift, FREE_SPBJ=0 still applies; with -1 and no gift, no filter is added.
                if (vellavan.permit_freetax == 1 && giftGoods == 0)
                {
                    sbSql.Append(" AND FREE_SPBJ =1");
                }
                else if (vellavan.permit_freetax ==  0 || giftGoods != 0)
                {
                    sbSql.Append(" AND FREE_SPBJ=0");
                }
                if (CommonUtils.CheckVersionBig("1.13"))
                {
                    sbSql.Append(" and SBID=SB ");
                }
                dtTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dtTable == null || !(dtTable.Rows.Count > 0))
                {

                    sbSql.Length = 0;
                    // The fallback query must list the same optional columns under the same checks
                    // as the first one, because the mapping below reads from whichever query
                    // succeeded.
                    sbSql.Append(" select SP_ID,SPCODE,BARCODE,SPXX.NAME AS NAME,UNIT,SPGG,PACKED,szspbj,FKCXSBJ,SPTYPE,HSFS,LSDJ,HYLSDJ,STATUS,SPFL,SHOPID,SLYXS,FKCXSSJ,LYKCBJ");
                    if (CommonUtils.CheckVersionBig("1.19"))
                    {
                        sbSql.Append(",LSDJ_MIN");
                    }
                    if (vellavan.permit_freetax == 1)
                    {
                        sbSql.Append(",MS_SL,MS_SPDL,MS_SPXL,MS_WSJG,ECODE,FREE_SPBJ," + DbUtils.GetNvl("NVL(WEIGHT, 0)") + " as WEIGHT,FREE_TZBJ,FREE_TZJS,MS_XLMC");
                    }
                    else if (vellavan.permit_freetax == 0)
                    {
                        sbSql.Append(",FREE_SPBJ ");
                    }

                    if (CommonUtils.CheckVersionBig("1.25"))
                    {
                        sbSql.Append(",HH,SPHS");
                    }
                    if (CommonUtils.CheckVersionBig("1.13"))
                    {
                        sbSql.Append(",SPSB.NAME AS SBNAME");
                    }
                    sbSql.Append(" from SPXX ");

                    if (CommonUtils.CheckVersionBig("1.13"))
                    {
                        sbSql.Append(",SPSB ");
                    }
                    sbSql.Append(" where BARCODE=:BARCODE");
                    sbSql.Append(" and SPXX.FDBH=:FDBH");

                    if (vellavan.permit_freetax == 1 && giftGoods == 0)
                    {
                        sbSql.Append(" AND FREE_SPBJ =1");
                    }
                    else if (vellavan.permit_freetax == 0 || giftGoods != 0)
                    {
                        sbSql.Append(" AND FREE_SPBJ=0");
                    }
                    if (CommonUtils.CheckVersionBig("1.13"))
                    {
                        sbSql.Append(" and SBID=SB ");
                    }
                    obj = new { BARCODE = inputCode, FDBH = storeId };
                    dtTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dtTable == null || !(dtTable.Rows.Count > 0))
                    {
                        // The goods is reported missing only when both SPXX queries find nothing.
                        msgInfo = ErrorMsg.E2001("没有找到商品(" + inputCode + " )");
                        goods = null;
                        return goods;
                    }
                }

                // When several SPXX rows match, only row 0 is used.
                spid = DbUtils.GetInt(dtTable.Rows[0]["SP_ID"]);
                goods.Id = DbUtils.GetInt(dtTable.Rows[0]["SP_ID"]);
                goods.Code = DbUtils.GetString(dtTable.Rows[0]["SPCODE"]);

                goods.BarCode = DbUtils.GetString(dtTable.Rows[0]["BARCODE"]);
                goods.Name = DbUtils.GetString(dtTable.Rows[0]["NAME"]);
                goods.Unit = DbUtils.GetString(dtTable.Rows[0]["UNIT"]);

                goods.GoodsType = DbUtils.GetInt(dtTable.Rows[0]["SPTYPE"]);
                goods.Packaged = DbUtils.GetBool(dtTable.Rows[0]["PACKED"]);
                goods.CanDecimal = DbUtils.GetInt(dtTable.Rows[0]["SLYXS"]) == 1;
                goods.ClassType = DbUtils.GetString(dtTable.Rows[0]["SPFL"]);
                goods.IHsfs = DbUtils.GetInt(dtTable.Rows[0]["HSFS"]);
                goods.Status = DbUtils.GetInt(dtTable.Rows[0]["STATUS"]);
                goods.CtrlNegSell = DbUtils.GetInt(dtTable.Rows[0]["FKCXSBJ"]);
                goods.NegSell = DbUtils.GetInt(dtTable.Rows[0]["FKCXSSJ"]);
                goods.Price = DbUtils.GetMoney(dtTable.Rows[0]["LSDJ"]);
                goods.VipPrice = DbUtils.GetMoney(dtTable.Rows[0]["HYLSDJ"]);
                if (CommonUtils.CheckVersionBig("1.19"))
                {
                    goods.MinPrice = DbUtils.GetMoney(dtTable.Rows[0]["LSDJ_MIN"]);
                }
                goods.ShopId =DbUtils.GetInt(dtTable.Rows[0]["SHOPID"]);
                goods.Lykcbj = DbUtils.GetInt(dtTable.Rows[0]["LYKCBJ"]);
                goods.Spgg = DbUtils.GetString(dtTable.Rows[0]["SPGG"]);
                if (CommonUtils.CheckVersionBig("1.25"))
                {
                    goods.Sphh = DbUtils.GetString(dtTable.Rows[0]["HH"]);
                    goods.Sphs = DbUtils.GetString(dtTable.Rows[0]["SPHS"]);
                }
                if (CommonUtils.CheckVersionBig("1.13"))
                {
                    goods.SbName = DbUtils.GetString(dtTable.Rows[0]["SBNAME"]);
                }

                // For a duty-free terminal, a goods that is neither duty-free nor a gift sets
                // msgInfo here but does not return. The check at the end turns such a message into
                // a null result.
                if (vellavan.permit_freetax == 1)
                {
                    goods.Ms_sl = DbUtils.GetFloat(dtTable.Rows[0]["MS_SL"]);
                    goods.Ms_spdl = DbUtils.GetString(dtTable.Rows[0]["MS_SPDL"]);
                    goods.Ms_spxl = DbUtils.GetString(dtTable.Rows[0]["MS_SPXL"]);
                    goods.Ecode = DbUtils.GetString(dtTable.Rows[0]["ECODE"]);
                    goods.Free_spbj = DbUtils.GetInt(dtTable.Rows[0]["FREE_SPBJ"]);
                    goods.Weight = DbUtils.GetDouble(dtTable.Rows[0]["WEIGHT"]);
                    goods.Free_tzjs = DbUtils.GetInt(dtTable.Rows[0]["FREE_TZJS"]);
                    goods.IsSuit = DbUtils.GetInt(dtTable.Rows[0]["FREE_TZBJ"]);
                    goods.Ms_xlmc = DbUtils.GetString(dtTable.Rows[0]["MS_XLMC"]);
                    if (goods.Free_spbj != 1 && giftGoods == 0)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")本店只能销售免税商品");
                    }
                }
                else if (vellavan.permit_freetax == 0)
                {
                    // A non-duty-free terminal refuses duty-free goods outright.
                    goods.Free_spbj = DbUtils.GetInt(dtTable.Rows[0]["FREE_SPBJ"]);
                    if (goods.Free_spbj == 1)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")本店不能销售免税商品");
                        goods = null;
                        return goods;
                    }
                }

                //以下要校验商品是否可销售
                string projectCode = "";
                try
                {
                    // The project code is read for this terminal. If reading it throws, it is
                    // treated as empty and no project exceptions apply.
                    projectCode = VELLAVANProc.GetProjectCode(sktno, "105");
                }
                catch (Exception)
                {
                    projectCode = "";
                }
                //销售时校验商品状态
                if (orderJYLX == OrderJYLX.order_xstk)
                {
                    //商品状态：0：正常,1：审核中,2：淘汰,3：新品,4：暂停,5：清退
                    if (goods.Status == 1)
                    {
                        // The status rules apply only to order_xstk. STATUS 1 and 2 always refuse
                        // the sale, 4 refuses it except under Project_DF, and 5 refuses it except
                        // under Project_HT.
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")还未审核,现在不能销售", "商品(" + inputCode + ")还未审核,现在不能销售", "");
                        goods = null;
                        return goods;
                    }
                    //淘汰
                    if (goods.Status == 2)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")已淘汰,现在不能销售", "商品(" + inputCode + ")已淘汰,现在不能销售", "");
                        goods = null;
                        return goods;
                    }
                    //特定项目门店不判断暂停状态
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_DF.ToString()))
                    {
                        
                    }
                    else
                    {
                        //暂停
                        if (goods.Status == 4)
                        {
                            msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")已暂停,现在不能销售", "商品(" + inputCode + ")已暂停,现在不能销售", "");
                            goods = null;
                            return goods;
                        }
                    }
                    //清退
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_HT.ToString()))
                    {

                    }
                    else
                    {
                        if (goods.Status == 5)
                        {
                            msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")已被清退,现在不能销售");
                            goods = null;
                            return goods;
                        }
                    }
                }
                //正向的时候检查金额不能为0
                if (orderJYLX != OrderJYLX.order_xsth)
                {
                    // These price rules apply to every type except order_xsth. A gift must have
                    // price 0, and a non-gift SPTYPE 0 goods must have a non-zero price. For
                    // example, giftGoods 1 with Price 350 is refused, and a normal goods with
                    // Price 0 is refused unless it is a gift.
                    if (goods.Price != 0 && giftGoods > 0)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")有单价，不能作为赠品销售");
                        goods = null;
                        return goods;
                    }
                    if (goods.GoodsType == 0 && goods.Price == 0 && giftGoods == 0)
                    {
                        msgInfo = ErrorMsg.E2001("商品(" + inputCode + ")没有单价，不能销售");
                        goods = null;
                        return goods;
                    }
                }

                if (goods.GoodsType == 4)
                {
                    // SPTYPE 4 goods get their price or processing fee recomputed from the _WB
                    // values and the currency rate.
                    QueryGoldGoodsInfo(storeId, goods, out msgInfo);
                }
               
                if (goods.Spjx != -1){
                    // With a spjx given, Price, MinPrice and VipPrice are replaced from SPXX_FDJX
                    // when a matching row exists.
                    QueryOrderJDGoodsInfo(storeId, goods, out msgInfo,1);
                }

                //处理BULK
                if (orderJYLX != OrderJYLX.order_xsth)
                {
                    if (istrue)
                    {
                        // Bulk amounts are derived after the price changes above, so ProcBulk
                        // works with the final Price; order_xsth skips this step.
                        ProcBulk(goods);
                    }
                }
            }
            catch (Exception ex)
            {
                goods = null;
                msgInfo = ErrorMsg.E1002("GetGoodsInfo", "", ex, "");
                return goods;
            }
            // Any message set along the way makes the result null, not just those on a return
            // path. A non-null goods therefore always comes with a null msgInfo.
            if(msgInfo!=null)
                goods = null;
            return goods;
        }
        /// <summary>
        /// 检查商品部门或卖场或超市
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="deptId"></param>
        /// <param name="shopId"></param>
        /// <param name="msgInfo"></param>
        /// <param name="deptCode"></param>
        /// <param name="bar_bj">仅条码商品检查1：是</param>
        /// <param name="sktno">款台号</param>
        /// <returns></returns>
        public static bool CheckGoodsBM(Goods goods, int deptId, int shopId, out MsgInfo msgInfo, string deptCode = "", int bar_bj = 0,string sktno="")
        {
            msgInfo = null;
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();
            
            // The project code is read without a terminal number and selects the Project_Sys and
            // Project_BOBS variations below. On success, the goods' DeptId, DeptCode and DeptName
            // come from the first GTSP/BM row found.
            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            bool bmdmPrefixMatched = false;
            try
            {
                // A positive shopId checks that the goods has a GTSP row for that shop. deptId is
                // then ignored except under Project_Sys, which also requires W.DEPTID to equal it,
                // and deptCode is ignored.
                if (shopId > 0)
                {
                    sbSql.Append("select W.DEPTID,B.BMDM,B.DEPT_NAME from GTSP W,BM B where W.DEPTID=B.DEPTID and SHOPID=:SHOPID and SP_ID =:SP_ID");
                    if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_Sys.ToString()))
                    {
                        sbSql.Append(" and W.DEPTID=:DEPTID");
                    }
                    obj = new { SHOPID = shopId, SP_ID = goods.Id, DEPTID = deptId };
                    DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        goods.DeptId = DbUtils.GetInt(dataTable.Rows[0]["DEPTID"]);
                        goods.DeptCode = DbUtils.GetString(dataTable.Rows[0]["BMDM"]);
                        goods.DeptName = DbUtils.GetString(dataTable.Rows[0]["DEPT_NAME"]);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("此商品不属于本店铺不能销售！");
                        return false;
                    }
                }
                else
                {
                    sbSql.Append("select W.DEPTID,B.BMDM,B.DEPT_NAME from GTSP W,BM B ");
                    // bar_bj 1 with a Project_CZ terminal adds WY_SHOPITEM and SPXX to the FROM
                    // list; their join conditions follow under the deptId test.
                    if (bar_bj == 1 && !string.IsNullOrEmpty(sktno) && VELLAVANProc.GetProjectCode(sktno,"105") == ProjectCode.Project_CZ.ToString()){
                        sbSql.Append(",WY_SHOPITEM M,SPXX X ");
                    }
                    sbSql.Append("where W.DEPTID=B.DEPTID and W.SP_ID =:SP_ID");
                    // A deptId of 0 or less adds no department condition of its own, so only the
                    // exact BMDM test below can restrict the row.
                    if (deptId > 0)
                    {
                        if(bar_bj == 1){
                            // With bar_bj 1, deptCode is a BMDM prefix, so "05" accepts any
                            // department whose BMDM starts with 05. From version 1.11, B.GLFS must
                            // also be 1.
                            sbSql.Append(" and B.BMDM LIKE " + CommonUtils.StringToSql(deptCode + "%"));
                            if (!string.IsNullOrEmpty(sktno) && VELLAVANProc.GetProjectCode(sktno,"105") == ProjectCode.Project_CZ.ToString()){
                                sbSql.Append(" and M.HTH=X.HTH AND M.DEPTID=W.DEPTID AND X.SP_ID=W.SP_ID");
                            } 
                            if (CommonUtils.CheckVersionBig("1.11"))
                            {
                                sbSql.Append(" and B.GLFS=1");
                            }
                        }
                        else
                        {
                            // Project_BOBS with a deptCode also uses a prefix match and records
                            // it, so the exact BMDM test below is skipped. Otherwise W.DEPTID must
                            // equal deptId.
                            if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_BOBS.ToString()))
                            {
                                if (!string.IsNullOrEmpty(deptCode)){
                                    sbSql.Append(" and B.BMDM LIKE " + CommonUtils.StringToSql(deptCode + "%"));
                                    bmdmPrefixMatched = true;
                                }
                                else{
                                    sbSql.Append(" and W.DEPTID=:DEPTID");
                                }
                            }else{
                                sbSql.Append(" and W.DEPTID=:DEPTID");
                            }
                        }

                    }
                    // The exact BMDM test is added only when deptCode is given, bar_bj is not 1
                    // and no prefix match was used. For example, a non-BOBS call with deptId 12
                    // and deptCode "0301" requires both DEPTID 12 and BMDM 0301.
                    if (!string.IsNullOrEmpty(deptCode) && bar_bj != 1 && !bmdmPrefixMatched)
                    {
                        sbSql.Append(" and B.BMDM=:BMDM");
                    }
                    // All three values are bound every time, whether or not the built SQL refers
                    // to them.
                    obj = new { SP_ID = goods.Id, DEPTID = deptId, BMDM = deptCode };
                    DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        goods.DeptId = DbUtils.GetInt(dataTable.Rows[0]["DEPTID"]);
                        goods.DeptCode = DbUtils.GetString(dataTable.Rows[0]["BMDM"]);
                        goods.DeptName = DbUtils.GetString(dataTable.Rows[0]["DEPT_NAME"]);
                    }
                    else
                    {
                        // No row means the goods is refused for this department.
                        msgInfo = ErrorMsg.E2001("此商品不能在本部门销售！");
                        return false;
                    }
                }
               
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CheckGoodsBM", "", ex, "");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 检查商品部门或卖场或超市
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="deptId"></param>
        /// <param name="shopId"></param>
        /// <param name="msgInfo"></param>
        /// <param name="deptCode"></param>
        /// <param name="vellavan"></param>
        /// <returns></returns>
        public static bool CheckGoodsBMOrCSMCDM(int storeId,Goods goods, int deptId, int shopId, VELLAVAN vellavan, out MsgInfo msgInfo, string deptCode = "")
        {
            msgInfo = null;

            string projectCode = VELLAVANProc.GetProjectCode("", "105");
            try
            {
                // Packaged goods are not checked at all, and the method returns true for them.
                if (!goods.Packaged)
                {
                    //超市
                    if (vellavan.permit_supermarket == 1 || vellavan.permit_bar == 1)
                    {
                        string bmdm = "";
                        string megerCode = "";
                        int megerDeptId = 0;
                        // For supermarket or bar terminals, the deptId argument is replaced by
                        // csmcCode, and GetCSMCDM fills megerCode and megerDeptId through ref.
                        deptId = vellavan.csmcCode;
                        VELLAVANProc.GetCSMCDM(storeId, vellavan.sktno, ref bmdm, ref megerCode, ref megerDeptId);
                        if (vellavan.permit_supermarket == 1)
                        {
                            // Only supermarket terminals require a positive megerDeptId; a bar
                            // terminal goes on even with 0.
                            if (!(megerDeptId > 0))
                            {
                                msgInfo = ErrorMsg.E2001("超市卖场代码查找失败！");
                                return false;
                            }
                        }
                        // The goods' DeptId and DeptCode are preset here, and CheckGoodsBM
                        // overwrites them when it finds a row.
                        goods.DeptId = megerDeptId;
                        goods.DeptCode = megerCode;
                        // CheckGoodsBM runs in its bar_bj 1 mode, with megerCode as the BMDM
                        // prefix and an empty terminal number, so its Project_CZ additions are
                        // never used from here.
                        if (!CheckGoodsBM(goods, deptId, shopId, out msgInfo, megerCode,1,""))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Other terminals check by deptId. deptCode is passed only for
                        // Project_BOBS, where CheckGoodsBM may use it as a prefix.
                        if (!string.IsNullOrEmpty(projectCode) && projectCode.Equals(ProjectCode.Project_BOBS.ToString()))
                        {
                            if (!CheckGoodsBM(goods, deptId, shopId, out msgInfo, deptCode))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!CheckGoodsBM(goods, deptId, shopId, out msgInfo, ""))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CheckGoodsBM", "", ex, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 返回商品可销售的数量
        /// 如果不够则返回0
        /// </summary>
        /// <param name="id"></param>
        /// <param name="deptid"></param>
        /// <param name="ctrlNegSell"></param>
        /// <param name="negSell"></param>
        /// <returns></returns>
        public static double GetGoodsCanSaleCount(int id, int deptid, int ctrlNegSell, double negSell)
        {
            // Returns 0 when ctrlNegSell is not 0, -1 or -2, or when no GTSP row matches. On an
            // exception it returns whatever result held at that point.
            double result = 0;
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();
            try
            {
                // With ctrlNegSell 0, the available quantity is GZKCSL minus XSSL; 20 and 5 give
                // 15.
                if (ctrlNegSell == 0)
                {
                    sbSql.Length = 0;
                    sbSql.Append("select (GZKCSL-XSSL) KXSSL from GTSP where DEPTID=:DEPTID and SP_ID=:SP_ID");
                    obj = new { DEPTID = deptid, SP_ID = id };
                    DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        result = DbUtils.GetDouble(dataTable.Rows[0]["KXSSL"]);
                    }
                }
                else if (ctrlNegSell == -2)
                {
                    sbSql.Length = 0;
                    // With ctrlNegSell -2, negSell is spliced into the text and added to the
                    // difference; GZKCSL 20, XSSL 25 and negSell 10 give 5.
                    sbSql.Append("select (GZKCSL-XSSL+" + negSell + " ) KXSSL from GTSP where DEPTID=:DEPTID and SP_ID=:SP_ID");
                    obj = new { DEPTID = deptid, SP_ID = id };
                    DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        result = DbUtils.GetDouble(dataTable.Rows[0]["KXSSL"]);
                    }
                }
                else if (ctrlNegSell == -1)
                {
                    sbSql.Length = 0;
                    // With ctrlNegSell -1, the difference is returned unless FKCTS is below
                    // negSell, in which case the result becomes 9999999.
                    sbSql.Append("select (GZKCSL-XSSL) KXSSL,FKCTS from GTSP where DEPTID=:DEPTID and SP_ID=:SP_ID");
                    obj = new { DEPTID = deptid, SP_ID = id };
                    DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        result = DbUtils.GetDouble(dataTable.Rows[0]["KXSSL"]);
                        int fkcts = DbUtils.GetInt(dataTable.Rows[0]["FKCTS"]);
                        if (fkcts < negSell)
                        {
                            result = 9999999;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetGoodsCanSaleCount", ex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// 查询商包含子商品清单
        /// </summary>
        /// <param name="storeId">门店Id</param>
        /// <param name="spid">包含子商品的商品ID</param>
        /// <param name="goodsList">返回当前商品细节</param>
        /// <param name="error">错误信息提示</param>
        /// <returns></returns>
        public static bool LoadPackItem(int storeId, int spid, List<Goods> goodsList, string error)
        {
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();
            try
            {
                try
                {
                    sbSql.Length = 0;
                    // This statement counts SPPACK rows for the pack whose ITEMCODE is an SPXX
                    // goods with STATUS other than 6.
                    sbSql.Append(" select count(*) SL from SPPACK P,SPXX X where P.ITEMCODE=X.SP_ID and X.STATUS <>6 ");
                    sbSql.Append(" and P.SP_ID=:SP_ID");
                    // An EightPointFive app setting of "Y" adds storeId conditions to both
                    // counting statements.
                    if (ConfigurationManager.AppSettings["EightPointFive"] == "Y")
                    {
                        sbSql.Append(" and X.storeId = P.storeId and X.storeId = " + storeId);
                    }
                    int packerRecordCount = 0;
                    int spxxRecordCount = 0;
                    sbSql.Length = 0;
                    sbSql.Append("select count(*) FROM SPPACK where SP_ID= " + spid);
                    if (ConfigurationManager.AppSettings["EightPointFive"] == "Y")
                    {
                        sbSql.Append(" and storeId = " + storeId);
                    }
                    // The pack is rejected with the error text when packerRecordCount differs from
                    // spxxRecordCount or is 0.
                    if (packerRecordCount != spxxRecordCount || packerRecordCount == 0)
                    {
                        error = "打包商品定义错误";
                        return false;
                    }
                    sbSql.Length = 0;
                    // The item query joins SPPACK to SPXX twice: X holds the item's details, and T
                    // is the pack goods, whose ZXRQ must be set and whose CX_KSRQ to CX_JSRQ range
                    // must include today.
                    sbSql.Append(" select P.ITEMCODE,P.QUANTITY,X.SPCODE,X.NAME,X.UNIT,X.SPTYPE,X.PACKED,X.SLYXS,X.SPFL,X.SB,X.LSDJ,X.HYLSDJ,X.HSFS,X.HTH,X.STATUS,X.FKCXSBJ,X.FKCXSSJ,P.LSDJ from SPPACK P,SPXX X,SPXX T ");
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.DbType_Mysql)
                    {
                        sbSql.Append("  where P.ITEMCODE=X.SP_ID and P.SP_ID=" + spid + " AND T.ZXRQ IS NOT NULL AND DATE_FORMAT(NOW(),'YYYY-MM-DD')>=T.CX_KSRQ AND DATE_FORMAT(NOW(),'YYYY-MM-DD')<=T.CX_JSRQ " );
                    }
                    else
                    {
                        sbSql.Append("  where P.ITEMCODE=X.SP_ID and P.SP_ID=" + spid + " AND T.ZXRQ IS NOT NULL AND TRUNC(SYSDATE)>=T.CX_KSRQ AND TRUNC(SYSDATE)<=T.CX_JSRQ " );
                    }
                    sbSql.Append(" AND P.SP_ID=T.SP_ID");
                    if (storeId > 0)
                    {
                        sbSql.Append(" and storeId=" + storeId);
                    }
                    // goodsList must already hold items, and an empty list fails with the error
                    // text.
                    if (goodsList.Count == 0)
                    {
                        error = "没有定义子商品";
                        return false;
                    }
                }
                finally
                {

                }
            }
            catch (Exception ex)
            {
                error = "查找SPPACK打包商品失败 " + ex.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断商品是否还可以销售如不能销售返回false和错误信息
        /// </summary>
        /// <param name="storeCode"></param>
        /// <param name="sktno"></param>
        /// <param name="orderNo"></param>
        /// <param name="goodsList"></param>
        /// <param name="kckzfs"></param>
        /// <param name="error"></param>
        /// <param name="spid"></param>
        /// <returns></returns>
        public static bool CheckGoodsCanSaleCount(string storeCode, string sktno, string orderNo, List<Goods> goodsList, int kckzfs, out string error, int spid = -1)
        {
            error = "";
            // Lines are first merged by DeptCode and Code into clones, so the same goods in the
            // same department is checked as one total; lines of 2 and 3 become one entry of 5.
            // With spid above -1, only lines whose Id equals spid are considered.
            List<Goods> goodsTmpList = new List<Goods>();
            foreach (Goods good in goodsList)
            {
                Goods goodsTmp = (Goods)good.Clone();
                bool isFind = false;
                if (spid > -1)
                {
                    if (good.Id == spid)
                    {
                        foreach (Goods goodsT in goodsTmpList)
                        {
                            if (good.DeptCode == goodsT.DeptCode && good.Code == goodsT.Code)
                            {
                                isFind = true;
                                goodsT.SaleCount = goodsT.SaleCount + good.SaleCount;
                            }
                        }
                        if (!isFind)
                        {
                            goodsTmpList.Add(goodsTmp);
                        }
                    }
                }
                else
                {
                    foreach (Goods goodsT in goodsTmpList)
                    {
                        if (good.DeptCode == goodsT.DeptCode && good.Code == goodsT.Code)
                        {
                            isFind = true;
                            goodsT.SaleCount = goodsT.SaleCount + good.SaleCount;
                        }
                    }
                    if (!isFind)
                    {
                        goodsTmpList.Add(goodsTmp);
                    }
                }
            }
            //内部库存
            if (kckzfs == 2)
            {
                // When kckzfs is 2, each merged entry is checked against the quantity from
                // CheckGoodsCanSaleCount_ERP, and the check stops at the first entry that exceeds
                // it.
                foreach (Goods goodsT in goodsTmpList)
                {
                    double count =CheckGoodsCanSaleCount_ERP(goodsT.Code, goodsT.DeptCode, goodsT.BarCode);
                    if (goodsT.SaleCount > count)
                    {
                        error = "商品" + goodsT.Name + "(" + goodsT.Code + ")销售数量，超过库存数量，不允许销售！";
                        return false;
                    }
                }
                return true;
            }
            else
            {
                //ERP
                P_CXKC paramInfo = new P_CXKC();
                // Otherwise one request listing the barcode, code and BMDM of every merged entry
                // goes to PlatformProc.ERP_SrchKcxx.
                foreach (Goods goodsT in goodsTmpList)
                {
                    CXKC_Item itemInfo = new CXKC_Item();
                    itemInfo.barCode = goodsT.BarCode;
                    itemInfo.spCode = goodsT.Code;
                    itemInfo.bmdm = goodsT.DeptCode;
                    paramInfo.spItem.Add(itemInfo);
                }
                List<R_CXKC> result = PlatformProc.ERP_SrchKcxx(storeCode, orderNo, paramInfo, out error);
                if (result == null || !(result.Count > 0))
                {
                    // A null or empty answer is reported as a stock shortage of the first merged
                    // entry.
                    error = "商品" + goodsTmpList[0].Name + "(" + goodsTmpList[0].Code + ")销售数量，超过库存数量，不允许销售！";
                    return false;
                }
                else
                {
                    foreach (Goods goodsT in goodsTmpList)
                    {
                        // An entry passes unless a result row with the same BMDM and code has
                        // kcslXssl below its quantity, so entries with no matching row pass.
                        // kcslXssl is parsed with double.Parse.
                        bool isFind = true;
                        foreach (R_CXKC csT in result)
                        {
                            if (goodsT.DeptCode == csT.bmdm && goodsT.Code == csT.spCode)
                            {
                                if (goodsT.SaleCount > double.Parse(csT.kcslXssl))
                                {
                                    isFind = false;
                                    break;
                                }
                            }
                        }
                        if (!isFind)
                        {
                            error = "商品" + goodsT.Name + "(" + goodsT.Code + ")销售数量，超过库存数量，不允许销售！";
                            return false;
                        }
                    }
                    return true;
                }
            }
        }
        /// <summary>
        /// Reads one goods' available quantity in one department from SPKCSLZ where KCDD is '01',
        /// as YXKCXS minus XSSL of the first row. Returns 0 when no row matches, and the starting
        /// 9999999 if the query throws.
        /// </summary>
        public static double CheckGoodsCanSaleCount_ERP(string Code, string DeptCode, string barCode)
        {
            double result =  9999999;
            StringBuilder sbSql = new StringBuilder();
            object obj = new object();
            try
            {
                sbSql.Append("SELECT X.SPCODE,X.BARCODE,X.NAME,B.BMDM,B.DEPT_NAME DEPTNAME");
                sbSql.Append(",S.XSSL,S.YXKCXS GZKCSL,(S.YXKCXS - S.XSSL) AS KCSLXSSL");
                sbSql.Append(" FROM SPKCSLZ S,SPXX X,BM B");
                sbSql.Append(" WHERE S.SP_ID = X.SP_ID AND S.DEPTID = B.DEPTID");
                sbSql.Append(" AND S.KCDD='01'");
                sbSql.Append(" AND B.BMDM= :BMDM ");
                // The SPCODE condition is added only for a non-empty Code.
                if (!string.IsNullOrEmpty(Code))
                {
                    sbSql.Append(" AND X.SPCODE = :SPCODE ");
                }
                obj = new { SPCODE = Code, BMDM = DeptCode };
                DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result = DbUtils.GetDouble(dataTable.Rows[0]["KCSLXSSL"]);
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetGoodsCanSaleCount", ex);
                return result;
            }
            return result;
        }


        /// <summary>
        /// 获取商品货币汇率
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryCurrency_Rate(int storeId, Goods goods, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                // CURRENCY_RATE is read without a condition, and row 0 supplies the rate. With no
                // rows, CurrencyRate keeps its value and the method still returns true.
                sbSql.Append("select RATE from CURRENCY_RATE ");
                obj = new {};
                DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.CurrencyRate = DbUtils.GetDouble(dataTable.Rows[0]["RATE"]);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("CheckGoodsBM", "", ex, "");
                return false;
            }
            return true;
        }
        


        /// <summary>
        /// 查询黄金商品信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryGoldGoodsInfo(int storeId, Goods goods, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                // Reads LSDJ into Price_WB, together with BJ_DJ_GOLD, SGFY_GOLD and WEIGHT_GOLD
                // for the goods' SP_ID and store. With no row, these goods fields keep their
                // values.
                sbSql.Append(" select BJ_DJ_GOLD,SGFY_GOLD,WEIGHT_GOLD,LSDJ");
                sbSql.Append(" from SPXX ");
                sbSql.Append(" where SP_ID=:SP_ID");
                sbSql.Append(" and FDBH=:FDBH");
                obj = new { SP_ID = goods.Id, FDBH = storeId };
                DataTable dataTable = new DataTable();
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.Price_WB = DbUtils.GetMoney(dataTable.Rows[0]["LSDJ"]);
                    goods.Dj_Gold = DbUtils.GetInt(dataTable.Rows[0]["BJ_DJ_GOLD"]);
                    goods.ProcessingFee_WB = DbUtils.GetMoney(dataTable.Rows[0]["SGFY_GOLD"]);
                    goods.Weight_Gold = DbUtils.GetDouble(dataTable.Rows[0]["WEIGHT_GOLD"]);
                }

                sbSql.Length = 0;
                // The rate is row 0 of CURRENCY_RATE, read as in QueryCurrency_Rate; with no row,
                // CurrencyRate keeps its value.
                sbSql.Append("select RATE from CURRENCY_RATE ");
                obj = new { };
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.CurrencyRate = DbUtils.GetDouble(dataTable.Rows[0]["RATE"]);
                }

                // Dj_Gold 1 converts Price_WB into Price. Any other value converts
                // ProcessingFee_WB into ProcessingFee instead and leaves Price untouched. For
                // example, Price_WB 100 and rate 6.5 give 650 before RoundMoney.
                if (goods.Dj_Gold == 1)
                {
                    goods.Price = CommonUtils.RoundMoney(goods.Price_WB * goods.CurrencyRate);
                    LogHelper.Debug("定价黄金单价goods.Price=" + goods.Price + "  (goods.Price_WB * goods.CurrencyRate)=" + (goods.Price_WB * goods.CurrencyRate).ToString(), "BarCode=" + goods.BarCode);
                }
                else
                {
                    goods.ProcessingFee = CommonUtils.RoundMoney(goods.ProcessingFee_WB * goods.CurrencyRate);
                    LogHelper.Debug("非定价黄金加工费goods.ProcessingFee=" + goods.ProcessingFee + "  (goods.ProcessingFee_WB * goods.CurrencyRate)=" + (goods.ProcessingFee_WB * goods.CurrencyRate).ToString(), "BarCode=" + goods.BarCode);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询黄金商品信息异常", "", ex, "");
                LogHelper.Error("查询黄金商品信息", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查询价格校验商品信息
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryOrderJDGoodsInfo(int storeId, Goods goods, out MsgInfo msgInfo, int selectPrice = -1)
        {
            msgInfo = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                // Looks up the SPXX_FDJX row for the goods, the store and goods.Spjx. When a row
                // exists, MinPrice is always replaced, and Price and VipPrice are replaced only
                // when selectPrice is 1, which is what GetGoodsInfo passes. With no row, nothing
                // changes.
                sbSql.Append(" select LSDJ,LSDJ_MIN,HYLSDJ");
                sbSql.Append(" from SPXX_FDJX ");
                sbSql.Append(" where SP_ID =:SP_ID ");
                sbSql.Append(" AND FDBH=:FDBH AND SPJX=:SPJX");
                obj = new { SP_ID = goods.Id, FDBH = storeId, SPJX = goods.Spjx };
                DataTable dataTable = new DataTable();
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.MinPrice = DbUtils.GetMoney(dataTable.Rows[0]["LSDJ_MIN"]);
                    if (selectPrice == 1){
                        goods.Price = DbUtils.GetMoney(dataTable.Rows[0]["LSDJ"]);
                        goods.VipPrice = DbUtils.GetMoney(dataTable.Rows[0]["HYLSDJ"]);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询家电商品信息异常", "", ex, "");
                LogHelper.Error("查询家电商品信息", ex);
                return false;
            }
            return true;
        }
        /***
         * 查询商品图片信息
         * ***/
        public static bool QueryGoodsImageInfo(int spid, out List<imageUrl> imageList, out MsgInfo msgInfo)
        {
            msgInfo = null;
            imageList = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                // Each SPXX_IMGURL row for the SP_ID becomes one imageUrl, with FJLX read as an
                // int and then turned into text.
                sbSql.Append(" select FJLX,FILEURL");
                sbSql.Append(" from SPXX_IMGURL ");
                sbSql.Append(" WHERE SP_ID=:SP_ID");
                obj = new { SP_ID = spid };
                DataTable dataTable = new DataTable();
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null || dataTable.Rows.Count > 0)
                {
                    imageList = new List<imageUrl>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        imageUrl image = new imageUrl();
                        image.fjlx = DbUtils.GetInt(dataTable.Rows[i]["FJLX"]).ToString();
                        image.fileurl = DbUtils.GetString(dataTable.Rows[i]["FILEURL"]);
                        imageList.Add(image);
                    }
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询商品图片信息异常", "", ex, "");
                LogHelper.Error("查询商品图片信息", ex);
                return false;
            }
            return true;

        }

        /// <summary>
        /// 查询分类名称
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QuerySPFLName(int storeId, Goods goods, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                sbSql.Append(" select SPFL,NAME");
                sbSql.Append(" from SPFL ");
                sbSql.Append(" where SPFL=:SPFL ");
                // TypeName comes from the SPFL row whose SPFL equals goods.ClassType; a missing
                // row leaves TypeName unchanged.
                obj = new { SPFL = goods.ClassType };
                DataTable dataTable = new DataTable();
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.TypeName = DbUtils.GetString(dataTable.Rows[0]["NAME"]);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询分类名称异常", "", ex, "");
                LogHelper.Error("查询分类名称", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Search-result variant: the spjx text is bound as SPJX, and when a row exists, LSDJ and
        /// LSDJ_MIN are copied as strings into price and minPrice.
        /// </summary>
        public static bool QueryOrderJDGoodsInfo(int storeId, string spjx, CategoryGoodsInfo goods, out MsgInfo msgInfo)
        {
            msgInfo = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                sbSql.Append(" select LSDJ,LSDJ_MIN,HYLSDJ");
                sbSql.Append(" from SPXX_FDJX ");
                sbSql.Append(" where SP_ID =:SP_ID ");
                sbSql.Append(" AND FDBH=:FDBH AND SPJX=:SPJX");
                obj = new { SP_ID = goods.id, FDBH = storeId, SPJX = spjx };
                DataTable dataTable = new DataTable();
                dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    goods.price = DbUtils.GetString(dataTable.Rows[0]["LSDJ"]);
                    goods.minPrice = DbUtils.GetString(dataTable.Rows[0]["LSDJ_MIN"]);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("查询家电商品信息异常", "", ex, "");
                LogHelper.Error("查询家电商品信息", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据商品代码获取ID
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <param name="code"></param>
        /// <param name="fdbh"></param>
        /// <returns>成功返回SP_ID</returns>
        public static int GetSPID(string code, string fdbh, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int result = -1;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                // A row for the given store or for FDBH -1 qualifies; there is no ORDER BY, so
                // when both exist either may come first. -1 is returned when nothing matches or
                // the query fails, and only a failure sets msgInfo.
                sbSql.Append("SELECT SP_ID from SPXX WHERE SPCODE=:SPCODE and (FDBH=:FDBH or FDBH=-1)");
                obj = new { SPCODE = code, FDBH = fdbh };
                DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result = DbUtils.GetInt(dataTable.Rows[0]["SP_ID"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSPID", "取GetSPID失败", ex, "");
                msgInfo = ErrorMsg.E2001("GetSPID", "取GetSPID失败", "");
                return result;
            }
            return result;
        }

        /// <summary>
        /// 根据部门代码获取ID
        /// </summary>
        /// <param name="msgInfo"></param>
        /// <param name="code"></param>
        /// <param name="fdbh"></param>
        /// <returns>成功返回DEPTID</returns>
        public static int GetDEPTID(string code, string fdbh, out MsgInfo msgInfo)
        {
            msgInfo = null;
            int result = -1;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                object obj = new object();
                sbSql.Length = 0;
                // Follows the same rules as GetSPID, applied to BM by BMDM: a store row or an FDBH
                // -1 row qualifies, either may come first, and -1 means no match or failure.
                sbSql.Append("SELECT DEPTID from BM WHERE BMDM=:BMDM and (FDBH=:FDBH or FDBH=-1)");
                obj = new { BMDM = code, FDBH = fdbh };
                DataTable dataTable = DbHelper.SelectAll(sbSql.ToString(), obj);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    result = DbUtils.GetInt(dataTable.Rows[0]["DEPTID"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetDEPTID", "取GetDEPTID失败", ex, "");
                msgInfo = ErrorMsg.E2001("GetDEPTID", "取GetDEPTID失败", "");
                return result;
            }
            return result;
        }

    }
}
