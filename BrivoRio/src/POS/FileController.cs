/*
 * Accepts a multipart POST from the POS register and writes each uploaded file into the directory
 * named by the UploadPoslogPath app setting, creating that directory first if it is missing. Files
 * are stored under their bare names, so a later upload with the same name replaces the earlier
 * copy. The reply carries code "0" when every file is written, or "2002" if any step throws. The
 * elapsed milliseconds are logged along with the reply.
 */
using System;
using CommonService;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Http;
using CommonService.PubData;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 文件接口
    /// </summary>
    [RoutePrefix("cyapi/pos/file")]
    public class FileController : ApiController
    {
        #region 上传pos收银机日志
        /// <summary>
        /// 文件上传
        /// </summary>
        [Route("uploadFile"), HttpPost]
        public ResultInfo<object> UploadFile()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            try
            {
                String strFileName = "";//文件名称
                String savePath = "";
                Stream fileStream = null;
                // If the setting is absent, path is null and the DirectoryInfo constructor throws,
                // which the catch turns into code 2002.
                String path = ConfigurationManager.AppSettings["UploadPoslogPath"];
                DirectoryInfo tempPath = new DirectoryInfo(path);
                if (!tempPath.Exists)
                {
                    tempPath.Create();
                }



                //循环上传文件列表
                for (int i = 0; i <= HttpContext.Current.Request.Files.Count - 1; i++)
                {
                    strFileName = HttpContext.Current.Request.Files[i].FileName;
                    LogHelper.Info($"{methodName}_request", "", strFileName);
                    fileStream = HttpContext.Current.Request.Files[i].InputStream;
                    // Path.GetFileName keeps only the last segment of the client-supplied name,
                    // e.g. "C:\logs\pos.log" becomes "pos.log", so the file is written directly
                    // under path; FileMode.Create overwrites any existing file of that name.
                    savePath = Path.Combine(path, Path.GetFileName(strFileName));
                    using (FileStream outStream = new FileStream(savePath, System.IO.FileMode.Create))
                    {
                        fileStream.CopyTo(outStream);
                    }
                }

                // This is also reached when no files were posted, so an empty request still
                // reports success.
                resp.Code = "0";
                resp.Msg = "成功";
            }
            catch (Exception ex1)
            {
                LogHelper.Error("uploadFile-异常", "", ex1);
                resp.Code = "2002";
                resp.Msg = "uploadFile发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{methodName}_response]_processTime[{processTime}]_", "", resp);
            return resp;
        }
        #endregion
    }
}
