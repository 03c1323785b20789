namespace PaymentLib.ABC
{
    /// <summary>
    /// 交易请求参数对象
    /// </summary>
    public class ABCPayInfo
    {
        #region 字段
        /// <summary>
        /// 订单子项信息。
        /// </summary>
        private ABCDHDitemInfo _subOrderInfo;
        /// <summary>
        /// 支付方式。
        /// </summary>
        private string _paytypeid;
        /// <summary>
        /// 订单日期。
        /// </summary>
        private string _orderdate;
        /// <summary>
        /// 订单时间。
        /// </summary>
        private string _ordertime;
        /// <summary>
        /// 币种。
        /// <para>默认为人民币。</para>
        /// </summary>
        private string _currencycode;
        /// <summary>
        /// 订单号。
        /// </summary>
        private string _orderno;
        /// <summary>
        /// 交易金额。
        /// </summary>
        private string _orderamount;
        /// <summary>
        /// 是否分期。
        /// </summary>
        private string _installmentmark;
        /// <summary>
        /// 商品编码。
        /// <para>该参数根据”是否分期”参数，含不同意义：</para>
        /// <para>
        ///     如果该商户不支持分期付款，该参数不可以有任何值和商户持卡人无关。
        ///     如果该商户支持外卡分期付款，该参数有值即传给银行作为持卡人分期号码。
        /// </para>
        /// </summary>
        private string _installmentcode;
        /// <summary>
        /// 商品类型。
        /// </summary>
        private string _commoditytype;
        /// <summary>
        /// 分期期数。
        /// </summary>
        private string _installmentnum;
        #endregion

        #region 属性
        /// <summary>
        /// 订单子项信息。
        /// </summary>
        public ABCDHDitemInfo SubOrderInfo
        {
            get { return _subOrderInfo; }
            set { _subOrderInfo = value; }
        }
        /// <summary>
        /// 支付方式。
        /// </summary>
        public string PayTypeId
        {
            get { return _paytypeid; }
            set { _paytypeid = value; }
        }
        /// <summary>
        /// 订单日期。
        /// </summary>
        public string OrderDate
        {
            get { return _orderdate; }
            set { _orderdate = value; }
        }
        /// <summary>
        /// 订单时间。
        /// </summary>
        public string OrderTime
        {
            get { return _ordertime; }
            set { _ordertime = value; }
        }
        /// <summary>
        /// 币种。
        /// <para>默认为人民币。</para>
        /// </summary>
        public string CurrencyCode
        {
            get { return _currencycode; }
            set { _currencycode = value; }
        }
        /// <summary>
        /// 订单号。
        /// </summary>
        public string OrderNo
        {
            get { return _orderno; }
            set { _orderno = value; }
        }
        /// <summary>
        /// 交易金额。
        /// </summary>
        public string OrderAmoument
        {
            get { return _orderamount; }
            set { _orderamount = value; }
        }
        /// <summary>
        /// 是否分期。
        /// </summary>
        public string InstallmentMark
        {
            get { return _installmentmark; }
            set { _installmentmark = value; }
        }
        /// <summary>
        /// 商品编码。
        /// <para>该参数根据”是否分期”参数，含不同意义：</para>
        /// <para>
        ///     如果该商户不支持分期付款，该参数不可以有任何值和商户持卡人无关。
        ///     如果该商户支持外卡分期付款，该参数有值即传给银行作为持卡人分期号码。
        /// </para>
        /// </summary>
        public string InstallmentCode
        {
            get { return _installmentcode; }
            set { _installmentcode = value; }
        }
        /// <summary>
        /// 商品类型。
        /// </summary>
        public string CommodityType
        {
            get { return _commoditytype; }
            set { _commoditytype = value; }
        }
        /// <summary>
        /// 分期期数。
        /// </summary>
        public string InstallmentNum
        {
            get { return _installmentnum; }
            set { _installmentnum = value; }
        }
        #endregion
    }
    /// <summary>
    /// 订单详细描述。
    /// </summary>
    public class ABCDHDitemInfo
    {
        #region 字段
        /// <summary>
        /// 商品名称。
        /// </summary>
        private string _productname;
        #endregion

        #region 属性
        /// <summary>
        /// 商品名称。
        /// </summary>
        public string ProductName
        {
            get { return _productname; }
            set { _productname = value; }
        }
        #endregion
    }

    /// <summary>
    /// 两方式交易的后台通知和派生支付参数对象
    /// </summary>
    public class ABCBaseInfo
    {
        #region 字段
        /// <summary>
        /// 支付卡类型。
        /// </summary>
        private string _paymenttype;
        /// <summary>
        /// 银联行业类型。
        /// </summary>
        private string _paymentliketype;
        /// <summary>
        /// 银联直连类型。
        /// </summary>
        private string _unionpaylinktype;
        /// <summary>
        /// 返回结果通知类型。
        /// <para>
        ///     取值为0或者1。
        ///     为0时，走农行跳转通知方式。为1时，走商户服务器通知。空默认为0。
        /// </para>
        /// </summary>
        private string _notifytype;
        /// <summary>
        /// 商户自选用于返回交易结果的URL。
        /// </summary>
        private string _resultnotifyurl;
        /// <summary>
        /// 分账标志。
        /// </summary>
        private string _isbreakaccount;
        /// <summary>
        /// 农行UMS账号。
        /// </summary>
        private string _receiveaccount;
        /// <summary>
        /// 农行UMS账号名。
        /// </summary>
        private string _receiveaccname;
        #endregion

        #region 属性
        /// <summary>
        /// 支付卡类型。
        /// </summary>
        public string PaymentType
        {
            get { return _paymenttype; }
            set { _paymenttype = value; }
        }
        /// <summary>
        /// 银联行业类型。
        /// </summary>
        public string PaymentlikeType
        {
            get { return _paymentliketype; }
            set { _paymentliketype = value; }
        }
        /// <summary>
        /// 银联直连类型。
        /// </summary>
        public string UnionpaylinkType
        {
            get { return _unionpaylinktype; }
            set { _unionpaylinktype = value; }
        }
        /// <summary>
        /// 返回结果通知类型。
        /// <para>
        ///     取值为0或者1。
        ///     为0时，走农行跳转通知方式。为1时，走商户服务器通知。空默认为0。
        /// </para>
        /// </summary>
        public string NotifyType
        {
            get { return _notifytype; }
            set { _notifytype = value; }
        }
        /// <summary>
        /// 商户自选用于返回交易结果的URL。
        /// </summary>
        public string ResultNotifyUrl
        {
            get { return _resultnotifyurl; }
            set { _resultnotifyurl = value; }
        }
        /// <summary>
        /// 分账标志。
        /// </summary>
        public string IsBreakAccount
        {
            get { return _isbreakaccount; }
            set { _isbreakaccount = value; }
        }
        /// <summary>
        /// 农行UMS账号。
        /// </summary>
        public string ReceiveAccount
        {
            get { return _receiveaccount; }
            set { _receiveaccount = value; }
        }
        /// <summary>
        /// 农行UMS账号名。
        /// </summary>
        public string ReceiveAccName
        {
            get { return _receiveaccname; }
            set { _receiveaccname = value; }
        }
        #endregion
    }

    /// <summary>
    /// 退款请求参数对象。
    /// </summary>
    public class ABCRefundInfo
    {
        #region 字段
        /// <summary>
        /// 原订单日期。
        /// </summary>
        private string _orderdate;
        /// <summary>
        /// 原订单时间。
        /// </summary>
        private string _ordertiem;
        /// <summary>
        /// 原订单号。
        /// </summary>
        private string _orderno;
        /// <summary>
        /// 新订单号。
        /// </summary>
        private string _neworderno;
        /// <summary>
        /// 币种。
        /// </summary>
        private string _currencycode;
        /// <summary>
        /// 退款单金额。
        /// </summary>
        private string _trxamount;
        #endregion

        #region 属性
        /// <summary>
        /// 原订单日期。
        /// </summary>
        public string OrderDate
        {
            get { return _orderdate; }
            set { _orderdate = value; }
        }
        /// <summary>
        /// 原订单时间。
        /// </summary>
        public string OrderTime
        {
            get { return _ordertiem; }
            set { _ordertiem = value; }
        }
        /// <summary>
        /// 原订单号。
        /// </summary>
        public string OrderNo
        {
            get { return _orderno; }
            set { _orderno = value; }
        }
        /// <summary>
        /// 新订单号。
        /// </summary>
        public string NewOrderNo
        {
            get { return _neworderno; }
            set { _neworderno = value; }
        }
        /// <summary>
        /// 币种。
        /// </summary>
        public string CurrencyCode
        {
            get { return _currencycode; }
            set { _currencycode = value; }
        }
        /// <summary>
        /// 退款单金额。
        /// </summary>
        public string TrxAmount
        {
            get { return _trxamount; }
            set { _trxamount = value; }
        }
        #endregion
    }

    /// <summary>
    /// 支付申请查询。
    /// </summary>
    public class ABCPaySchInfo
    {
        #region 字段
        /// <summary>
        /// 支付方式。
        /// </summary>
        private string _paytypeid;
        /// <summary>
        /// 订单号。
        /// </summary>
        private string _orderno;
        /// <summary>
        /// 是否查询订单内容详情。
        /// </summary>
        private string _querydetail;
        #endregion

        #region 属性
        /// <summary>
        /// 支付方式。
        /// </summary>
        public string PayTypeID
        {
            get { return _paytypeid; }
            set { _paytypeid = value; }
        }
        /// <summary>
        /// 订单号。
        /// </summary>
        public string OrderNo
        {
            get { return _orderno; }
            set { _orderno = value; }
        }
        /// <summary>
        /// 是否查询订单内容详情。
        /// </summary>
        public string QueryDetail
        {
            get { return _querydetail; }
            set { _querydetail = value; }
        }
        #endregion
    }
}
