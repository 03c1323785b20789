using System.Xml.Serialization;
using System.Collections.Generic;
/// <summary>
/// 被扫支付提交反馈类
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// Maps the order query reply under root "xml". Fields below the trade_state note are only
    /// present when the call and trade succeed, so a caller must check return_code, then
    /// result_code, then trade_state before trusting them. Any absent element stays null. The
    /// coupon lists are not filled by element-name matching and depend on separate handling.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_SchResult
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

        //<!-- 以下字段在return_code 、result_code、trade_state都为SUCCESS时有返回（如非空串）-->
        /// <summary>
        /// 微信分配的子商户公众账号ID;服务商模式下才返回
        /// </summary>
        public string sub_appid;
        /// <summary>
        /// 微信支付分配的子商户号;服务商模式下才返回
        /// </summary>
        public string sub_mch_id;
        /// <summary>
        /// 微信支付分配的终端设备号
        /// </summary>
        public string device_info;
        /// <summary>
        /// SUCCESS—支付成功;REFUND—转入退款;NOTPAY—未支付;CLOSED—已关闭;REVOKED—已撤销（刷卡支付）;USERPAYING--用户支付中;PAYERROR--支付失败
        /// </summary>
        public string trade_state;
        /// <summary>
        /// 用户在商户appid下的唯一标识
        /// </summary>
        public string openid;
        /// <summary>
        /// 用户在子商户appid下的唯一标识
        /// </summary>
        public string sub_openid;
        /// <summary>
        /// 用户是否关注公众账号
        /// </summary>
        public string is_subscribe;
        /// <summary>
        /// 用户是否关注子商户公众账号
        /// </summary>
        public string sub_is_subscribe;
        /// <summary>
        /// 交易类型:支付类型:MICROPAY(刷卡支付)、NATIVE(扫码支付)、JSAPI(公众号支付)、APP(APP支付)
        /// </summary>
        public string trade_type;
        /// <summary>
        /// 银行类型，采用字符串类型的银行标识
        /// </summary>
        public string bank_type;
        /// <summary>
        /// 订单总金额
        /// </summary>
        public string total_fee;
        /// <summary>
        /// 符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
        public string fee_type;
        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string cash_fee;

        /// <summary>
        /// 货币类型，符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
        public string cash_fee_type;
        /// <summary>
        /// “代金券”金额 ,”代金券”是指* 粉丝在使用支付时，可以使用的商户* 经营的卡券类型;* 整型数字，如果cash_fee和订单金额* total_fee不一致* 则代表粉丝使用了优惠券。
        /// </summary>
        public string coupon_fee;
        /// <summary>
        /// “代金券”使用数量
        /// </summary>
        public string coupon_count;
        /// <summary>
        /// 转换成list字符串，如有多个，解析后，此字符相同字段名合并成一个list
        /// </summary>
        public List<object> coupon_id_dic;
        /// <summary>
        /// 转换成list字符串，如有多个，解析后，此字符相同字段名合并成一个list
        /// </summary>
        public List<object> coupon_fee_dic;
        /// <summary>
        /// 微信支付订单号
        /// </summary>
		public string transaction_id;
        /// <summary>
        /// 商户电商返回的交易号（商户订单号）
        /// </summary>
		public string out_trade_no;
        /// <summary>
        /// 商家数据包，原样返回
        /// </summary>
		public string attach;

        /// <summary>
        /// Holds the same yyyyMMddHHmmss string as in the payment notice, kept as text with no time
        /// zone attached; parsing it as local time assumes the server shares the notice's time
        /// zone.
        /// </summary>
        public string time_end;
        /// <summary>
        /// 支付状态描述，对应支付结果trade_state的取值 
        /// </summary>
        public string trade_state_desc;          
    }
}
