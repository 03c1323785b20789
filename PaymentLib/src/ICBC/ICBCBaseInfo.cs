/*
 * Plain data carriers for ICBC payments. ICBCPayInfo groups an order, a sub-order, customer
 * options and notification settings, each a separate class, so a payment request is built up piece
 * by piece; refunds and queries use their own classes. Almost every field is a string, including
 * amounts and dates, so formatting is left to whoever fills them in, and only the refund and query
 * classes hold DateTime values. Nothing is validated or defaulted: strings start as null and
 * DateTime fields start at DateTime.MinValue.
 */
using System;

namespace PaymentLib.ICBC
{
    /// <summary>
    /// 工行商户参数
    /// </summary>
    public class ICBCBaseInfo
    {
        public string NCuri { get; set; }
        public string Id { get; set; }
        public string Cis { get; set; }
        public string Bankcode { get; set; }
        public string ShopCode { get; set; }
        public string ShopAcct { get; set; }
        public string SignUri { get; set; }
        public string PayUri { get; set; }
        public string CertFN { get; set; }
        public string CertFNM { get; set; }
        public string KeyFN { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// 工行B2C支付信息
    /// </summary>
    public class ICBCPayInfo
    {
        /// <summary>
        /// All four parts are separate objects that start as null, so each must be created before
        /// its fields can be set.
        /// </summary>
        public ICBCOrderInfo OrderInfo { get; set; }
        public ICBCSubOrderInfo SubOrderInfo { get; set; }
        public ICBCCustom Custom { get; set; }
        public ICBCMessage Message { get; set; }
    }

    /// <summary>
    /// 工行订单信息
    /// </summary>
    public class ICBCOrderInfo
    {
        public string OrderDate { get; set; }
        public string CurType { get; set; }
        public string MerID { get; set; }
    }

    /// <summary>
    /// 工行子订单信息
    /// </summary>
    public class ICBCSubOrderInfo
    {
        public string Orderid { get; set; }
        /// <summary>
        /// Amount, GoodsNum and CarriageAmt are text, so no arithmetic or range check happens in
        /// this class.
        /// </summary>
        public string Amount { get; set; }
        public string InstallmentTimes { get; set; }
        public string MerAcct { get; set; }
        public string GoodsID { get; set; }
        public string GoodsName { get; set; }
        public string GoodsNum { get; set; }
        public string CarriageAmt { get; set; }
    }

    /// <summary>
    /// 工行客户信息
    /// </summary>
    public class ICBCCustom
    {
        public string VerifyJoinFlag { get; set; }
        public string Language { get; set; }
    }

    /// <summary>
    /// 工行通知信息
    /// </summary>
    public class ICBCMessage
    {
        public string CreditType { get; set; }
        public string NotifyType { get; set; }
        public string ResultType { get; set; }
        public string MerReference { get; set; }
        public string MerCustomIp { get; set; }
        public string GoodsType { get; set; }
        public string MerCustomID { get; set; }
        public string MerCustomPhone { get; set; }
        public string GoodsAddress { get; set; }
        public string MerOrderRemark { get; set; }
        public string MerHint { get; set; }
        public string Remark1 { get; set; }
        public string Remark2 { get; set; }
        public string MerURL { get; set; }
        public string MerVAR { get; set; }
    }

    /// <summary>
    /// 工行退款信息
    /// </summary>
    public class ICBCRefundInfo
    {
        public string PackageID { get; set; }
        /// <summary>
        /// TranDate and SignTime are DateTime while PayDate is a string, so one refund request
        /// mixes typed and text dates.
        /// </summary>
        public DateTime TranDate { get; set; }
        public string OrderNum { get; set; }
        public string PayDate { get; set; }
        public string PayAmt { get; set; }
        public DateTime SignTime { get; set; }
        public string ReqReserved1 { get; set; }
        public string ReqReserved2 { get; set; }
    }

    /// <summary>
    /// 工行查询信息
    /// </summary>
    public class ICBCSchInfo
    {
        public string PackageID { get; set; }
        /// <summary>
        /// TranData, used with its name as it stands, is this query's DateTime; PackageID appears
        /// in both the refund and query classes.
        /// </summary>
        public DateTime TranData { get; set; }
        public string QrySerialNo { get; set; }
        public string QryOrderNum { get; set; }
    }
}
