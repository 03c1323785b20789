/*
 * Holds the merchant-level settings shared by Alipay requests: partner and seller identity,
 * service name, signing fields, charset, payment method, login and check flags, gateway, query and
 * refund addresses, and whether the request goes by post or get. Each member is a plain get/set
 * pair over a private field except Input_charset. Input_charset lower-cases what it is given and
 * falls back to the runtime's default encoding name when the value is null or empty. No member
 * validates its value or links to another, so callers fill in the fields they need before using
 * the object.
 */
using System.Text;
using System;

namespace PaymentLib.Ali
{
    public class AliBaseInfo
    {
        /// <summary>
        /// Backing fields start as null, and apart from the charset nothing replaces a missing
        /// value.
        /// </summary>
        private string _service;
        private string _partner;
        private string _input_charset;
        private string _sign_type;
        private string _sign;
        private string _seller_email;
        private string _seller_id;
        private string _seller_account_name;
        private string _paymethod;
        private string _need_ctu_check;
        private string _default_login;

        /// <summary>
        /// Endpoint addresses are kept as raw strings, with no URI parsing or trailing-slash
        /// handling.
        /// </summary>
        private string _GateUri;
        private string _SchUri;

        private string _RefundUri;

        /// <summary>
        /// Free text: the class neither limits it to post or get nor changes its case.
        /// </summary>
        private string _aliPayRequestType;

        public string SchUri { get { return _SchUri; } set { _SchUri = value; } }

        public string RefundUri { get { return _RefundUri; } set { _RefundUri = value; } }

        public string GateUri { get { return _GateUri; } set { _GateUri = value; } }

        public string Default_login
        {
            get
            {
                return _default_login;
            }
            set
            {
                _default_login = value;
            }
        }

        /// <summary>
        /// 二次校验设置.
        /// </summary>
        public string Need_ctu_check
        {
            get
            {
                return _need_ctu_check;
            }
            set
            {
                _need_ctu_check = value;
            }
        }

        /// <summary>
        /// 支付方式.
        /// </summary>
        public string Paymethod
        {
            get
            {
                return _paymethod;
            }
            set
            {
                _paymethod = value;
            }
        }

        /// <summary>
        /// 卖家真实姓名.
        /// </summary>
        public string Seller_account_name
        {
            get
            {
                return _seller_account_name;
            }
            set
            {
                _seller_account_name = value;
            }
        }

        /// <summary>
        /// 卖家支付宝账户号.
        /// </summary>
        public string Seller_id
        {
            get
            {
                return _seller_id;
            }
            set
            {
                _seller_id = value;
            }
        }

        /// <summary>
        /// 卖家归属邮箱账号. 可选择使用支付宝提供的卖家支付宝账号或商户自己的邮箱.
        /// </summary>
        public string Seller_email
        {
            get
            {
                return _seller_email;
            }
            set
            {
                _seller_email = value;
            }
        }

        /// <summary>
        /// 加密后的密文.
        /// </summary>
        public string Sign
        {
            get
            {
                return _sign;
            }
            set
            {
                _sign = value;
            }
        }

        /// <summary>
        /// 加密算法.
        /// </summary>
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

        /// <summary>
        /// 页面编码. 默认是系统当前编码
        /// </summary>
        public string Input_charset
        {
            get
            {
                // The getter lower-cases as well as the setter, so callers see names such as utf-8
                // and never UTF-8.
                if (!string.IsNullOrEmpty(_input_charset))
                {
                    return _input_charset.ToLower();
                }
                else
                {
                    // With nothing set, the name comes from Encoding.Default, so it depends on the
                    // runtime and machine; on .NET Core, for example, it is utf-8.
                    return System.Text.Encoding.Default.WebName;
                }
            }
            set
            {
                // Null or empty input does not clear the field. It stores the default encoding's
                // name instead, so from then on the stored value is never empty.
                if (!string.IsNullOrEmpty(value))
                {
                    _input_charset = value.ToLower();
                }
                else
                {
                    _input_charset = System.Text.Encoding.Default.WebName;
                }
            }
        }

        /// <summary>
        /// 合作身份伙伴(PID).
        /// </summary>
        public string Partner
        {
            get
            {
                return _partner;
            }
            set
            {
                _partner = value;
            }
        }

        /// <summary>
        /// 服务类型.
        /// </summary>
        public string Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
            }
        }

        /// <summary>
        /// 支付请求方式 post 或 get
        /// </summary>
        public string AliPayRequestType { get { return _aliPayRequestType; } set { _aliPayRequestType = value; } }
    } //end AliBaseInfo.
}
