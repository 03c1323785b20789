/*
 * Plain property holders for the ChinaPay gateway. ChinaBaseInfo carries the merchant
 * configuration that the ChinaPay constructor and request builders read, ChinaPayInfo carries one
 * payment request, and TransResvedJson has a single string property.
 */
using System;

namespace PaymentLib.ChinaPay2016
{
    public class ChinaBaseInfo
    {
        /// <summary>
        /// Used as the form action of the generated payment page.
        /// </summary>
        private string _payuri;
        /// <summary>
        /// 支付接入地址
        /// </summary>
        public string Payuri
        {
            get { return _payuri; }
            set { _payuri = value; }
        }
        /// <summary>
        /// Base address of the status query; the signed parameters are appended after a "?".
        /// </summary>
        private string _schuri;
        /// <summary>
        /// 查询接入地址
        /// </summary>
        public string Schuri
        {
            get { return _schuri; }
            set { _schuri = value; }
        }
        private string _refounduri;
        /// <summary>
        /// 退款请求接入地址
        /// </summary>
        public string Refounduri
        {
            get { return _refounduri; }
            set { _refounduri = value; }
        }

        /// <summary>
        /// Sent as MerPageUrl, the browser-side return address after payment.
        /// </summary>
        private string _fountbackuri;
        /// <summary>
        /// 支付前端返回地址
        /// </summary>
        public string Fountbackuri
        {
            get { return _fountbackuri; }
            set { _fountbackuri = value; }
        }

        /// <summary>
        /// Sent as MerBgUrl, the address of the background notification that ChinaPay2016_GetPost
        /// handles.
        /// </summary>
        private string _backuri;
        /// <summary>
        /// 支付后台返回地址
        /// </summary>
        public string Backuri
        {
            get { return _backuri; }
            set { _backuri = value; }
        }

        private string _GateId;
        /// <summary>
        /// 支付网关 null:跳转银联平台
        /// </summary>
        public string GateId
        {
            get { return _GateId; }
            set { _GateId = value; }
        }

        /// <summary>
        /// Sent as MerId in both payment and query requests.
        /// </summary>
        private string _merid;

        /// <summary>
        /// 商户号
        /// </summary>
        public string Merid
        {
            get { return _merid; }
            set { _merid = value; }
        }
        private string _pirkeyPwd;

        /// <summary>
        /// 私钥密码
        /// </summary>
        public string PirkeyPwd
        {
            get { return _pirkeyPwd; }
            set { _pirkeyPwd = value; }
        }
        /// <summary>
        /// Passed to SecssUtil.init when a ChinaPay is constructed, so it must be set before
        /// construction.
        /// </summary>
        private string _configDir;
        /// <summary>
        /// 配置文件物理路径  C:/ConfigFile
        /// </summary>
        public string ConfigDir
        {
            get { return _configDir; }
            set { _configDir = value; }
        }
    }

    public class ChinaPayInfo
    {
        private string _orderid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }

        /// <summary>
        /// Sent as OrderAmt with no conversion applied; the notification and query handlers read
        /// OrderAmt back as an integer.
        /// </summary>
        private int _je;
        /// <summary>
        /// 金额
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }

        private CurrencyType _currtype;
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }

        /// <summary>
        /// Split into TranDate (yyyyMMdd) and TranTime (HHmmss) for the payment request.
        /// </summary>
        private DateTime _transTime;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }

        /// <summary>
        /// Sent as PayTimeOut, expressed in total minutes.
        /// </summary>
        private TimeSpan _timeOut;
        /// <summary>
        /// 支付超时时间
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        /// <summary>
        /// Sent unchanged as RemoteAddr.
        /// </summary>
        private string _remoteAddr;
        /// <summary>
        /// 客户端地址
        /// </summary>
        public string RemoteAddr
        {
            get { return _remoteAddr; }
            set { _remoteAddr = value; }
        }

        /// <summary>
        /// Pay replaces a null or empty value with a default and shortens anything over 20
        /// characters.
        /// </summary>
        private string _CommodityMsg;
        /// <summary>
        /// 商品信息
        /// </summary>
        public string CommodityMsg
        {
            get { return _CommodityMsg; }
            set { _CommodityMsg = value; }
        }

        /// <summary>
        /// Sent as MerResv, with null sent as an empty string; the notification returns it as
        /// CupReserved.
        /// </summary>
        private string _Priv;
        /// <summary>
        /// 商户保留域
        /// </summary>
        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }
    }

    public class TransResvedJson
    {
        public string P1 { get; set; }
    }
}
