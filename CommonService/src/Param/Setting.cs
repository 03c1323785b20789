/*
 * Reads an app setting by key and returns it only when T is string; a missing key or any other T
 * gives null.
 */
using System.Configuration;
using CommonService.Utils.Common;

namespace CommonService.Param
{
    /// <summary>
    /// 设置
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// 获取配置
        /// </summary>
        public static T GetConfig<T>(string key) where T : class
        {
            T type = default(T);
            var value = ConfigurationManager.AppSettings[key];
            if (value == null) return default(T);

            if (typeof(T) == typeof(string))
            {
                type = value as T;
            }
            return type;
        }
    }     
       
}
