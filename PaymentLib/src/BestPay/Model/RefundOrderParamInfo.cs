// 功能说明: 天翼退款(实体类).

using System;
namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// 天翼退款(实体类)
    /// </summary>
    [Serializable]
    public class RefundOrderParamInfo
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
        /// 子商户编号
        /// </summary>
        public string subMerchantId
        {
            get;
            set;
        }

        /// <summary>
        /// 商户登录密码
        /// </summary>
        public string merchantPwd
        {
            get;
            set;
        }

        /// <summary>
        /// 原订单号
        /// </summary>
        public string oldOrderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 原交易请求流水号
        /// </summary>
        public string oldOrderReqNo
        {
            get;
            set;
        }

        /// <summary>
        /// 退款请求流水号
        /// </summary>
        public string refundReqNo
        {
            // refundReqNo identifies this refund. oldOrderNo and oldOrderReqNo must repeat the
            // values sent with the original payment.
            get;
            set;
        }

        /// <summary>
        /// 退款请求日期
        /// </summary>
        public string refundReqDate
        {
            get;
            set;
        }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string transAmt
        {
            // Held as text with no check. Nothing here limits it to the original payment amount or
            // fixes its format.
            get;
            set;
        }

        /// <summary>
        /// 退款明细
        /// </summary>
        public string ledgerDetail
        {
            get;
            set;
        }

        /// <summary>
        /// 通道
        /// </summary>
        public string channel
        {
            get;
            set;
        }

        /// <summary>
        /// MAC防篡改摘要
        /// </summary>
        public string mac
        {
            // Set this only after the other fields are final, since a MAC is computed from the
            // request values.
            get;
            set;
        }

        /// <summary>
        /// 退款异步通知地址
        /// </summary>
        public string bgUrl
        {
            get;
            set;
        }

    }//End Class
}
