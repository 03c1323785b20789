using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    ///  异步同时支付后返回的参数
    /// </summary>
    [Serializable]
    public class OrderPayAsyncResultInfo
    {

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string UPTRANSEQ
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
        /// 交易时间
        /// </summary>
        public string TRANDATE
        {
            get;
            set;
        }

        /// <summary>
        /// 响应码(0关于400 交易成功,其余交易失败)
        /// </summary>
        public string RETNCODE
        {
            // Kept as text, so the success check must compare the exact code string. Per the
            // summary, any other value means the payment failed.
            get;
            set;
        }

        /// <summary>
        /// 响应说明 
        /// </summary>
        public string RETNINFO
        {
            get;
            set;
        }

        /// <summary>
        /// 订单请求交易流水
        /// </summary>
        public string ORDERREQTRANSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 商户订单号 订单请求方流水
        /// </summary>
        public string ORDERSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string ORDERAMOUNT
        {
            // ORDERAMOUNT, PRODUCTAMOUNT and ATTACHAMOUNT are separate strings, and no relation
            // between them is enforced here.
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
        /// 币种
        /// </summary>
        public string CURTYPE
        {
            get;
            set;
        }

        /// <summary>
        /// 签名类型
        /// </summary>
        public string ENCODETYPE
        {
            get;
            set;
        }

        /// <summary>
        /// 银行卡类型
        /// </summary>
        public string BANKID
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
        /// 银行交易请求流水
        /// </summary>
        public string UPREQTRANSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 银行交易流水
        /// </summary>
        public string UPBANKTRANSEQ
        {
            get;
            set;
        }

        /// <summary>
        /// 商品号
        /// </summary>
        public string PRODUCTNO
        {
            get;
            set;
        }

        /// <summary>
        /// 签名串
        /// </summary>
        public string SIGN
        {
            // This class performs no verification of SIGN; it is only carried along with the other
            // fields.
            get;
            set;
        }
    }//end Class
}
