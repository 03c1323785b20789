/*
 * Adds two static forwarders to the base PosProcLibrary.Utils.Core, so callers here reach its Post
 * and makeTwoDimentionCode through this subclass.
 */
using System;
using System.Collections.Generic;

namespace ThirdPartyInterface
{
    /// <summary>
    /// 微信接口用的 PosProcLibrary.Utils.Core，另有不带日志路径的 Post 与二维码图片
    /// </summary>
    public class Core : PosProcLibrary.Utils.Core
    {
        public static string Post(string posId, string url, Dictionary<string, string> param, string certPassword, string certPath, bool useCert)
        {
            // Passes an empty string as the base Post's second argument; the remaining arguments
            // go through in order.
            return PosProcLibrary.Utils.Core.Post(posId, "", url, param, certPassword, certPath, useCert);
        }

        public static byte[] MakeTwoDimentionCode(string text, int size, DotNetBarcode barCode)
        {
            return PosProcLibrary.Utils.Core.makeTwoDimentionCode(text, size, barCode);
        }
    }
}
