namespace CommonService.PubData
{
   /// <summary>
   /// Common signed parameter block; sign is computed over the other fields.
   /// </summary>
   public class BaseParamInfo
    {
        /// <summary>
        /// 访问机场方的标识  设备ID
        /// </summary>
        public string sys_id;

        /// <summary>
        /// 设备PublicKey
        /// </summary>
        public string sys_key;

        /// <summary>
        /// 参数调用时间
        /// </summary>
        public string timestamp;

        /// <summary>
        /// 参数传递类型ERP不用参数
        /// </summary>
        public string format;

        /// <summary>
        /// 当前版本
        /// </summary>
        public string version;

        /// <summary>
        /// 参数签名 RSA2获取
        /// </summary>
        public string sign;

        /// <summary>
        /// 相关业务参数
        /// </summary>
        public object Params_json;

        /// <summary>
        /// 私钥
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public string secretkey;

        /// <summary>
        /// Carried with no documented meaning; callers fill it as their interface requires.
        /// </summary>
        public string token;
        public string requestId;
        /// <summary>
        /// ERP服务端生成加密参数使用公司编码
        /// </summary>
        public string companyCode;

        /// <summary>
        /// Carried with no documented meaning; callers fill it as their interface requires.
        /// </summary>
        public string m_authid;

        /// <summary>
        /// 设备编码 在HNHKAB 变更 校验异常 可以用此字段给后台继续处理
        /// </summary>
        public string sktno;
        /// <summary>
        /// Carried with no documented meaning; callers fill it as their interface requires.
        /// </summary>
        public string  fdbh;
    }
}
