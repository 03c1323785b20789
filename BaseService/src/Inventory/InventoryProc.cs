/*
 * Saves a stock count for a store register in one database transaction: a header row in
 * POS_INVENTORY and one item row per good in POS_INVENTORY_ITEM. Before any SQL runs, the
 * request's serial number (lsh) gets a suffix from the staged flag, and every statement uses that
 * suffixed value. Validation runs before the transaction begins. After that, each failed write
 * rolls back and returns false, and the commit happens only once every item is written. Counts of
 * types 0, 2, 3 and 4 merge items into existing rows; other types replace all item rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Dynamic;


using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using static CommonService.PubData.LoginData;
using BaseService.Common.DB;
using DataProvider;
namespace BaseService.Inventory
{
    public class InventoryProc
    {
        /// <summary>
        /// 保存盘点
        /// </summary>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveInventory(P_Inventory req, out MsgInfo msgInfo) {
            int iRet = -1;
            msgInfo = null;

            StringBuilder sb = new StringBuilder();

            IDataProvider provider = CommonService.Utils.Db.DbHelper.PosProvider();
            // storeId and goodList are checked before any SQL runs, so these failures need no
            // rollback.
            if (string.IsNullOrEmpty(req.storeId))
            {
                msgInfo = ErrorMsg.E1001("storeid", TipsMsg.GetTipInfo("20043"));
                return false;
            }
            if (req.goodList == null || req.goodList.Count == 0)
            {
                msgInfo = ErrorMsg.E0("没有要保存的商品", TipsMsg.GetTipInfo("20044"));
                return false;
            }

            // The suffix keeps staged (bj nonzero) and final saves of the same count apart: for
            // lsh "A12", bj 0 gives "A120" and bj 1 gives "A121". Item rows have no BJ column, so
            // this suffix is what separates their items. req.lsh is changed in place, so a second
            // call with the same request appends another digit.
            if (req.bj == 0)//不暂存
            {
                req.lsh = req.lsh + "0";
            }
            else//暂存
            {
                req.lsh = req.lsh + "1";
            }

            DbHelper.BeginTransaction(provider);
            try
            {
                  #region 先删除同店铺，同式样，同流水的数据
                object param = new object();
                sb.Length = 0;
                // Re-saving the same count replaces its header, but old item rows are not deleted
                // here; for the four types handled below they are matched and updated instead, and
                // for the other types they are deleted before the items are inserted again.
                sb.Append(" delete from POS_INVENTORY where SKTNO = :SKTNO AND FDBH =:FDBH AND TYPE = :TYPE and LSH =:LSH and BJ=:BJ");
                param = new{ SKTNO= req.sktno,FDBH= req.storeId,TYPE= req.type,LSH= req.lsh,BJ = req.bj};
                iRet = DbHelper.DeleteSqlWithTran(sb.ToString(), param);//iRet == -1建表语句

                sb.Length = 0;
                sb.Append("insert into POS_INVENTORY(FDBH,LSH,SKTNO,SJ,PERSONID,TYPE,BJ)");
                sb.Append("values (:FDBH,:LSH,:SKTNO,:SJ,:PERSONID,:TYPE,:BJ)");
                param = new { FDBH = req.storeId, LSH = req.lsh, SKTNO = req.sktno, SJ = DateTime.Now, PERSONID = req.personId,TYPE = req.type,BJ = req.bj};
                iRet = DbHelper.InsertOrUpdateSql(provider, sb.ToString(), param);//向POS_INVENTORY表insert
                // The header insert must report exactly one affected row. Anything else rolls
                // back, undoing the header delete as well.
                if (iRet != 1)
                {
                    DbHelper.RollBackTransaction(provider);
                    msgInfo = ErrorMsg.E2001("盘点保存sql失败", "盘点保存sql失败！",TipsMsg.GetTipInfo("20045"));
                    return false;
                }
                #endregion
                  #region 保存商品

                #region 判断，如果来自进销存14种盘库式样，不可修改历史库存
                // For these four types an item already in this count is updated in place rather
                // than duplicated. Other types first delete the count's old item rows, then insert.
                if (req.type == "0" || req.type=="2" || req.type== "3" || req.type=="4")//上述四种式样，商品的库存量不可修改
                {
                    // count stays -1 when no item row matches, which selects the insert path. A
                    // found row's COUNT only acts as a marker and is overwritten with the
                    // request's count, though a stored COUNT of -1 also leads to an insert.
                    int count;
                    for (int i = 0; i < req.goodList.Count; i++)
                    {
                        count = -1;
                        sb.Length = 0;
                        sb.Append("select COUNT from POS_INVENTORY_ITEM where SKTNO = :SKTNO AND FDBH =:FDBH AND TYPE = :TYPE and LSH =:LSH and SPID=:SPID");
                        param = new{ SKTNO = req.sktno, FDBH = req.storeId, TYPE = req.type, LSH = req.lsh, SPID = req.goodList[i].id };
                        // The item is looked up by store, register, type, serial number and good
                        // id. BJ is not part of the key because the serial suffix already encodes
                        // it.
                        DataTable dt = DbHelper.SelectAll(sb.ToString(),param);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            count = DbUtils.GetInt(dt.Rows[0]["COUNT"]);
                        }
                        if (count != -1)
                        {//这个式样的盘点就已经有这个商品
                            sb.Length = 0;
                            sb.Append(" update POS_INVENTORY_ITEM set COUNT=:COUNT where SKTNO = :SKTNO AND FDBH =:FDBH AND TYPE = :TYPE and LSH =:LSH and SPID=:SPID");
                            param = new{COUNT = req.goodList[i].count,SKTNO = req.sktno,FDBH = req.storeId,TYPE = req.type,LSH = req.lsh,SPID = req.goodList[i].id};
                            // This runs through the provider used for the other writes, so it sees
                            // and does not wait on the items this save has just inserted.
                            iRet = DbHelper.InsertOrUpdateSql(provider, sb.ToString(), param);//iRet == -1建表语句
                            if (iRet != 1)
                            {
                                DbHelper.RollBackTransaction(provider);
                                msgInfo = ErrorMsg.E2001("保存盘点失败", "POS_INVENTORY_ITEM失败！", TipsMsg.GetTipInfo("20045"));
                                return false;
                            }
                        }   
                        else
                        {
                            sb.Length = 0;
                            sb.Append("insert into POS_INVENTORY_ITEM(FDBH,SKTNO,LSH,SPID,COUNT,INX,TYPE)");
                            sb.Append("values (:FDBH,:SKTNO,:LSH,:SPID,:COUNT,:INX,:TYPE)");
                            param = new
                            {
                                FDBH = req.storeId,
                                SKTNO = req.sktno,
                                LSH = req.lsh,
                                SPID = req.goodList[i].id,
                                COUNT = req.goodList[i].count,
                                INX = req.goodList[i].inx,
                                TYPE = req.type
                            };
                            iRet = DbHelper.InsertOrUpdateSql(provider, sb.ToString(), param);//iRet == -1建表语句
                            if (iRet != 1)
                            {
                                DbHelper.RollBackTransaction(provider);
                                msgInfo = ErrorMsg.E2001("盘点保存sql失败", "盘点保存sql失败！",TipsMsg.GetTipInfo("20045"));
                                return false;
                            }
                        }
                    }
                }
                else//非上述四种则可直接insert
                {
                    // For other types the count's previous item rows are removed first, so the
                    // request's goodList fully replaces them. The deleted row count is not
                    // checked, so a first save with nothing to delete goes straight on to insert.
                    sb.Length = 0;
                    sb.Append(" delete from POS_INVENTORY_ITEM where SKTNO = :SKTNO AND FDBH =:FDBH AND TYPE = :TYPE and LSH =:LSH");
                    param = new { SKTNO = req.sktno, FDBH = req.storeId, TYPE = req.type, LSH = req.lsh };
                    DbHelper.DeleteSql(provider, sb.ToString(), param);
                    for (int i = 0; i < req.goodList.Count; i++)
                    {
                        // 插入商品
                        sb.Length = 0;
                        sb.Append("insert into POS_INVENTORY_ITEM(FDBH,SKTNO,LSH,SPID,COUNT,INX,TYPE)");
                        sb.Append("values (:FDBH,:SKTNO,:LSH,:SPID,:COUNT,:INX,:TYPE)");
                        param = new
                        {
                            FDBH = req.storeId,
                            SKTNO = req.sktno,
                            LSH = req.lsh,
                            SPID = req.goodList[i].id,
                            COUNT = req.goodList[i].count,
                            INX = req.goodList[i].inx,
                            TYPE = req.type
                        };
                        // Each item insert must affect exactly one row. A failure on any item
                        // rolls back the header and every item written before it.
                        iRet = DbHelper.InsertOrUpdateSql(provider, sb.ToString(), param);//iRet == -1建表语句
                        if (iRet != 1)
                        {
                            DbHelper.RollBackTransaction(provider);
                            msgInfo = ErrorMsg.E2001("盘点保存sql失败", "盘点保存sql失败！",TipsMsg.GetTipInfo("20045"));
                            return false;
                        }
                    }   
                }
                #endregion
               

                #endregion
                // Commit is reached only when the header and every item have succeeded.
                DbHelper.CommitTransaction(provider);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the item lookups, rolls back the whole save
                // and returns the tip 20045 message.
                DbHelper.RollBackTransaction(provider);
                msgInfo = ErrorMsg.E1002("盘点保存sql失败", "",ex,TipsMsg.GetTipInfo("20045"));
                return false;
            }

            return true;
        }


    }
}
