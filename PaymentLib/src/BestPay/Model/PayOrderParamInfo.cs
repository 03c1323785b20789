// 功能说明: 同步支付(实体类-网关支付).
using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// Parameters for a gateway payment. All values are strings, amounts and times included, and
    /// nothing is validated here.
    /// </summary>
    [Serializable]
    public class PayOrderParamInfo
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        public string SERVICE
        {
            get;
            set;
        }

        /// <summary>
        /// 商户编号
        /// </summary>
        public string MERCHANTID
        {
            get;
            set;
        }

        /// <summary>
        /// 商户登录密码
        /// </summary>
        public string MERCHANTPWD
        {
            get;
            set;
        }
        /// <summary>
        /// 子商户编号
        /// </summary>
        public string SUBMERCHANTID
        {
            get;
            set;
        }

        /// <summary>
        /// 结果通知地址
        /// </summary>
        public string BEFOREMERCHANTURL
        {
            get;
            set;
        }

        /// <summary>
        /// 消费者地址
        /// </summary>
        public string BACKMERCHANTURL
        {
            get;
            set;
        }

        /// <summary>
        /// 签名类型
        /// </summary>
        public string SIGNTYPE
        {
            get;
            set;
        }

        /// <summary>
        /// 签名数据
        /// </summary>
        public string SIGN
        {
            get;
            set;
        }
        /// <summary>
        /// 产品渠道
        /// WEB：电脑网页；WAP：手机网页；SDK：手机应用；JSAPI：微信公众账号；APPLETS：微信小程序
        /// </summary>
        public string WAPCHANNEL
        {
            // Any string is accepted, but only the five listed channel codes are meaningful.
            get;
            set;
        }

        /// <summary>
        /// 界面显示语言
        /// </summary>
        public string USERLANGUAGE
        {
            get;
            set;
        }

        /// <summary>
        ///  备注
        /// </summary>
        public string REMARK
        {
            get;
            set;
        }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string ORDERSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 交易请求流水号
        /// </summary>
        public string ORDERREQTRANSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 订单请求时间
        /// </summary>
        public string ORDERTIME
        {
            // Held as text; its date-time layout is whatever the caller writes.
            get;
            set;
        }

        /// <summary>
        /// 轮询时间
        /// </summary>
        public string ORDERVALIDITYTIME
        {
            get;
            set;
        }

        /// <summary>
        /// 商品金额
        /// </summary>
        public string ORDERAMOUNT
        {
            // Not computed from PRODUCTAMOUNT and ATTACHAMOUNT. If the total should equal their
            // sum, the caller sets it explicitly, e.g. 10.00 plus 0.50 gives 10.50.
            get;
            set;
        }

        /// <summary>
        /// 币种
        /// </summary>
        public string CURTYPE
        {
            get;
            set;
        }

        /// <summary>
        /// 商品号
        /// </summary>
        public string PRODUCTID
        {
            get;
            set;
        }

        /// <summary>
        /// 商品详情描述
        /// </summary>
        public string PRODUCTDESC
        {
            get;
            set;
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string SUBJECT
        {
            get;
            set;
        }

        /// <summary>
        /// 商品金额
        /// </summary>
        public string PRODUCTAMOUNT
        {
            get;
            set;
        }

        /// <summary>
        /// 附加金额
        /// </summary>
        public string ATTACHAMOUNT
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
        /// 订单分账细节
        /// </summary>
        public string DIVDETAILS
        {
            get;
            set;
        }

        /// <summary>
        /// 会员账号
        /// </summary>
        public string ACCOUNTID
        {
            get;
            set;
        }

        /// <summary>
        /// 客户号
        /// </summary>
        public string CUSTOMERID
        {
            get;
            set;
        }

        /// <summary>
        /// 用户IP地址
        /// </summary>
        public string USERIP
        {
            get;
            set;
        }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string BUSITYPE
        {
            get;
            set;
        }

        /// <summary>
        /// 转出账号
        /// </summary>
        public string SWTICHACC
        {
            get;
            set;
        }

        /// <summary>
        /// 商户地址市
        /// </summary>
        public string CITYCODE
        {
            get;
            set;
        }

        /// <summary>
        /// 商户地址省
        /// </summary>
        public string PROVINCECODE
        {
            get;
            set;
        }

        //秘钥索引
        public string tid { get; set; }
        //秘钥
        public string key_index { get; set; }
        //pub key索引
        public string key_tid { get; set; }

    }//End Class
}
