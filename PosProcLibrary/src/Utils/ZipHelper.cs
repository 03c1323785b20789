using ICSharpCode.SharpZipLib.Zip;

namespace PosProcLibrary.Utils
{
    /// <summary>
    /// 压缩文件处理
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 解压 zipFile 到 targetDir (文件名按 GBK 解码)
        /// </summary>
        public static void UnZip(string zipFile, string targetDir)
        {
            FastZip fastZip = new FastZip();
            fastZip.LegacyCodePage = 936;
            fastZip.ExtractZip(zipFile, targetDir, null);
        }
    }
}
