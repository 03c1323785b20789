/*
 * Carries the per-order fields of an Alipay payment request: callback and return addresses, order
 * number and subject, buyer details, amounts and quantity, and optional anti-phishing, client IP
 * and pass-back values. It also holds extension fields for instalment, risk-content and signing
 * use. Each property is a direct get/set over its field, with no validation, encoding or default
 * applied. An unset string is therefore null, an unset amount or quantity is 0, and an unset
 * timeout is TimeSpan.Zero.
 */
namespace PaymentLib.Ali
{
    public class AliPayInfo
    {
        private string _notify_url;
        private string _return_url;
        private string _error_notify_url;
        private string _out_trade_no; //商户网站订单系统中唯一订单号。
        private string _subject;//商品名称。
        /// <summary>
        /// This class assigns no value, so the field is null until a caller sets it, whatever
        /// default the note mentions.
        /// </summary>
        private string _payment_type;//支付类型。默认值为：1（商品购买）。不能空
        private string _buyer_email;//买家支付宝账号，可以是Email地址或手机号码（可空）。
        private string _buyer_id;//买家支付宝账号，可以是Email地址或手机号码（可空）。
        private string _buyer_account_name;//买家支付宝账号名（可空）。
        /// <summary>
        /// Amounts use decimal, so cent values such as 0.01 are held exactly. Turning them into
        /// text is left to the code that sends them.
        /// </summary>
        private decimal _price;//商品的标价。
        private decimal _total_fee;//总金额。该笔订单需要支付的总金额。不能空
        /// <summary>
        /// Quantity is a double, unlike the decimal amounts, so it can hold fractions. No default
        /// of 1 is set here, and an unset quantity reads as 0.
        /// </summary>
        private double _quantity;//购买数量。默认值为：1，不能空
        private string _body;//对交易或商品的描述。(可空）
        private string _show_url;//商品相关网站。(可空）
        /// <summary>
        /// The anti-phishing timestamp and the client IP are plain strings with no format check,
        /// and null and an empty string are kept as distinct values.
        /// </summary>
        private string _anti_phishing_key;//防钓鱼时间戳。调用防钓鱼服务获得的时间戳（可空）
        private string _exter_invoke_ip;//客户端IP。用户在创建交易时，该用户当前所使用机器的IP，如果商户申请后台开通防钓 鱼IP地址检查选项，此字段必填，否则忽略该字段 (可空）
        /// <summary>
        /// The setter stores the text as given. The URL encoding required by the note is not
        /// applied here, so it must happen before the value is assigned or before sending.
        /// </summary>
        private string _extra_common_param;//自定义参数。可存放任何内容，支付宝会在异步通知时将该参数原样返回。(可空）本参数必须进行UrlEncode之后才可以发送给支付宝
        private string _extend_param; //公用回传参数。如果请求时传递了该参数，则返回给商户时会回传该参数。具体传入参数说明参照2.5.11 业务扩展参数(暂时没用)不能空
        /// <summary>
        /// Kept as a TimeSpan instead of the m/h/d text form, so the caller must convert it. For
        /// example, 1.5 hours has TotalMinutes 90, which matches the 90m form in the note.
        /// </summary>
        private System.TimeSpan _it_b_pa; //设置未付款交易的超时时间，一旦超时，该笔交易就会自动被关闭。 取值范围：1m～15d。m-分钟，h-小时，d-天，1c-当天。（c-表示只有当天有效）。该参数数值不接受小数点，如1.5h，可转换为90m。(暂时没用)
        private string _product_type;//商品业务类型。该参数仅对使用了“花呗分期”的用户或者商户签约了“花呗分期”产品时有效，其他情况下传该参数会触发验签失败。取值范围如下：
        // 3C 通用：GENERAL_WITHOUT_INSTALLMENT_PAYMENT 只能使用一次性付款的3C业务
        // 3C 数码：DIGITAL_WITHOUT_INSTALLMENT_PAYMENT 只能使用一次性付款的数码业务
        private string _token;//授权码。该参数只有在服务名（service）等于alipay.security.risk.content.analyze时才有效，用于调用风控内容安全能力，接口将对传入该授权码对应的支付宝账号、交易、产品信息进行内容安全分析。
        /// <summary>
        /// Stored exactly as given; this property does not perform the UTF-8 and URL encoding
        /// described in the note.
        /// </summary>
        private string _item_orders_info;//商品列表详情。该参数为商品列表详情，将传入的值按照UTF-8编码，再进行url编码，得到集合字符串如： [{"classification_id":"1", "goods_num":"1", "price":"100.00",”goods_id":”item_1”,”goods _name”:”商品 _item_I”}, {"classification_id":"3", "goods_num":"2", "price":"200.00", ”goods_id”:”item_2”,”goods_name”:”商品_item_2”}]
        //其中，classification_id:商品的分类标签（二级分类），goods_num:商品的个数（下单数量）price:商品单价（若存在优惠金额，则为优惠后价格）goods_id:商品的编号”goods_name”:商品名称（比如Iphone 7，橄榄球，等具体商品名称）
        private string _sign_id_ext;
        private string _sign_name_ext;
        private string _qr_pay_mode;

        /// <summary>
        /// 二维码扫码方式. 预留参数,暂不开放, 推荐值：4
        /// </summary>
        public string Qr_pay_mode
        {
            get
            {
                return _qr_pay_mode;
            }
            // No check limits the mode to the recommended value, so any string, including null, is
            // kept.
            set
            {
                _qr_pay_mode = value;
            }
        }

        /// <summary>
        /// 签约名称. 签约用户的姓名或名称
        /// </summary>
        public string Sign_name_ext
        {
            get
            {
                return _sign_name_ext;
            }
            set
            {
                _sign_name_ext = value;
            }
        }

        /// <summary>
        /// 签约号. 用于标识用户签约后的ID，由支付宝提供
        /// </summary>
        public string Sign_id_ext
        {
            get
            {
                return _sign_id_ext;
            }
            set
            {
                _sign_id_ext = value;
            }
        }

        /// <summary>
        /// 商品列表详情.
        /// </summary>
        public string Item_orders_info
        {
            get
            {
                return _item_orders_info;
            }
            set
            {
                _item_orders_info = value;
            }
        }

        /// <summary>
        /// 授权码.
        /// </summary>
        public string Token
        {
            // Returned as stored whatever the service is, since this class does not see the
            // service name held in AliBaseInfo.
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }

        /// <summary>
        /// 商品业务类型
        /// </summary>
        public string Product_type
        {
            get
            {
                return _product_type;
            }
            set
            {
                _product_type = value;
            }
        }

        /// <summary>
        /// 未付款交易的超时时间.
        /// </summary>
        public System.TimeSpan It_b_pa
        {
            // Returns TimeSpan.Zero when never set, because TimeSpan is a value type.
            get
            {
                return _it_b_pa;
            }
            set
            {
                _it_b_pa = value;
            }
        }

        /// <summary>
        /// 公用回传参数.
        /// </summary>
        public string Extend_param
        {
            get
            {
                return _extend_param;
            }
            set
            {
                _extend_param = value;
            }
        }

        /// <summary>
        /// 自定义参数.
        /// </summary>
        public string Extra_common_param
        {
            get
            {
                return _extra_common_param;
            }
            set
            {
                _extra_common_param = value;
            }
        }

        /// <summary>
        /// 客户端IP.
        /// </summary>
        public string Exter_invoke_ip
        {
            get
            {
                return _exter_invoke_ip;
            }
            set
            {
                _exter_invoke_ip = value;
            }
        }

        /// <summary>
        /// 防钓鱼时间戳.
        /// </summary>
        public string Anti_phishing_key
        {
            get
            {
                return _anti_phishing_key;
            }
            set
            {
                _anti_phishing_key = value;
            }
        }

        /// <summary>
        /// 商品相关网站
        /// </summary>
        public string Show_url
        {
            get
            {
                return _show_url;
            }
            set
            {
                _show_url = value;
            }
        }

        /// <summary>
        /// 对交易或商品的描述.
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
        /// 购买数量.
        /// </summary>
        public double Quantity
        {
            get
            {
                return _quantity;
            }
            // Zero and negative quantities are accepted unchanged.
            set
            {
                _quantity = value;
            }
        }

        /// <summary>
        /// 总金额.
        /// </summary>
        public decimal Total_fee
        {
            get
            {
                return _total_fee;
            }
            // Total_fee is independent of Price and Quantity. Setting one never updates the
            // others, so callers must keep them consistent themselves.
            set
            {
                _total_fee = value;
            }
        }

        /// <summary>
        /// 商品的标价.
        /// </summary>
        public decimal Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        /// <summary>
        /// 买家支付宝账号名.
        /// </summary>
        public string Buyer_account_name
        {
            get
            {
                return _buyer_account_name;
            }
            set
            {
                _buyer_account_name = value;
            }
        }

        /// <summary>
        /// 买家支付宝账号ID.
        /// </summary>
        public string Buyer_id
        {
            get
            {
                return _buyer_id;
            }
            set
            {
                _buyer_id = value;
            }
        }

        /// <summary>
        /// 买家支付宝账号.
        /// </summary>
        public string Buyer_email
        {
            get
            {
                return _buyer_email;
            }
            // Buyer_email, Buyer_id and Buyer_account_name are separate fields with no precedence
            // between them here; any mix of them may be set or left null.
            set
            {
                _buyer_email = value;
            }
        }

        /// <summary>
        /// 支付类型.
        /// </summary>
        public string Payment_type
        {
            get
            {
                return _payment_type;
            }
            set
            {
                _payment_type = value;
            }
        }

        /// <summary>
        /// 商品名称.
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
        /// 订单号.
        /// </summary>
        public string Out_trade_no
        {
            get
            {
                return _out_trade_no;
            }
            // The order number is not checked for uniqueness or format; whatever the caller
            // assigns is returned as is.
            set
            {
                _out_trade_no = value;
            }
        }

        /// <summary>
        /// 错误时返回页面地址.
        /// </summary>
        public string Error_notify_url
        {
            get
            {
                return _error_notify_url;
            }
            set
            {
                _error_notify_url = value;
            }
        }

        /// <summary>
        /// 返回刷新地址.
        /// </summary>
        public string Return_url
        {
            get
            {
                return _return_url;
            }
            set
            {
                _return_url = value;
            }
        }

        /// <summary>
        /// 支付宝的服务端通知地址.
        /// </summary>
        public string Notify_url
        {
            get
            {
                return _notify_url;
            }
            // Notify_url, Return_url and Error_notify_url are plain strings, and none is checked
            // to be an absolute URL.
            set
            {
                _notify_url = value;
            }
        }
    } //end AliPayInfo.
} //End namespace.
