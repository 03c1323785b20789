// 功能说明: 订单查询返回结果(实体类).
using System;

namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// Every field of the query reply is text. Parse amounts before comparing or adding them.
    /// </summary>
    [Serializable]
    public class SearchOrderPayResultInfo
    {
        /// <summary>
        /// 商户编号
        /// </summary>
        public string merchantId
        {
            get;
            set;
        }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 订单请求交易流水
        /// </summary>
        public string orderReqNo
        {
            get;
            set;
        }

        /// <summary>
        /// 订单日期
        /// </summary>
        public string orderDate
        {
            get;
            set;
        }

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string ourTransNo
        {
            get;
            set;
        }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string transAmt
        {
            get;
            set;
        }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string transStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 防篡改摘要算法标志
        /// </summary>
        public string encodeType
        {
            get;
            set;
        }

        /// <summary>
        /// 防篡改摘要
        /// </summary>
        public string sign
        {
            // No verification of this value happens in this class.
            get;
            set;
        }


        /// <summary>
        /// 退款标志(0:未退款 1:部分退款 2:已全额退款)
        /// </summary>
        public string refundFlag
        {
            // Compare as strings. Values other than 0, 1 or 2 are not covered by the summary.
            get;
            set;
        }


        /// <summary>
        /// 客户号
        /// </summary>
        public string customerID
        {
            get;
            set;
        }


        /// <summary>
        /// 抵价劵(优惠金额。单位：分)
        /// </summary>
        public string coupon
        {
            // In fen, so "150" means 1.50 yuan. The unit of transAmt is not stated here, so check
            // it before combining the two.
            get;
            set;
        }


        /// <summary>
        /// 充值卡(储值卡支付金额。单位：分)
        /// </summary>
        public string scValue
        {
            get;
            set;
        }


        /// <summary>
        /// 付款账户(扣款账户)
        /// </summary>
        public string payerAccount
        {
            get;
            set;
        }


        /// <summary>
        /// 收款账户(收款账户)
        /// </summary>
        public string payeeAccount
        {
            get;
            set;
        }


        /// <summary>
        /// 付款方式(扣款渠道)
        /// </summary>
        public string payChannel
        {
            get;
            set;
        }


        /// <summary>
        /// 商品描述
        /// </summary>
        public string productDesc
        {
            get;
            set;
        }

    }//End Class
}
