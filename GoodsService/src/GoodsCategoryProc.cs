/*
 * Answers category and goods-list queries for a store. GetGoodsFLList pages through categories at
 * one level of a code hierarchy in which each level adds two characters. It can also attach each
 * category's child categories through GetSubFLList. GetGoodsListForSPFL pages through the goods of
 * one category and then overlays counts from the store's latest POS_INVENTORY records of the
 * current day. When a trade mark id is given, it also attaches the category's brands from
 * GetSPSBList. Both public methods write defaults back into the caller's parameter object before
 * querying. On an exception they log it, set an E2001 message and return whatever was built so
 * far.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonService;
using System.Configuration;

namespace GoodsService.Bussiness
{
   public  class GoodsCategoryProc
    {

        #region 商品分类查询
        /// <summary>
        /// 商品分类查询
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static List<R_GoodsCategoryInfoQuery> GetGoodsFLList(P_GoodsCategoryInfoQuery paramInfo,string hyid, out MsgInfo msgInfo)
        {
            List<R_GoodsCategoryInfoQuery> categoryInfoList = null;
            msgInfo = null;
            // At least one of storeId and storeCode must be given; otherwise E1003 is returned
            // with a null list.
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("分店号");
                return categoryInfoList;
            }

            // storeCode falls back to storeId, and the change is written into the caller's
            // paramInfo.
            if (string.IsNullOrEmpty(  paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId ;
            }
            if (string.IsNullOrEmpty(paramInfo.deptId))
            {
                paramInfo.deptId = "";
            }
            // These defaults are also kept in paramInfo and reach GetSubFLList. For example,
            // categoryLevel 0 becomes 1, pageNo 0 becomes 1, and pageSize 0 becomes 10.
            if (paramInfo.categoryLevel <= 1)
            {
                paramInfo.categoryLevel = 1;
            }
            if (paramInfo.pageNo <=1)
            {
                paramInfo.pageNo = 1;
            }
            if (paramInfo.pageSize <=0)
            {
                paramInfo.pageSize = 10;
            }
            try
            {


                StringBuilder sb = new StringBuilder();

                object param = new object();
                // Example: pageNo 3 with pageSize 10 gives start 20 and end 30, which are bound as
                // RN1 and RN2.
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;//开始
                int end = paramInfo.pageNo * paramInfo.pageSize;//结束
                // Codes take two characters per level. At level 2, the first 4 characters of each
                // goods item's SPFL are compared with category codes of exactly length 4.
                int LENG = paramInfo.categoryLevel * 2;
                sb.Length = 0;
                string sql;
                // The food branch lists rows of WY_CYFL reached through the shop and the
                // department DEPTID. It ignores categoryLevel and type.
                if (paramInfo.isFood == 1)
                {
                    sb.Length = 0;
                    sb.Append(" SELECT A.* &");
                    sb.Append("  FROM WY_CYFL A,WY_SHOPDEF F,BM M");
                   
                    sb.Append(" where   A.SHOPID=F.SHOPID AND F.FDBH=M.FDBH AND M.DEPTID=:DEPTID");
                    // The query text, page and order clause go to DbUtils.GetToRN to form the
                    // paged statement. Food categories are ordered by SXID.
                    sql = DbUtils.GetToRN(sb.ToString(), paramInfo.pageNo, paramInfo.pageSize, " order by SXID ");
                }
                else
                {
                    sb.Length = 0;
                    // DISTINCT folds the many goods rows that share a category into one row per
                    // category, so only categories that have goods are listed.
                    sb.Append(" select DISTINCT L.SPFL as SPFL1,L.NAME AS NAME1 ,L.SPFLID as SPFLID1 &");
                    sb.Append(" from  SPXX X, SPFL L");
                    // GTSP is joined only when a department is given, which limits the result to
                    // categories of goods linked to that department.
                    if (!string.IsNullOrEmpty(paramInfo.deptId))
                    {
                        sb.Append(",GTSP G");
                    }
                    // LENG is an int computed above, so it is concatenated into the SQL rather
                    // than bound.
                    sb.Append(" WHERE substr(X.SPFL,1," + LENG + ") = L.SPFL AND length(L.SPFL)=" + LENG);
                    if (!string.IsNullOrEmpty(paramInfo.deptId))
                    {
                        sb.Append(" AND G.SP_ID=X.SP_ID AND G.DEPTID=:DEPTID");
                    }
                    // A non-empty type limits the result to categories whose code starts with it.
                    // For example, type "01" is bound as "01%".
                    if (!string.IsNullOrEmpty(paramInfo.type))
                    {
                        sb.Append(" AND L.SPFL LIKE :TYPE");
                    }
                    sql = DbUtils.GetToRN(sb.ToString(), paramInfo.pageNo, paramInfo.pageSize, " order by SPFL1 ");
                }
        
                // All parameters are supplied whichever branch ran. When type is empty, TYPE is
                // just "%", but no clause uses it.
                param = new { RN1 = start, RN2 = end, DEPTID = paramInfo.deptId, TYPE = paramInfo.type + "%" };
                DataTable dt = DbHelper.SelectAll(sql, param);
               
                if (dt != null && dt.Rows.Count > 0)
                {
                    categoryInfoList = new List<R_GoodsCategoryInfoQuery>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        R_GoodsCategoryInfoQuery goodsInfo = new R_GoodsCategoryInfoQuery();
                        // Food rows carry no category code, so type stays unset for them. Only the
                        // non-food rows give a code that GetSubFLList can expand.
                        if (paramInfo.isFood == 1)
                        {
                            goodsInfo.typeId = DbUtils.GetInt(dt.Rows[i]["SXID"]).ToString();
                            goodsInfo.typeName = DbUtils.GetString(dt.Rows[i]["SXNR"]);
                        }
                        else
                        {
                            goodsInfo.typeId = DbUtils.GetInt(dt.Rows[i]["SPFLID1"]).ToString();
                            goodsInfo.typeName = DbUtils.GetString(dt.Rows[i]["NAME1"]);
                            goodsInfo.type = DbUtils.GetString(dt.Rows[i]["SPFL1"]);
                        }
                        categoryInfoList.Add(goodsInfo);
                    }
                }
                else
                {
                    // No rows yields null together with an E2002 "not found" message.
                    categoryInfoList = null;
                    msgInfo = ErrorMsg.E2002("没有找到分类", TipsMsg.GetTipInfo("20047"));
                }
                if (categoryInfoList != null)
                {
                    // Subcategories are loaded only on request, and only for non-food categories,
                    // because the expansion needs the category code in type.
                    if (paramInfo.subCategory == 1)
                    {
                        if (paramInfo.isFood == 0)
                        {
                            foreach (R_GoodsCategoryInfoQuery categoryInfo in categoryInfoList)
                            {
                                // Each call reassigns msgInfo, so after the loop it reflects only
                                // the last subcategory lookup.
                                categoryInfo.subCategoryList = GetSubFLList(paramInfo.storeCode, paramInfo, categoryInfo.type, out msgInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("doGetGoodsFLList", "取商品分类异常", ex);
                msgInfo = ErrorMsg.E2001("GetGoodsFLList", "取商品分类异常", TipsMsg.GetTipInfo("20047"));
                // Returns any categories already read, possibly with some subCategoryList still
                // unset.
                return categoryInfoList;
            }

            return categoryInfoList;
        }

        /// <summary>
        /// 取子分类列表
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="paramInfo"></param>
        /// <param name="spfl"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        private static List<R_SubCategoryInfoQuery> GetSubFLList(string storeId, P_GoodsCategoryInfoQuery paramInfo, string spfl, out MsgInfo msgInfo)
        {
            List<R_SubCategoryInfoQuery> subCategoryInfoList = null;
            msgInfo = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                // The caller's pageNo pages the parent categories only; each parent's children are
                // listed from the first, up to the caller's pageSize.
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;
                // Children sit one level deeper. For a parent at level 1 with a 2-character code,
                // LENG is 4, and the LIKE below keeps only 4-character codes that start with the
                // parent's code.
                int LENG = (paramInfo.categoryLevel + 1) * 2;
                sb.Length = 0;
                sb.Append(" select DISTINCT L.SPFL,L.NAME,L.SPFLID &");
                sb.Append(" from  SPXX X, SPFL L");
                if (!string.IsNullOrEmpty(paramInfo.deptId))
                {
                    sb.Append(",GTSP G");
                }
                sb.Append(" WHERE substr(X.SPFL,1," + LENG + ") = L.SPFL AND length(L.SPFL)=" + LENG);
                if (!string.IsNullOrEmpty(paramInfo.deptId))
                {
                    sb.Append(" AND G.SP_ID=X.SP_ID AND G.DEPTID=:DEPTID");
                }
                // This prefix match ties the child codes to the parent code passed in as spfl.
                sb.Append(" AND L.SPFL LIKE :SPFL");
                string sql = DbUtils.GetToRN(sb.ToString(), 1, paramInfo.pageSize, " order by SPFL ");
                param = new { RN1 = start, RN2 = end,  DEPTID = paramInfo.deptId, SPFL = spfl + "%" };
                DataTable dt = DbHelper.SelectAll(sql, param);
                // Returns null when the parent has no child category that has goods.
                if (dt != null && dt.Rows.Count > 0)
                {
                    subCategoryInfoList = new List<R_SubCategoryInfoQuery>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        R_SubCategoryInfoQuery subCategoryInfo = new R_SubCategoryInfoQuery();
                        subCategoryInfo.typeId = DbUtils.GetInt(dt.Rows[i]["SPFLID"]).ToString();
                        subCategoryInfo.typeName = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        subCategoryInfo.type= DbUtils.GetString(dt.Rows[i]["SPFL"]);
                        subCategoryInfoList.Add(subCategoryInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSubFLList", "取商品子分类异常", ex);
                msgInfo = ErrorMsg.E2001("GetSubFLList", "取商品分类异常", TipsMsg.GetTipInfo("20048"));
                return subCategoryInfoList;
            }

            return subCategoryInfoList;

           
        }
        /// <summary>
        /// 取商品商标
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="paramInfo"></param>
        /// <param name="spfl"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        private static List<TradeMark> GetSPSBList(string storeId, P_GoodsCategoryInfoQuery paramInfo, string spfl, out MsgInfo msgInfo)
        {
            List<TradeMark> tradeMarkList = null;
            msgInfo = null;
            try
            {

                StringBuilder sb = new StringBuilder();
                object param = new object();
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;
                // The level is taken from the length of the given code instead of categoryLevel,
                // so spfl must be a full category code; a missing code (a category given by id
                // only) is taken as empty and matches no brands.
                int leng = (spfl ?? "").Length;
                sb.Length = 0;
                sb.Append(" select DISTINCT L.SPFL,L.NAME,L.SPFLID,B.SBID,B.SBNAME &");
                sb.Append(" from SPXX X, SPFL L,SPFL_SB B");
                // Since L.SPFL must have the length of spfl and also start with it, it can only
                // equal spfl. The DISTINCT rows therefore give each brand of that one category
                // once.
                sb.Append(" WHERE substr(X.SPFL,1," + leng + ") = L.SPFL AND length(L.SPFL)=" + leng);
                sb.Append(" AND substr(B.SPFL,1,"+leng+") = L.SPFL ");
                // A brand row counts only when its SPFL equals a goods item's full category, and
                // that category lies under the given code.
                sb.Append(" AND  B.SPFL = X.SPFL");
                
                sb.Append(" AND L.SPFL LIKE :SPFL");
                // Unlike the subcategories, brands are paged with the caller's pageNo and
                // pageSize.
                string sql = DbUtils.GetToRN(sb.ToString(), paramInfo.pageNo, paramInfo.pageSize, " order by SPFL ");
                param = new { RN1 = start, RN2 = end, SPFL = spfl + "%" };
                DataTable dt = DbHelper.SelectAll(sql, param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    tradeMarkList = new List<TradeMark>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        TradeMark tradeMarkInfo = new TradeMark();
                        // Only the brand id and name are kept; the category columns in the row are
                        // used only for the DISTINCT.
                        tradeMarkInfo.tradeMarkId = DbUtils.GetInt(dt.Rows[i]["SBID"]).ToString();
                        tradeMarkInfo.tradeMarkName = DbUtils.GetString(dt.Rows[i]["SBNAME"]);
                        tradeMarkList.Add(tradeMarkInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetSPSBList", "取商品商标异常", ex);
                msgInfo = ErrorMsg.E2001("GetSPSBList", "取商标异常", TipsMsg.GetTipInfo("20049"));
                return tradeMarkList;
            }

            return tradeMarkList;
        }
        #endregion

        #region 取分类下商品
        /// <summary>
        /// 取分类下商品
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public static CategoryInfo GetGoodsListForSPFL(P_CategoryGoodsInfo paramInfo,string hyid, out MsgInfo msgInfo)
        {
            CategoryInfo categoryInfo = null;
            msgInfo = null;

            // The category must be named by its code (type) or its id (typeId). The food branch
            // uses typeId and the other branch uses type.
            if (string.IsNullOrEmpty(paramInfo.type) && string.IsNullOrEmpty(paramInfo.typeId))
            {
                msgInfo = ErrorMsg.E1003("商品分类");
                return categoryInfo;
            }
            if (string.IsNullOrEmpty(paramInfo.storeId) && string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E1003("分店号");
                return categoryInfo;

            }

            // storeCode falls back to storeId. It is bound as FDBH both in the goods query and in
            // the inventory lookups below.
            if (string.IsNullOrEmpty(  paramInfo.storeCode))
            {
                paramInfo.storeCode = paramInfo.storeId ;
            }
            if (string.IsNullOrEmpty(paramInfo.deptId))
            {
                paramInfo.deptId = "";
            }
            // No categoryLevel default is needed here; only the paging values are normalized and
            // written back into paramInfo.
            if (paramInfo.pageNo <= 1)
            {
                paramInfo.pageNo = 1;
            }
            if (paramInfo.pageSize <=0)
            {
                paramInfo.pageSize = 10;
            }

            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                int start = (paramInfo.pageNo - 1) * paramInfo.pageSize;
                int end = paramInfo.pageNo * paramInfo.pageSize;
                // goodsIndex numbers the rows of the returned page from 0 and is stored as inx.
                int goodsIndex=0;
                sb.Length = 0;
              
                // Food goods are matched by cyflid against typeId within the store; type, deptId
                // and deptCode are not used in this branch.
                if (paramInfo.isFood == 1)
                {
                    sb.Length = 0;
                    sb.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,0 XSSL,'' GOODGUID,''URL,X.SPGG,X.SP_ID");
                    sb.Append(" & from SPXX X");
                    sb.Append(" WHERE  X.cyflid=:CYFLID");
                    sb.Append(" AND X.FDBH=:FDBH");

                        // A sortKeyword of "1" orders by price LSDJ, "2" orders by the XSSL
                        // column, and any other value orders by category and then goods id.
                        if (paramInfo.sortKeyword == "1")
                        {
                            sb.Append(" order by X.LSDJ");
                        }
                        else if (paramInfo.sortKeyword == "2")//销售数量
                        {
                            sb.Append(" order by XSSL");
                        }
                        else
                        {
                            sb.Append(" order by X.SPFL,X.SP_ID ");
                        }
                        // desc applies only to the last ORDER BY column. The default order becomes
                        // "order by X.SPFL,X.SP_ID desc", so categories run ascending while ids
                        // run descending within each category.
                        if (paramInfo.sortType == "2")
                        {
                            sb.Append(" desc");
                        }

                    param = new { TRADEMARKID = paramInfo.tradeMarkId, FDBH = paramInfo.storeCode, RN1 = start, RN2 = end,  DEPTID = paramInfo.deptId, CYFLID = paramInfo.typeId };
                }
                else
                {
                    sb.Length = 0;
                    sb.Append(" select X.NAME,X.SPCODE,X.BARCODE,X.LSDJ,X.SPFL,0 XSSL,'' GOODGUID,''URL,X.SPGG,X.SP_ID ");
                    sb.Append(" & from SPXX X,SPFL L");
                    // With both deptId and deptCode, GTSP G is added once, by deptId.
                    if (!string.IsNullOrEmpty(paramInfo.deptId))
                    {
                        sb.Append(",GTSP G");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.deptCode))
                    {
                        sb.Append(string.IsNullOrEmpty(paramInfo.deptId) ? ",GTSP G,BM B" : ",BM B");
                    }
                    // Each goods row joins its own category row exactly. The optional LIKE then
                    // keeps goods whose category code starts with type.
                    sb.Append(" WHERE X.SPFL = L.SPFL");
                    sb.Append(" AND X.FDBH=:FDBH");

                    if (!string.IsNullOrEmpty(paramInfo.deptId))
                    {
                        sb.Append(" AND G.SP_ID=X.SP_ID AND G.DEPTID=:DEPTID");
                    }
                    // deptCode is turned into a department through BM.BMDM, and then into goods
                    // through GTSP.
                    if (!string.IsNullOrEmpty(paramInfo.deptCode))
                    {
                        sb.Append(" AND G.SP_ID=X.SP_ID AND B.BMDM=:BMDM AND B.DEPTID=G.DEPTID");
                    }
                    if (!string.IsNullOrEmpty(paramInfo.type))
                    {
                        sb.Append(" AND L.SPFL Like :SPFL");
                    }
                        if (paramInfo.sortKeyword == "1")
                        {
                            sb.Append(" order by X.LSDJ");
                        }
                        else if (paramInfo.sortKeyword == "2")//销售数量
                        {
                            sb.Append(" order by XSSL");
                        }
                        else
                        {
                            sb.Append(" order by X.SPFL,X.SP_ID ");
                        }
                        if (paramInfo.sortType == "2")
                        {
                            sb.Append(" desc");
                        }

                    param = new { TRADEMARKID = paramInfo.tradeMarkId, FDBH = paramInfo.storeCode, RN1 = start, RN2 = end,  DEPTID = paramInfo.deptId, BMDM = paramInfo.deptCode, SPFL = paramInfo.type + "%" };
                }
                
                // The ORDER BY is already in the text, so an empty order clause is passed to
                // GetToRN.
                string sql = DbUtils.GetToRN(sb.ToString(),  paramInfo.pageNo,  paramInfo.pageSize, "");
                DataTable dt = DbHelper.SelectAll(sql, param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    categoryInfo = new CategoryInfo();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CategoryGoodsInfo categoryGoodsInfo = new CategoryGoodsInfo();
                        categoryGoodsInfo.code = DbUtils.GetString(dt.Rows[i]["SPCODE"]);
                        categoryGoodsInfo.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        categoryGoodsInfo.barcode = DbUtils.GetString(dt.Rows[i]["BARCODE"]);
                        // Price here is GetDouble(...).ToString(), not CommonUtils.MoneyToString
                        // as in the food menu, so its formatting can differ.
                        categoryGoodsInfo.price = DbUtils.GetDouble(dt.Rows[i]["LSDJ"]).ToString();
                        categoryGoodsInfo.inx = goodsIndex;
                        // XSSL, GOODGUID and URL are literals in the SELECT. As a result, count is
                        // always "0" and goodsGuid and imageUrl are always empty here.
                        categoryGoodsInfo.count = DbUtils.GetDouble(dt.Rows[i]["XSSL"]).ToString();
                        categoryGoodsInfo.goodsGuid = DbUtils.GetString(dt.Rows[i]["GOODGUID"]);
                        categoryGoodsInfo.spfl = DbUtils.GetString(dt.Rows[i]["SPFL"]);
                        categoryGoodsInfo.imageUrl = DbUtils.GetString(dt.Rows[i]["URL"]);
                        categoryGoodsInfo.specification = DbUtils.GetString(dt.Rows[i]["SPGG"]);
                        categoryGoodsInfo.id = DbUtils.GetInt(dt.Rows[i]["SP_ID"]).ToString();
                        // When the ImageUrl app setting is "Y", each goods row costs one more
                        // query. That call also reassigns msgInfo, and imageList is left unset
                        // when it returns false.
                        if (ConfigurationManager.AppSettings["ImageUrl"] == "Y")
                        {
                            List<CommonService.PubData.imageUrl> list=null;
                            // int.Parse gets a string that was just built by
                            // GetInt(...).ToString().
                            if (GoodsProc.QueryGoodsImageInfo(int.Parse(  categoryGoodsInfo.id),out list, out msgInfo))
                            {
                                categoryGoodsInfo.imageList = list;
                            }
                        }
                        categoryInfo.goodsList.Add(categoryGoodsInfo);
                        goodsIndex++;
                       
                    }

                }
                else
                {
                    categoryInfo = null;
                    msgInfo = ErrorMsg.E2002("没有找到商品", TipsMsg.GetTipInfo("20051"));
                }
                // posJL holds the LSH of the POS_INVENTORY record whose items are being read.
                string posJL = "";
                // Counts are overlaid only when goods were found. They are matched against the
                // goods of the current page only.
                if (categoryInfo != null)
                {
                    sb.Length = 0;
                    // Both variants keep only records dated today: MySQL compares formatted dates,
                    // and the other database compares TRUNC(SJ) with TRUNC(SYSDATE).
                    if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MYSQL)
                    {
                        sb.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE=0 AND BJ=:BJ  AND DATE_FORMAT(SJ,'%Y-%m-%d')=DATE_FORMAT(NOW(),'%Y-%m-%d')  ORDER BY SJ DESC ");
                    }
                    else
                    {
                        sb.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE=0 AND BJ=:BJ  AND TRUNC(SJ)=TRUNC(SYSDATE)  ORDER BY SJ DESC ");
                    }
                    param = new { FDBH = paramInfo.storeCode, BJ = paramInfo.bj };
                    dt = DbHelper.SelectAll(sb.ToString(), param);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Rows are ordered by SJ DESC, so this takes the latest type-0 record of
                        // the day for this store and bj. Earlier records are ignored.
                        posJL = DbUtils.GetString(dt.Rows[0]["LSH"]);

                        sb.Length = 0;
                        sb.Append("SELECT COUNT,SPID from POS_INVENTORY_ITEM ");
                        sb.Append(" WHERE LSH=:LSH AND TYPE=0 AND FDBH=:FDBH ");
                        param = new { LSH = posJL, FDBH = paramInfo.storeCode };
                        dt = DbHelper.SelectAll(sb.ToString(), param);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // SPID is compared as a string with the goods id. If a SPID
                                // appears twice, the later row's COUNT wins.
                                for (int j = 0; j < categoryInfo.goodsList.Count; j++)
                                {
                                    if (DbUtils.GetString(dt.Rows[i]["SPID"]) == categoryInfo.goodsList[j].id)
                                    {
                                        categoryInfo.goodsList[j].inventoryGoodCount = DbUtils.GetDouble(dt.Rows[i]["COUNT"]).ToString();
                                    }
                                }
                            }
                        }
                    }

                    sb.Length = 0;
                     if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MYSQL)
                    {
                        // One LSH is taken from the latest record among types 2, 3 and 4. Items of
                        // those types that sit in an earlier record of the same day are not read.
                        sb.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE in (2,3,4) AND BJ=:BJ AND DATE_FORMAT(SJ,'%Y-%m-%d')=DATE_FORMAT(NOW(),'%Y-%m-%d') ORDER BY SJ DESC ");
                    }
                    else
                    {
                        sb.Append("SELECT LSH from POS_INVENTORY where FDBH=:FDBH AND TYPE in (2,3,4)  AND BJ=:BJ AND TRUNC(SJ)=TRUNC(SYSDATE) ORDER BY SJ DESC ");
                    }
                    param = new { FDBH = paramInfo.storeCode , BJ = paramInfo.bj };
                    dt = DbHelper.SelectAll(sb.ToString(), param);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        posJL = DbUtils.GetString(dt.Rows[0]["LSH"]);

                        sb.Length = 0;
                        sb.Append("SELECT COUNT,SPID,TYPE from POS_INVENTORY_ITEM ");
                        sb.Append(" WHERE LSH=:LSH AND TYPE in (2,3,4)  AND FDBH=:FDBH ");
                        param = new { LSH = posJL, FDBH = paramInfo.storeCode };
                        dt = DbHelper.SelectAll(sb.ToString(), param);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                for (int j = 0; j < categoryInfo.goodsList.Count; j++)
                                {
                                    if (DbUtils.GetString(dt.Rows[i]["SPID"]) == categoryInfo.goodsList[j].id)
                                    {
                                        // Item TYPE 2 sets requireGoodCount, 3 sets lossGoodCount
                                        // and 4 sets surplusGoodCount. Goods with no matching item
                                        // keep these fields unset.
                                        if (DbUtils.GetInt(dt.Rows[i]["TYPE"]) == 2)
                                        {
                                            categoryInfo.goodsList[j].requireGoodCount = DbUtils.GetDouble(dt.Rows[i]["COUNT"]).ToString();
                                        }
                                        else if (DbUtils.GetInt(dt.Rows[i]["TYPE"]) == 3)
                                        {
                                            categoryInfo.goodsList[j].lossGoodCount = DbUtils.GetDouble(dt.Rows[i]["COUNT"]).ToString();
                                        }
                                        else if (DbUtils.GetInt(dt.Rows[i]["TYPE"]) == 4)
                                        {
                                            categoryInfo.goodsList[j].surplusGoodCount = DbUtils.GetDouble(dt.Rows[i]["COUNT"]).ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (categoryInfo != null)
                {
                    // Brands are added only when tradeMarkId is given. The new query object copies
                    // just the paging, store and type, and GetSPSBList derives the level from the
                    // length of type.
                    if (!string.IsNullOrEmpty(paramInfo.tradeMarkId))
                    {
                        P_GoodsCategoryInfoQuery P_tradeMarkInfo = new P_GoodsCategoryInfoQuery();
                        P_tradeMarkInfo.pageNo = paramInfo.pageNo;
                        P_tradeMarkInfo.pageSize = paramInfo.pageSize;
                        P_tradeMarkInfo.storeId = paramInfo.storeId;
                        P_tradeMarkInfo.type = paramInfo.type;
                        // This call reassigns msgInfo, which replaces any message set earlier in
                        // the method.
                        categoryInfo.tradeMarkList = GetSPSBList(paramInfo.storeCode, P_tradeMarkInfo, paramInfo.type, out msgInfo);
                    }
                }
               
            }
            catch (Exception ex)
            {
                LogHelper.Error("doGetGoodsListForSPFL", "取分类下商品异常", ex);
                msgInfo = ErrorMsg.E2001("doGetGoodsListForSPFL", "取商品分类异常", TipsMsg.GetTipInfo("20051"));
                // Returns the goods already read, possibly without counts or brands, together with
                // the E2001 message.
                return categoryInfo;
            }
            
            return categoryInfo;
        }
        #endregion

    }
}
