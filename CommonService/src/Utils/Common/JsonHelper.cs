using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonService.Utils.Common
{
    /// <summary>
    /// JSON 序列化（Newtonsoft.Json），输出的时间格式 yyyy-MM-dd HH:mm:ss
    /// </summary>
    public static class JsonHelper
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 对象转JSON，formatting：0 紧凑，1 缩进
        /// </summary>
        public static string ToJson(this object obj, int formatting = 0)
        {
            return JsonConvert.SerializeObject(obj, (Formatting)formatting, new JsonSerializerSettings { DateFormatString = DateFormat });
        }

        /// <summary>
        /// JSON转对象，格式不对时抛出异常；ignoreNull 为 true 时 JSON 中的 null 不覆盖对象的默认值。
        /// 像日期的文本读入 object/JObject 时保持原文
        /// </summary>
        public static T FromJson<T>(string json, bool ignoreNull = false)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            if (ignoreNull)
            {
                settings.NullValueHandling = NullValueHandling.Ignore;
            }
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        /// 取 JObject 中某个字段的文本值，没有时返回空串
        /// </summary>
        public static string GetJObjectValue(this JObject obj, string key)
        {
            JToken token = obj == null ? null : obj[key];
            return token == null || token.Type == JTokenType.Null ? "" : token.ToString();
        }
    }
}
