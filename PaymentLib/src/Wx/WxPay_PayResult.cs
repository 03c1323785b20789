using System.Xml.Serialization;
using System.Collections.Generic;
/// <summary>
/// 微信支付结果通知参数集合
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// Root "xml" and field names must match the notice's element names exactly; a renamed field is
    /// left null. Amounts such as total_fee and cash_fee stay strings in fen, so a caller must
    /// parse them. For example, "1050" is 10.50 yuan. The List&lt;object&gt; fields have no element
    /// of the same name in this shape, so XmlSerializer leaves them null or empty, and they only
    /// hold values if code outside the serializer fills them.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_PayResult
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
        /// 微信分配的子商户公众账号ID
        /// </summary>
        public string sub_appid;
        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        public string mch_id;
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
        /// 用户在商户appid下的唯一标识
        /// </summary>
        public string openid;
        /// <summary>
        /// 用户子标识
        /// </summary>
        public string sub_openid;
        /// <summary>
        /// 用户是否关注公众账号，仅在公众账号类型支付有效，取值范围：Y或N;Y-关注;N-未关注
        /// </summary>
        public string sub_is_subscribe;
        /// <summary>
        /// 用户是否关注公众账号，仅在公众账号类型支付有效，取值范围：Y或N;Y-关注;N-未关注
        /// </summary>
        public string is_subscribe;
        /// <summary>
        /// 交易类型：MICROPAY 刷卡支付, NATIVE 扫码支付, JSAPI 公众号支付, APP APP支付
        /// </summary>
		public string trade_type;
        /// <summary>
        /// 银行类型;采用字符串类型的银行标识，银行类型见银行列表
        /// </summary>
		public string bank_type;
        /// <summary>
        /// 订单总金额，单位为分
        /// </summary>
		public string total_fee;
        /// <summary>
        /// 经过优惠券后的应结算金额
        /// </summary>
		public string settlement_total_fee;
        /// <summary>
        /// 符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
		public string fee_type;
        /// <summary>
        /// 现金支付金额订单现金支付金额
        /// </summary>
		public string cash_fee;
        /// <summary>
        /// 货币类型，符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
		public string cash_fee_type;
        /// <summary>
        /// 代金卷金额
        /// </summary>
		public string coupon_fee;
        /// <summary>
        /// 代金券使用数量
        /// </summary>
		public string coupon_count;
        /// <summary>
        /// 集合解析出代金券ID
        /// </summary>
        public List<object> coupon_id_dic;
        /// <summary>
        /// 集合解析出单个代金券支付金额
        /// </summary>
        public List<object> coupon_fee_dic;
        /// <summary>
        /// 微信支付订单号
        /// </summary>
		public string transaction_id;
        /// <summary>
        /// 商户系统的订单号，与请求一致
        /// </summary>
		public string out_trade_no;
        /// <summary>
        /// 商家数据包，原样返回
        /// </summary>
		public string attach;
        /// <summary>
        /// 支付完成时间，格式为yyyyMMddHHmmss，如2009年12月27日9点10分10秒表示为20091227091010。时区为GMT+8 beijing
        /// </summary>
		public string time_end;
    }
}
