using System.IO;
using System.Text;

namespace DataProvider {
    /// <summary>
    /// Sybase工具类
    /// </summary>
    public static class SybaseUtils {
        /// <summary>
        /// 编码
        /// </summary>
        private static readonly Encoding cp850 = System.Text.Encoding.GetEncoding("cp850");
        /// <summary>
        /// 编码
        /// </summary>
        private static readonly Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");

        /// <summary>
        /// 字符数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EncodingToGb2312(string str) {
            // Reads the text as if it were code page 850 to get its raw bytes back, then
            // reinterprets those bytes as GB2312, so Chinese text that arrived as single-byte
            // characters becomes readable again.
            byte[] b = cp850.GetBytes(str);
            return gb2312.GetString(b);
        }
        /// <summary>
        /// 字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EncodingToCp850(string str) {
            // This is the reverse of EncodingToGb2312. Characters that GB2312 cannot encode become
            // substitutes and cannot be recovered.
            byte[] b = gb2312.GetBytes(str);
            return cp850.GetString(b);
        }
        /// <summary>
        /// 读流
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string GetGb2312FromStream(Stream stream) {
            // Disposing the reader also closes the caller's stream, so the stream cannot be reused
            // afterwards.
            using (StreamReader sr = new StreamReader(stream, gb2312)) {
                return sr.ReadToEnd();
            }
        }
    }
}
