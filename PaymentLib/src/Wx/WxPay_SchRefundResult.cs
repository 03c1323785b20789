using System.Xml.Serialization;
using System.Collections.Generic;
/// <summary>
/// 退款查询返回参数
/// </summary>
namespace PaymentLib.Wx
{
    /// <summary>
    /// Maps the refund query reply under root "xml". Fields ending in _n stand for indexed elements
    /// such as refund_id_0 and refund_id_1. XmlSerializer matches names exactly, so an element
    /// named refund_id_0 does not land in refund_id_n. These fields and the two lists are therefore
    /// null unless other code copies the indexed values in. With refund_count "2", indices 0 and 1
    /// would both need handling, and a single field can hold only one of them.
    /// </summary>
    [XmlRoot("xml", IsNullable = false)]
    public class WxPay_SchRefundResult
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
        public string sub_appid; // 服务商模式下才返回
        /// <summary>
        /// 微信支付分配的子商户号
        /// </summary>
        public string sub_mch_id; // 服务商模式下才返回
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
        /// 订单总金额，单位为分,可以做部分退款
        /// </summary>
        public string total_fee;
        /// <summary>
        /// 符合ISO 4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
        public string fee_type;
        /// <summary>
        /// 现金支付金额,单位为分,可以做部分退款
        /// </summary>
        public string cash_fee;
        /// <summary>
        /// 退款总笔数
        /// </summary>
        public string refund_count;
        /// <summary>
        /// 商户系统内部的退款单号
        /// </summary>
        public string out_refund_no_n;

        //<!-- 一个refund_count 对应1个refund_id_$n, refund_id_$n为下标，从0开始的数字 -->
        /// <summary>
        /// 微信退款单号
        /// </summary>
        public string refund_id_n;
        /// <summary>
        /// 退款金额,
        /// </summary>
        public string refund_fee_n;
        /// <summary>
        /// 退款总金额
        /// </summary>
        public string refund_fee;
        /// <summary>
        /// 退款渠道类型：ORIGINAL—原路退款 / BALANCE—退回到余额  注意：IOS8 / Android5 / WEB2 / 小程序2 等退款只支持原路退款，即refund_fee_$n=ORIGINAL;旧的退款不支持余额退款，指定余额退款会退款失败
        /// </summary>
        public string refund_channel_n; // 可取值有：ORIGINAL—原路退款,BALANCE—退回到余额;注意：IOS8 / Android5 / WEB2 / 小程序2 等退款只支持原路退款，即refund_fee_$n=ORIGINAL;旧的退款不支持余额退款，指定余额退款会退款失败

        /// <summary>
        /// 退款状态 SUCCESS—退款成功;FAIL—退款失败;PROCESSING—退款处理中;CHANGE—退款异常，退款到银行发现用户的卡作废或者冻结了，导致原路退款银行卡失败，可前往商户平台（pay.weixin.qq.com）-交易中心，手动处理此笔退款$n
        /// </summary>
        public string refund_status_n; 
        /// <summary>
        /// 代金券退款金额<=退款金额，退款金额-代金券退款金额为现金，注意:部分退款不会有此参数
        /// </summary>
        public string coupon_refund_fee_n;
        /// <summary>
        /// 退款代金券使用数量,$n为下标,从0开始编号
        /// </summary>
        public string coupon_refund_count_n;
        /// <summary>
        /// 退款资金来源REFUND_SOURCE_RECHARGE_FUNDS--可用余额退款/基本账户  REFUND_SOURCE_UNSETTLED_FUNDS---未结算资金退款  （空则为正常情况）
        /// </summary>
        public string refund_account_n;
        /// <summary>
        /// 退款入账账户：
        /// 取当前退款单的退款入账方
        /// 1）退回银行卡：
        ///    {银行名称}{卡类型}{卡尾号}
        /// 2）退回支付用户零钱:
        ///    支付用户零钱
        /// 3）退还商户:
        ///    商户基本账户
        ///    商户结算银行账户
        /// 4）退回支付用户零钱通:
        ///    支付用户零钱通
        /// </summary>
        public string refund_recv_accout_n;

        /// <summary>
        /// 退款成功时间格式为yyyyMMddHHmmss，如2009年12月27日9点10分10秒表示为20091227091010
        /// </summary>
        public string refund_success_time_n;

        /// <summary>
        /// 转换成list字符串，如有多个，解析后，此字符相同字段名合并成一个list
        /// </summary>
        public List<object> coupon_refund_id_n_dic;
        /// <summary>
        /// 转换成list字符串，如有多个，解析后，此字符相同字段名合并成一个list
        /// </summary>
        public List<object> coupon_refund_fee_n_dic;
    }
}
