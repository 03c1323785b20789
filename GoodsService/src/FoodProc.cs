/*
 * Builds a restaurant menu for one shop as a three-level tree. GetCYFLList reads the shop's food
 * categories, calls GetCYGoodsList for each category to load its goods, and then calls
 * GoodsFlavorProc.GetCYGoodsFlavorList for each goods item to attach its flavors. Each level
 * returns null instead of an empty list when the database gives no rows. Errors are logged and
 * reported through the out MsgInfo, and the method still returns whatever was built before the
 * failure.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace GoodsService.Bussiness
{
    public class FoodProc
    {
        /// <summary>
        /// 取餐饮商品分类
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<CYFL> GetCYFLList(int shopid, out MsgInfo msgInfo)
        {
            // Stays null when the shop has no category rows, so callers get null rather than an
            // empty list.
            List<CYFL> CYFLList = null;
            msgInfo = null;


            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                sb.Append("SELECT SXID,SXNR FROM CYFL WHERE SHOPID=:SHOPID");
                param = new { SHOPID = shopid };

                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    CYFLList = new List<CYFL>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CYFL CYFLInfo = new CYFL();
                        CYFLInfo.name = DbUtils.GetString(dt.Rows[i]["SXNR"]);
                        CYFLInfo.flid = DbUtils.GetInt(dt.Rows[i]["SXID"]);
                      
                        CYFLList.Add(CYFLInfo);
                    }
                }
                
                if (CYFLList != null)//取商品列表
                {
                    foreach (CYFL commodityClassInfo in CYFLList)
                    {
                        // Each nested call reassigns msgInfo, so on return it holds only the
                        // outcome of the last goods or flavor lookup made.
                        commodityClassInfo.goodsList = GetCYGoodsList(shopid, commodityClassInfo.flid, out msgInfo);

                        // goodsList is null when a category has no matching goods, so flavors are
                        // loaded only for categories that returned items.
                        if (commodityClassInfo.goodsList != null && commodityClassInfo.goodsList.Count > 0)
                        {
                            foreach(CyGood good in commodityClassInfo.goodsList)
                            {
                                good.flavorList=GoodsFlavorProc.GetCYGoodsFlavorList(shopid, good.spid, out  msgInfo);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCYGOODList", "取餐饮商品异常", ex);
                msgInfo = ErrorMsg.E2001("GetCYGOODList", "取餐饮商品异常");
                // Returns the categories read so far, some possibly without goodsList or
                // flavorList set, together with the E2001 message.
                return CYFLList;
            }

            return CYFLList;
           
        }

        /// <summary>
        /// 取餐饮商品
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="id"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<CyGood> GetCYGoodsList(int shopid, int id, out MsgInfo msgInfo)
        {
            List<CyGood> goodsList = null;
            msgInfo = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                // A goods row is listed only when its CYFLID equals the category id, its SHOPID
                // equals the shop, and its STATUS is 0.
                sb.Append("SELECT LSDJ,SP_ID ,NAME,IMGURL FROM SPXX   WHERE CYFLID = :CYFLID AND SHOPID=:SHOPID AND STATUS=0");
                
                param = new { CYFLID = id,SHOPID=shopid };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    goodsList = new List<CyGood>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        CyGood goodsInfo = new CyGood();
                        goodsInfo.spid = DbUtils.GetInt(dt.Rows[i]["SP_ID"]);
                        // LSDJ is read as money and formatted by CommonUtils.MoneyToString, so
                        // price is carried as text.
                        goodsInfo.price = CommonUtils.MoneyToString(DbUtils.GetMoney(dt.Rows[i]["LSDJ"]))  ;
                        goodsInfo.name = DbUtils.GetString(dt.Rows[i]["NAME"]);
                        goodsInfo.pictureUrl = DbUtils.GetString(dt.Rows[i]["IMGURL"]);
                        goodsList.Add(goodsInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCYGoodList", "取餐饮分类下商品异常", ex);
                msgInfo = ErrorMsg.E2001("GetCYGoodList", "取餐饮分类下商品异常");
                return goodsList;
            }

            return goodsList;

            
        }
    }
}
