using System.Xml.Serialization;
/// <summary>
/// 微信预支付返回参数集合
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// XmlSerializer maps the root element "xml" onto this type and each public field onto the
    /// child element of the same name. Renaming a field silently leaves it null after
    /// deserializing. Every field is a string, so numbers and codes arrive unparsed and missing
    /// elements stay null rather than empty.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_Qrcode_Return
    {
        /// <summary>
        /// SUCCESS/FAIL此字段是通信标识，非交易标识，交易是否成功需要查看result_code来判断
        /// </summary>
        public string return_code;
        /// <summary>
        /// 返回值为return_code
        /// </summary>
        public string return_msg;
        /// <summary>
        /// 微信分配的公众账号ID
        /// </summary>
        public string appid;
        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        public string mch_id;
        /// <summary>
        /// 微信分配的子商户公众账号ID
        /// </summary>
        public string sub_appid;
        /// <summary>
        /// 微信支付分配的子商户号
        /// </summary>
        public string sub_mch_id;
        /// <summary>
        /// 微信支付分配的终端设备号
        /// </summary>
        public string device_info;
        /// <summary>
        /// 随机字符串，sign校验合法性
        /// </summary>
        public string nonce_str;
        /// <summary>
        /// 通过signkey生成的签名
        /// </summary>
        public string sign;
        /// <summary>
        /// SUCCESS/FAIL
        /// </summary>
        public string result_code;
        /// <summary>
        /// ORDERPAID(订单已支付);SYSTEMERROR(系统错误)等
        /// </summary>
        public string err_code;
        /// <summary>
        /// 结果信息描述
        /// </summary>
        public string err_code_des;
        /// <summary>
        /// 交易类型，原样返回
        /// </summary>
        public string trade_type;
        /// <summary>
        /// 微信生成的预支付ID
        /// </summary>
        public string prepay_id;
        /// <summary>
        /// 二维码URL由微信返回
        /// </summary>
        public string code_url;
    }

}
