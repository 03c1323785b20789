using System;
using System.Collections.Generic;

namespace PaymentLib
{
    /// <summary>
    /// 支付接口的商户参数(PayLib使用)；同名的付款方式参数按属性名赋值
    /// </summary>
    public class PayBaseInfo
    {
        /// <summary>
        /// 银行类型
        /// </summary>
        public BankType BankType { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string MerId { get; set; }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public string Sign { get; set; }
        /// <summary>
        /// 前台返回地址
        /// </summary>
        public string FrontEndUrl { get; set; }
        /// <summary>
        /// 后台通知地址
        /// </summary>
        public string BackEndUrl { get; set; }
        /// <summary>
        /// 下单地址
        /// </summary>
        public string FrontPayUri { get; set; }
        /// <summary>
        /// 查询地址
        /// </summary>
        public string SchUri { get; set; }
        /// <summary>
        /// 退款地址
        /// </summary>
        public string RefoundUri { get; set; }
        /// <summary>
        /// 关单地址
        /// </summary>
        public string CloseOrderUri { get; set; }
        /// <summary>
        /// 退款查询地址
        /// </summary>
        public string SchRefundUri { get; set; }
        /// <summary>
        /// 支付接口特有参数(如Appid、Trade_type)
        /// </summary>
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    /// <summary>
    /// 支付信息
    /// </summary>
    public class PayInfo
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber { get; set; }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Je { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currency { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime OrderTime { get; set; }
        /// <summary>
        /// 超时时长
        /// </summary>
        public TimeSpan TimeOut { get; set; }
        /// <summary>
        /// 客户端IP
        /// </summary>
        public string Ip { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string SpName { get; set; }
    }

    /// <summary>
    /// 二维码(预支付)下单信息
    /// </summary>
    public class EwmInfo
    {
        /// <summary>
        /// 下单参数(如Body、Nonce_str、Out_trade_no、Total_fee)
        /// </summary>
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    /// <summary>
    /// 支付查询信息
    /// </summary>
    public class SchInfo
    {
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderNumber { get; set; }
        /// <summary>
        /// 银行流水号
        /// </summary>
        public string Qid { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime OrderTime { get; set; }
    }
}
