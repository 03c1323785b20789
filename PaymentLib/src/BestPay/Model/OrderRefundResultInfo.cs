// 功能说明: 天翼网关退款(实体类).
using System;

namespace PaymentLib.BestPay.Model
{
    [Serializable]
    public class OrderRefundResultInfo
    {
        /// <summary>
        /// 退款请求流水号
        /// </summary>
        public string refundReqNo
        {
            get;
            set;
        }

        /// <summary>
        /// 平台交易流水号
        /// </summary>
        public string ourTransNo
        {
            get;
            set;
        }

        /// <summary>
        /// 源订单号
        /// </summary>
        public string oldOrderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 源交易请求流水号
        /// </summary>
        public string oldOrderReqNo
        {
            get;
            set;
        }

        /// <summary>
        /// 商户编号
        /// </summary>
        public string merchantCode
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
        /// 交易结果
        /// S 交易成功 (退款成功). F交易失败，P交易处理中 (已受理)（退款已受理）. I查询无此交易
        /// </summary>
        public string transStatus
        {
            // P is neither success nor failure: the refund is still being processed. Code that
            // treats only S as done must not handle P as F.
            get;
            set;
        }

        /// <summary>
        /// 签名
        /// </summary>
        public string mac
        {
            get;
            set;
        }
    }

}
