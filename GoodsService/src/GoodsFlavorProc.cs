/*
 * Looks up restaurant flavors through the SPXX_CYKW link table, which ties a goods id to CYKW
 * flavor rows restricted to one shop. GetCYGoodsFlavorList returns all flavors of a goods item, or
 * null when it has none. GetCYGoodsTasteName returns the name of one flavor, or an empty string.
 * Both log exceptions and report them through the out MsgInfo.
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
    /// <summary>
    /// 餐饮商品口味
    /// </summary>
    public class GoodsFlavorProc
    {
        /// <summary>
        /// 取餐饮商品口味列表
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="id"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static List<Flavor> GetCYGoodsFlavorList(int shopid, int id, out MsgInfo msgInfo)
        {
            List<Flavor> list = null;
            msgInfo = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                // The aliases SXID1 and SXNR1 are the column names read back when building each
                // Flavor.
                sb.Append("SELECT B.SXID as SXID1,B.SXNR AS SXNR1 FROM SPXX_CYKW A,CYKW B  WHERE A.SXID=B.SXID AND A.SP_ID=:SP_ID");
                sb.Append(" AND B.SHOPID=:SHOPID");
               
                param = new { SP_ID = id, SHOPID = shopid };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                // A goods item with no linked flavor in this shop returns null, which GetCYFLList
                // stores as flavorList.
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<Flavor>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Flavor info = new Flavor();
                        info.id = DbUtils.GetInt(dt.Rows[i]["SXID1"]);
                        info.name = DbUtils.GetString(dt.Rows[i]["SXNR1"]);

                        list.Add(info);
                    }
                }

             
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCYGoodFlavorList", "取商品口味异常", ex);
                msgInfo = ErrorMsg.E2001("GetCYGoodFlavorList", "取商品口味异常");
                return list;
            }

            return list;


        }


        /// <summary>
        /// 取餐饮商品口味名称
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="spid"></param>
        /// <param name="tasteId"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static string GetCYGoodsTasteName(int shopid,int spid,string tasteId, out MsgInfo msgInfo)
        {
  
            msgInfo = null;
            // The empty name is returned both when the flavor is not linked to the goods in this
            // shop and on an exception. Only msgInfo tells the two apart.
            string tasteName = "";

            try
            {
                StringBuilder sb = new StringBuilder();
                object param = new object();
                sb.Length = 0;
                sb.Append("SELECT B.SXID,B.SXNR FROM SPXX_CYKW A,CYKW B  WHERE A.SXID=B.SXID AND A.SP_ID=:SP_ID");
                sb.Append(" AND B.SHOPID=:SHOPID AND B.SXID=:SXID");

                // tasteId is bound as a string against SXID, while spid and shopid are bound as
                // ints.
                param = new { SP_ID = spid, SHOPID = shopid,SXID=tasteId };
                DataTable dt = DbHelper.SelectAll(sb.ToString(), param);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row is read.
                    tasteName = DbUtils.GetString(dt.Rows[0]["SXNR"]);
                }


            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCYGoodsTasteName", "取商品口味名称异常", ex);
                msgInfo = ErrorMsg.E2001("GetCYGoodsTasteName", "取商品口味名称异常");
                return tasteName;
            }

            return tasteName;


        }
    }
}
