/*
 * Wraps JavaScriptSerializer to turn objects into JSON text and back, building a new serializer
 * for each call so no settings are shared.
 */
using System.Web.Script.Serialization;//需要添加system.web.extensions引用
using System.Text;

namespace PosProcLibrary.Utils
{
    /// <summary>
    ///JavaScriptSerializer序列化和反序列化json
    /// </summary>
    public static class JsonJavaScriptSerializer
    {
        /// <summary>
        /// 转化成Json格式
        /// </summary>
        public static string ToJSON(object obj)
        {
            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Writes into the StringBuilder, and the serializer's default limits, such as the
            // maximum JSON length, apply.
            serializer.Serialize(obj, sb);
            return sb.ToString();
        }

        /// <summary>
        /// 反序列化Json
        /// </summary>
        /// <typeparam name="T">需要转化的类</typeparam>
        /// <param name="jsonString">需要反序列化的json值</param>
        /// <returns></returns>
        public static T FromJSON<T>(string jsonString)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Throws if the text is not valid JSON or cannot be mapped to T.
            return serializer.Deserialize<T>(jsonString);
        }
    }
}
