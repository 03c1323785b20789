using System.Xml.Serialization;
/// <summary>
/// wx支付结果通返回类
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// This is the shape serialized back to the service to acknowledge a payment notice. Only
    /// return_code and return_msg are written, under root "xml".
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_PayResult_Return
    {
        /// <summary>
        /// 返回码SUCCESS/FAIL；成功失败
        /// </summary>
        public string return_code;
        /// <summary>
        /// 返回信息
        /// </summary>
        public string return_msg;
    }
}
