/*
 * Defines field-only request and result shapes for stock queries and stock updates. P_CXKC carries
 * a list of CXKC_Item entries, and R_CXKC is a flat row of names and quantity strings. P_GXKC adds
 * order fields around a list of GXKC_Item entries.
 */
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 集成中台实体
    /// </summary>
    public class PlatformERPData
    {
        public class P_CXKC
        {
            public List<CXKC_Item> spItem;

            public P_CXKC()
            { 
                // The list is created up front, so callers can add items at once without a null
                // check.
                spItem = new List<CXKC_Item>();
            }
        }
        public class CXKC_Item
        {
            public string spCode;
            public string barCode;
            /// <summary>
            /// 部门代码
            /// </summary>
            public string bmdm;
        }
        public class R_CXKC
        {
            public string spCode;
            public string barCode;
            public string name;
            /// <summary>
            /// 部门名称
            /// </summary>
            public string deptName;
            /// <summary>
            /// 关账库存
            /// </summary>
            public string gzKcsl;
            /// <summary>
            /// 销售数量
            /// </summary>
            public string xssl;
            /// <summary>
            /// 库存数量-销售数量
            /// </summary>
            public string kcslXssl;
            public string bmdm;
        }
        public class P_GXKC
        {
             
            public string ORDERNO;

            public string DDLX;
          
            public string TYPE;
            public List<GXKC_Item> item;
            public P_GXKC()
            {
                // Created here for the same reason as in P_CXKC.
                item = new List<GXKC_Item>();
            }

        }
        /// <summary>
        /// Inherits spCode, barCode and bmdm from CXKC_Item, so each update item carries the same
        /// identifiers as a query item plus a float quantity.
        /// </summary>
        public class GXKC_Item : CXKC_Item
        {
          
            public float XSSL;
        }
    }

}
