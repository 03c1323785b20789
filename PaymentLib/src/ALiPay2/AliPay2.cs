/*
 * Holds plain data for Alipay requests. One class holds merchant-wide connection and signing
 * settings, one holds the fields of a single payment order, and one holds the identifiers used to
 * look up a trade. Every property except Input_charset stores and returns its value unchanged,
 * with no validation, so empty or null values pass through to whatever reads them. Input_charset
 * is lowercased and falls back to the process's default encoding name, so reading it never yields
 * null or empty. The only other preset value is the payment product code.
 */
using System;
using System.Text;

namespace PaymentLib.ALiPay2
{
    /// <summary>
    /// Settings shared by all requests of one merchant: identity, method and version, signing type
    /// and keys, the gateway, query and refund addresses, the notification address and the request
    /// type. Nothing here ties the fields together or checks that the addresses or keys are well
    /// formed.
    /// </summary>
    public class AliBaseInfo
    {
        private string _appid;
        private string _method;
        private string _input_charset;
        private string _sign_type;
        /// <summary>
        /// Both key fields are held as raw strings. No format, encoding or pairing with the other
        /// key is checked when they are set.
        /// </summary>
        private string _PublicKey;
        private string _PrivateKey;
        private string _GateUri;
        private string _SchUri;
        private string _RefundUri;
        private string _notify_url;
        private string _version;
        private string _aliPayRequestType;
        private string trade_type;

        public string Appid
        {
            get
            {
                return _appid;
            }
            set
            {
                _appid = value;
            }
        }
        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }
        /// <summary>
        /// Reading returns a lowercase charset name. If the setter was never called, the field is
        /// still null, so the getter falls back to Encoding.Default.WebName, which depends on the
        /// runtime and the machine.
        /// </summary>
        public string Input_charset
        {
            get
            {
                if (!string.IsNullOrEmpty(_input_charset))
                    return _input_charset.ToLower();
                else
                    return Encoding.Default.WebName;
            }
            set
            {
                // Empty or null input stores the default encoding name instead, so after any
                // assignment the field is non-empty. For example, "UTF-8" is stored as "utf-8".
                if (!string.IsNullOrEmpty(value))
                    _input_charset = value.ToLower();
                else
                    _input_charset = Encoding.Default.WebName;
            }
        }
        public string Sign_type
        {
            get
            {
                return _sign_type;
            }
            set
            {
                _sign_type = value;
            }
        }

        public string PublicKey
        {
            get
            {
                return _PublicKey;
            }
            set
            {
                _PublicKey = value;
            }
        }
        public string PrivateKey
        {
            get
            {
                return _PrivateKey;
            }
            set
            {
                _PrivateKey = value;
            }
        }

        public string SchUri
        {
            get
            {
                return _SchUri;
            }
            set
            {
                _SchUri = value;
            }
        }
        public string RefundUri
        {
            get
            {
                return _RefundUri;
            }
            set
            {
                _RefundUri = value;
            }
        }
        public string GateUri
        {
            get
            {
                return _GateUri;
            }
            set
            {
                _GateUri = value;
            }
        }
        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }
        /// <summary>
        /// 通知地址
        /// </summary>
        public string Notify_url
        {
            get
            {
                return _notify_url;
            }
            set
            {
                _notify_url = value;
            }
        }
        /// <summary>
        /// Kept as a free string; no set of allowed values is checked here.
        /// </summary>
        public string AliPayRequestType
        {
            get
            {
                return _aliPayRequestType;
            }
            set
            {
                _aliPayRequestType = value;
            }
        }

        public string Trade_type
        {
            get
            {
                return trade_type;
            }
            set
            {
                trade_type = value;
            }
        }
    }
    /// <summary>
    /// 支付的请求基本信息
    /// </summary>
    public class AliPayInfo
    {
        private string _body;
        private string _subject;
        private string _out_trade_no;
        /// <summary>
        /// A new instance holds TimeSpan.Zero here, which counts as "unset" like TimeSpan.MinValue.
        /// </summary>
        private TimeSpan _timeout_express;
        /// <summary>
        /// The amount is stored as a decimal with no rounding, sign or range check; a new instance
        /// holds 0.
        /// </summary>
        private decimal _total_amount;
        /// <summary>
        /// This product code is used unless a caller assigns another. Assigning null or empty
        /// replaces it, because the setter does not restore the default.
        /// </summary>
        private string _product_code = "QUICK_MSECURITY_PAY";
        /// <summary>
        /// Kept as a string, so the 0/1 values described on the property are not enforced.
        /// </summary>
        private string _goods_type;
        /// <summary>
        /// Passback, promotion and extension parameters are opaque strings; any encoding they need
        /// is left to the caller.
        /// </summary>
        private string _passback_params;
        private string _promo_params;
        private string _extend_params;
        /// <summary>
        /// The enable and disable channel lists are independent strings. Nothing stops both from
        /// being set or from naming the same channel.
        /// </summary>
        private string _enable_pay_channels;
        private string _disable_pay_channels;
        private string _store_id;
        private string _ext_user_info;

        /// <summary>
        /// 商品描述
        /// </summary>
        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                _body = value;
            }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
            }
        }

        /// <summary>
        /// 商户订单号 保证唯一性
        /// </summary>
        public string Out_trade_no
        {
            get
            {
                return _out_trade_no;
            }
            set
            {
                _out_trade_no = value;
            }
        }

        /// <summary>
        /// 会话级TTL
        /// </summary>
        public TimeSpan Timeout_express
        {
            // Stored as a TimeSpan without conversion; turning it into a request value such as
            // minutes is up to the code that reads it.
            get
            {
                return _timeout_express;
            }
            set
            {
                _timeout_express = value;
            }
        }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal Total_amount
        {
            get
            {
                return _total_amount;
            }
            set
            {
                _total_amount = value;
            }
        }
        /// <summary>
        /// 产品码
        /// </summary>
        public string Product_code
        {
            get
            {
                return _product_code;
            }
            set
            {
                _product_code = value;
            }
        }
        /// <summary>
        /// 商品类型 0执行实物 1执行虚拟类商品
        /// </summary>
        public string Goods_type
        {
            get
            {
                return _goods_type;
            }
            set
            {
                _goods_type = value;
            }
        }
        /// <summary>
        /// 公共回传参数
        /// </summary>
        public string Passback_params
        {
            get
            {
                return _passback_params;
            }
            set
            {
                _passback_params = value;
            }
        }
        /// <summary>
        /// 优惠参数
        /// </summary>
        public string Promo_params
        {
            get
            {
                return _promo_params;
            }
            set
            {
                _promo_params = value;
            }
        }
        /// <summary>
        /// 业务扩展参数
        /// </summary>
        public string Extend_params
        {
            get
            {
                return _extend_params;
            }
            set
            {
                _extend_params = value;
            }
        }
        /// <summary>
        /// 可用支付渠道 
        /// </summary>
        public string Enable_pay_channels
        {
            get
            {
                return _enable_pay_channels;
            }
            set
            {
                _enable_pay_channels = value;
            }
        }

        /// <summary>
        /// 禁用支付渠道
        /// </summary>
        public string Disable_pay_channels
        {
            get
            {
                return _disable_pay_channels;
            }
            set
            {
                _disable_pay_channels = value;
            }
        }
        /// <summary>
        /// 商户门店编号
        /// </summary>
        public string Store_id
        {
            get
            {
                return _store_id;
            }
            set
            {
                _store_id = value;
            }
        }
        /// <summary>
        /// 外部指定买家
        /// </summary>
        public string Ext_user_info
        {
            get
            {
                return _ext_user_info;
            }
            set
            {
                _ext_user_info = value;
            }
        }
    }
    /// <summary>
    /// 查询表单
    /// </summary>
    public class AliSchInfo
    {
        /// <summary>
        /// Either identifier may be set. Nothing here requires one of them or checks that both
        /// refer to the same trade.
        /// </summary>
        private string _out_trade_no;
        private string _trade_no;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Out_trade_no
        {
            get
            {
                return _out_trade_no;
            }
            set
            {
                _out_trade_no = value;
            }
        }
        /// <summary>
        /// 支付宝交易号
        /// </summary>
        public string Trade_no
        {
            get
            {
                return _trade_no;
            }
            set
            {
                _trade_no = value;
            }
        }
    }
}
