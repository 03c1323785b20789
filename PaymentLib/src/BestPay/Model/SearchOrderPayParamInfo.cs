// 功能说明: 订单查询(实体类).
using System;

namespace PaymentLib.BestPay.Model
{
    [Serializable]
    /// <summary>
    /// 查询订单
    /// </summary>
    public class SearchOrderPayParamInfo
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
            // The order number, request number and date are plain strings, and none is required or
            // checked by this class.
            get;
            set;
        }

        /// <summary>
        /// 订单请求交易流水号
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
    }
}
