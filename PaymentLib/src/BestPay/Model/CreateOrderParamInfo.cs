// 功能说明: 支付下订单(实体类).
using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// Every member is an unchecked auto-property, so the required marks in the summaries are
    /// enforced nowhere in this class.
    /// </summary>
    [Serializable]
    public class CreateOrderParamInfo
    {
        /// <summary>
        /// 商户编号(必填)
        /// </summary>
        public string MERCHANTID
        {
            get;
            set;
        }

        /// <summary>
        /// 子商户编号(必填)
        /// </summary>
        public string SUBMERCHANTID
        {
            get;
            set;
        }

        /// <summary>
        /// 商户订单号(订单请求方流水号 ) 必填
        /// </summary>
        public string ORDERSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 订单请求交易流水号(24小时保持唯一,必填)
        /// </summary>
        public string ORDERREQTRANSEQ
        {
            // Nothing here generates or checks this value. The caller must keep it unique over 24
            // hours.
            get;
            set;
        }

        /// <summary>
        /// 订单请求交易时间 必填
        /// </summary>
        public string ORDERREQTIME
        {
            get;
            set;
        }

        /// <summary>
        /// 交易代码(必填)
        /// </summary>
        public string TRANSCODE
        {
            get;
            set;
        }


        /// <summary>
        /// 订单金额 必填
        /// </summary>
        public string ORDERAMT
        {
            // Held as text, so the caller fixes its exact format. No numeric check happens here.
            get;
            set;
        }

        /// <summary>
        /// 订单币种 必填
        /// </summary>
        public string ORDERCCY
        {
            get;
            set;
        }

        /// <summary>
        /// 交易类型(必填)
        /// paymentbycompany开通了对公转账时可以传入2（网银Web版支付）
        /// </summary>
        public string SERVICECODE
        {
            get;
            set;
        }

        /// <summary>
        /// 商户商品号 必填
        /// </summary>
        public string PRODUCTID
        {
            get;
            set;
        }

        /// <summary>
        /// 商品名称 必填
        /// </summary>
        public string PRODUCTDESC
        {
            get;
            set;
        }

        /// <summary>
        /// 会员登录账号（必填）
        /// </summary>
        public string LOGINNO
        {
            get;
            set;
        }

        /// <summary>
        /// 商户所在省份(必填)
        /// </summary>
        public string PROVINCECODE
        {
            get;
            set;
        }

        /// <summary>
        /// 商户所在城市(必填)
        /// </summary>
        public string CITYCODE
        {
            get;
            set;
        }

        /// <summary>
        /// 分账信息 可空
        /// </summary>
        public string DIVDETAILS
        {
            get;
            set;
        }

        /// <summary>
        /// 签名类型(必填,必须为1或3)
        /// </summary>
        public string ENCODETYPE
        {
            // Only 1 or 3 are valid per the summary, but any other string is stored without
            // complaint.
            get;
            set;
        }

        /// <summary>
        /// MAC
        /// </summary>
        public string MAC
        {
            // A MAC is computed from other request values, so set it only after they are final;
            // changing a field afterwards leaves it stale.
            get;
            set;
        }

        /// <summary>
        /// 会话密钥
        /// </summary>
        public string SESSIONKEY
        {
            get;
            set;
        }

        /// <summary>
        /// 密文
        /// </summary>
        public string ENCODE
        {
            get;
            set;
        }

        /// <summary>
        /// 附加信息
        /// </summary>
        public string ATTACH
        {
            get;
            set;
        }

        /// <summary>
        /// 请求系统方式
        /// </summary>
        public string REQUESTSYSTEM
        {
            get;
            set;
        }

        /// <summary>
        /// 风控限制条件
        /// </summary>
        public string RISKCONTROLINFO
        {
            // This property is a string, not the RISKCONTROLINFO class of the same name below. An
            // instance of that class has to be turned into text before it can be stored here.
            get;
            set;
        }

        /// <summary>
        /// 商户号
        /// </summary>
        public string MCHNT_BR_CODE
        {
            get;
            set;
        }

    }//End Class


    /// <summary>
    /// Every member is a string, goods_count included, and none is required or checked by this
    /// class.
    /// </summary>
    public class RISKCONTROLINFO
    {
        /// <summary>
        /// 标识（手机APP下单，微信公众号下单）1 print网页H5 2 (1,2)
        /// </summary>
        public string service_identify
        {
            get;
            set;
        }

        public string subject
        {
            get;
            set;
        }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string product_type
        {
            get;
            set;
        }
        public string boby
        {
            get;
            set;
        }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string goods_count
        {
            get;
            set;
        }

        /// <summary>
        /// 商品网址（传给银行）
        /// </summary>
        public string show_url
        {
            get;
            set;
        }

        /// <summary>
        /// 物流公司类型
        /// </summary>
        public string comm_type
        {
            get;
            set;
        }

        /// <summary>
        /// 物流公司名称
        /// </summary>
        public string comm_name
        {
            get;
            set;
        }

        /// <summary>
        /// 物流方式
        /// </summary>
        public string shipping_way
        {
            get;
            set;
        }

        /// <summary>
        /// 配送地区
        /// </summary>
        public string shipping_area
        {
            get;
            set;
        }

        /// <summary>
        /// 配送市
        /// </summary>
        public string shipping_city
        {
            get;
            set;
        }

        /// <summary>
        /// 配送地址
        /// </summary>
        public string shipping_address
        {
            get;
            set;
        }

        /// <summary>
        /// 收货人名称
        /// </summary>
        public string shipping_name
        {
            get;
            set;
        }

        /// <summary>
        /// 收货人电话
        /// </summary>
        public string shipping_phone
        {
            get;
            set;
        }

    }
}
