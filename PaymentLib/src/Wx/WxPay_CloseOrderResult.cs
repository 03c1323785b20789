using System.Xml.Serialization;
/// <summary>
/// 关单结果类
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// Maps the close order reply under root "xml". A FAIL result_code can mean the order was
    /// already paid, so the caller must treat it as a completed payment rather than retry the
    /// close. There are no err_code fields here, so any error detail in the reply is dropped by the
    /// serializer.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_CloseOrderResult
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
        /// 随机字符串，sign校验合法性
        /// </summary>
        public string nonce_str;
        /// <summary>
        /// 通过signkey生成的签名
        /// </summary>
        public string sign;
        /// <summary>
        /// SUCCESS/FAIL，SUCCESS关闭订单成功，FAIL关闭订单失败;订单已支付，不能发起关单，请当作已支付的正常交易
        /// </summary>
        public string result_code;
    }
}
