/*
 * Offers JSON conversion through one JavaScriptSerializer held in a static field and reused by
 * every call.
 */
namespace PosProcLibrary.Utils
{
    public class PbUtil
    {
        /// <summary>
        /// Created once when the class initializes; its default settings, such as the maximum JSON
        /// length, apply to every call.
        /// </summary>
        private static System.Web.Script.Serialization.JavaScriptSerializer serializer
        = new System.Web.Script.Serialization.JavaScriptSerializer();
        public static T Deserialize<T>(string json)
        {
            return serializer.Deserialize<T>(json);
        }

        public static string Serialize(object obj)
        {
            return serializer.Serialize(obj);
        }

        /// <summary>
        /// Passes obj on as object, so the output is the same as from the non-generic Serialize.
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            return serializer.Serialize(obj);
        }
    }
}
