/*
 * Plain data holders for a PDF upload call: a request with a shop code, file name, base64 PDF body
 * and integer flags, and a response with the returned file identifier.
 */
namespace PlatformService.Data
{
    public class PlatformOtherData
    {


        #region 上传PDF相关
        /// <summary>
        /// The flag fields are ints rather than bools, so callers pass 1 or 0 as their comments
        /// describe.
        /// </summary>
        public class UploadPDFReq
        {
            /// <summary>门店编码</summary>
            public string shopid;
            /// <summary>是否在线上传 1是在线上传 0是离线导出时上传</summary>
            public int isOnline;
            /// <summary>上传文件的名称 如A01</summary>
            public string filename;
            /// <summary>PDF文件base64内容</summary>
            public string pdfBase64;
            /// <summary>文件类型，0=商品码(A01)文件，1=腕带码(A13)文件，2=码单(A24)文件</summary>
            public int fileType;
            /// <summary>是否需要转换名称</summary>
            public int needSpellName;
        }
        public class UploadPDFRes
        {
            /// <summary>pdf文件上传成功后返回的文件唯一标识</summary>
            public string pdfid;
        }
        #endregion


    }
}
