using System;
using System.Globalization;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// Maps a property to its wire parameter name and says whether an empty value is allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    internal class ParamModelAttribute : Attribute
    {
        public string ParamName { get; set; }
        public bool IsCanBeEmpty { get; set; }
    }


    /// <summary>
    /// The fields of the card payment request. Fixed protocol values are read-only properties.
    /// </summary>
    public class CCB2SubmitInfo
    {
        /// <summary>
        /// 版本号 固定值 1.0.4 String 1.0.4
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.4"; } }

        /// <summary>
        /// 字符集 固定值 UTF-8
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        /// 签名方式,MD5/RSA String MD5
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// 支付方式: B2C-信用卡 String B2C
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = false)]
        public string PayType { get { return "B2C"; } }

        /// <summary>
        /// 交易类型: 01-消费 String 01
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "01"; } }

        /// <summary>
        /// 商户号 registerId 值
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 后台通知地址
        /// </summary>
        [ParamModel(ParamName = "backEndUrl", IsCanBeEmpty = true)]
        public string BackEndUrl { get; set; }

        /// <summary>
        /// 前台跳转地址 
        /// </summary>
        [ParamModel(ParamName = "frontEndUrl", IsCanBeEmpty = true)]
        public string FrontEndUrl { get; set; }

        /// <summary>
        /// 商户订单时间(支付日期)
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get { return DateTime.Now.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo); } }

        /// <summary>
        /// 商户订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 商户订单金额 以分为单位
        /// </summary>
        [ParamModel(ParamName = "orderAmount", IsCanBeEmpty = false)]
        public string OrderAmount { get; set; }

        /// <summary>
        /// 商户订单币种 固定值 156-人民币
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get { return "156"; } }

        /// <summary>
        /// 默认银行编号 建行银行编号: 105
        /// </summary>
        [ParamModel(ParamName = "defaultBankNumber", IsCanBeEmpty = false)]
        public string DefaultBankNumber { get; set; }

        /// <summary>
        /// 客户端 IP 
        /// </summary>
        [ParamModel(ParamName = "customerIp", IsCanBeEmpty = false)]
        public string CustomerIP
        {
            // Needs a live HttpContext, and throws outside a request because Current is null. Any
            // unparseable address falls back to loopback.
            get
            {
                string RealUserIpPlace = System.Web.HttpContext.Current.Request.UserHostAddress.ToUpper();
                try
                {
                    // The IPv6 loopback is mapped to its IPv4 form.
                    if (RealUserIpPlace.Equals("::1"))
                        return "127.0.0.1";
                    System.Net.IPAddress IP = null;
                    if (System.Net.IPAddress.TryParse(RealUserIpPlace, out IP))
                        return IP.ToString();
                    else
                        return "127.0.0.1";
                }
                catch (Exception ex)
                {
                    return "127.0.0.1";
                }
            }
        }

        /// <summary>
        /// 商户保留域 1 全小写、数字和 -_  组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 商户保留域 2 全小写、数字和 -_  组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved2", IsCanBeEmpty = true)]
        public string MerReserved2 { get; set; }

        /// <summary>
        /// 商户保留域 3 全小写、数字和 -_  组合，最大长度 64 位
        /// </summary>
        [ParamModel(ParamName = "merReserved3", IsCanBeEmpty = true)]
        public string MerReserved3 { get; set; }

        /// <summary>
        /// 商户 IP 地址  
        /// </summary>
        [ParamModel(ParamName = "merSiteIP", IsCanBeEmpty = true)]
        public string MerSiteIP { get; set; }

        /// <summary>
        /// 支付方式 手机&amp;邮箱支付 BNKLST
        /// </summary>
        [ParamModel(ParamName = "gateWay", IsCanBeEmpty = true)]
        public string GateWay { get; set; }

        /// <summary>
        /// 终端类型： 00-PC 终端，01 手持设备  
        /// </summary>
        [ParamModel(ParamName = "terType", IsCanBeEmpty = true)]
        public string TerType { get { return "00"; } }

        /// <summary>
        /// 代理商手续费 以分为单位    ，0&lt;代理商手续费 &lt; 商户订单金额。
        /// </summary>
        [ParamModel(ParamName = "agentAmount", IsCanBeEmpty = true)]
        public string AgentAmount { get; set; }
    }


}
