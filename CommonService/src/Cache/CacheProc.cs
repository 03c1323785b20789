/*
 * Stores and reads objects in the ASP.NET runtime cache. AddCache and GetCache build the same key
 * from a caller key, the value of PubData.GlobalData.GetAuthid() and any extra values, so entries
 * are kept apart per auth id and a read finds only what was added with matching arguments.
 */
using System.Web;

namespace CommonService.Cache
{
    public class CacheProc
    {
        public static void AddCache(string key,int? timeout = null, object obj = null, params string[] values)
        {
            if (obj == null) return;
            // For key "Order", auth id "7" and values "1","2", the key is "BLL_Order_7_1_2"; with
            // no values it ends in a trailing underscore, "BLL_Order_7_".
            string first_key = "BLL_" + key + "_" + PubData.GlobalData.GetAuthid() + "_" + string.Join("_", values);
            // Cache.Add does not overwrite an existing entry, so the old one is removed first for
            // the new object and expiry to take effect.
            if (HttpRuntime.Cache[first_key] != null)
            {
                HttpRuntime.Cache.Remove(first_key);
            }
            // Timeout is in minutes and is absolute from now; null gives 10 minutes.
            double dTimeout = timeout.HasValue ? timeout.Value : 10;
            HttpRuntime.Cache.Add(first_key, obj, null,
            System.DateTime.Now.AddMinutes(dTimeout),
            System.Web.Caching.Cache.NoSlidingExpiration,
            System.Web.Caching.CacheItemPriority.High,
            null);
        }

        public static T GetCache<T>(string key, params string[] values) where T : class
        {
            string first_key = "BLL_" + key + "_" + PubData.GlobalData.GetAuthid() + "_" + string.Join("_", values);
            return HttpRuntime.Cache[first_key] as T;
        }
    }
}
