/*
 * Reads appSettings values, turning a missing key into an empty string so callers need no null
 * check.
 */
using System.Configuration;

namespace CommonService.Utils.Config
{
    /// <summary>
    /// 读取 appSettings
    /// </summary>
    public static class ConfigUtils
    {
        /// <summary>
        /// 取配置值，未配置时返回空串
        /// </summary>
        public static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
