/*
 * Turns delivery records into P_SaveGKXXitem parameters, copying each record's name, address,
 * phone and shqyId into its contact and region fields and stamping every item with the same fdbh.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using static PlatformService.Data.PlatformOrderData;
using System;
using System.Collections.Generic;

namespace OrderService.Order
{
    public class PlatProc
    {
        #region 共康基础信息接口
        /// <summary>
        /// 保存共康基础信息接口参数
        /// </summary>
        public static List<P_SaveGKXXitem> GetSaveGKXXParam(string fdbh, List<DELIVERYITEM> deliveryList, out string msg)
        {
            List<P_SaveGKXXitem> plist = null;
            msg = "";
            try
            {
                // plist is created before the loop, so a null deliveryList throws inside the try,
                // sets msg to the exception message, and returns an empty list rather than null.
                plist = new List<P_SaveGKXXitem>();
                foreach (var item in deliveryList)
                {
                    P_SaveGKXXitem p_SaveGKXXitem = new P_SaveGKXXitem
                    {
                        LXR = item.name,
                        SHDZ = item.address,
                        SJDH = item.phone,
                        SHQY = item.shqyId,
                        FDBH = fdbh,
                    };
                    plist.Add(p_SaveGKXXitem);
                }
            }
            catch (Exception ex)
            {
                // Items built before an exception stay in the returned list, so callers must check
                // msg as well as the list.
                msg = ex.Message;
                LogHelper.Error("GetSaveGKXXParam异常！", ex);
            }
            return plist;
        }
        #endregion
    }
}
