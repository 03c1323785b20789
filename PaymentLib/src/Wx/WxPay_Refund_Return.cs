using System.Xml.Serialization;
using System.Collections.Generic;
/// <summary>
/// 申请退款返回参数  
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// Maps the refund reply under root "xml". Money fields are strings in fen. cash_refund_fee
    /// plus coupon_refund_fee should equal refund_fee; for example, 1000 refunded with 200 in
    /// coupons leaves 800 cash. coupon_refund_fee is absent on partial refunds, so a null must be
    /// treated as zero, not as an error.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_Refund_Return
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
        public string sub_appid; // <!-- 服务商模式下才返回 -->
        /// <summary>
        /// 微信支付分配的子商户号
        /// </summary>
        public string sub_mch_id; // <!-- 服务商模式下才返回 -->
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
        /// 微信支付订单号
        /// </summary>
        public string transaction_id;
        /// <summary>
        /// 商户系统的订单号，与请求一致
        /// </summary>
        public string out_trade_no;
        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string out_refund_no;
        /// <summary>
        /// 微信退款单号
        /// </summary>
        public string refund_id;
        /// <summary>
        /// 退款渠道 ORIGINAL—原路退款 BALANCE—退回到余额
        /// </summary>
        public string refund_channel;
        /// <summary>
        /// 退款总金额,单位为分,可以做部分退款
        /// </summary>
        public string refund_fee;
        /// <summary>
        /// “代金券”退款金额<=退款金额，退款金额-“代金券”退款金额为现金，注意：部分退款不会有此参数
        /// </summary>
        public string coupon_refund_fee;
        /// <summary>
        /// 订单金额
        /// </summary>
        public string total_fee;
        /// <summary>
        /// 退款代金券使用数量
        /// </summary>
        public string coupon_refund_count;
        /// <summary>
        /// 现金退款金额
        /// </summary>
        public string cash_refund_fee;
        /// <summary>
        /// 订单现金支付金额
        /// </summary>
        public string cash_fee;
        /// <summary>
        /// 应结退款金额
        /// </summary>
        public string settlement_refund_fee;
        /// <summary>
        /// 经过优惠券后的应结算金额
        /// </summary>
        public string settlement_total_fee;
        /// <summary>
        /// 符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
        public string fee_type;

        /// <summary>
        /// Each coupon list has no matching XML element, so it stays null unless the indexed coupon
        /// entries are gathered by other code. The count in coupon_refund_count gives how many
        /// entries to expect.
        /// </summary>
        public string cash_fee_type;

        //若有多个优惠券：
        /// <summary>
        /// 根据有几个退款优惠券，返回几个
        /// </summary>
        public List<object> coupon_type_dic;
        /// <summary>
        /// 根据有几个退款优惠券，返回几个
        /// </summary>
        public List<object> coupon_refund_fee_dic;
        /// <summary>
        /// 根据有几个退款优惠券，返回几个
        /// </summary>
        public List<object> coupon_refund_id_dic;
    }
}
