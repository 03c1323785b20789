/*
 * A plain settings holder for one merchant: nine string properties, each a get/set pair over its
 * own private field. No property checks or transforms its value, so null and empty strings pass
 * through unchanged and every consumer must validate what it reads.
 */
namespace PaymentLib.China
{
	/// <summary>
	/// ChinaPayBaseInfo 的摘要说明。
	/// </summary>
	public class ChinaBaseInfo
	{
        /// <summary>
        /// Each URI is stored exactly as assigned; nothing here joins it to a base address or
        /// checks that it is well formed.
        /// </summary>
        private string _payuri;
        /// <summary>
        /// 付款URI
        /// </summary>
        public string Payuri
        {
            get { return _payuri; }
            set { _payuri=value; }
        }

        private string _schuri;
        /// <summary>
        /// 付款状态查询URI
        /// </summary>
        public string Schuri
        {
            get { return _schuri; }
            set { _schuri=value; }
        }

        private string _refounduri;
        /// <summary>
        /// 退款URI
        /// </summary>
        public string Refounduri
        {
            get { return _refounduri; }
            set { _refounduri=value; }
        }

        private string _fountbackuri;
        /// <summary>
        /// 退款返回通知URI
        /// </summary>
        public string Fountbackuri
        {
            get { return _fountbackuri; }
            set { _fountbackuri=value; }
        }

        private string _backuri;
        /// <summary>
        /// 交易机构后台URI
        /// </summary>
        public string Backuri
        {
            get { return _backuri; }
            set { _backuri=value; }
        }

        /// <summary>
        /// _GateId keeps its capitalised spelling, unlike the lower-case neighbouring fields;
        /// GateId is the only way in or out.
        /// </summary>
        private string _GateId;
        /// <summary>
        /// 网关账号
        /// </summary>
        public string GateId
        {
            get { return _GateId; }
            set { _GateId=value; }
        }

        private string _merid;
        /// <summary>
        /// 商户号
        /// </summary>
        public string Merid
        {
            get { return _merid; }
            set { _merid=value; }
        }

        /// <summary>
        /// Pirkey and Pubkey are kept as the strings they were given; this class does no parsing,
        /// so their expected format is fixed only by the code that reads them.
        /// </summary>
        private string _pirkey;
        /// <summary>
        /// 商户私钥
        /// </summary>
        public string Pirkey
        {
            get { return _pirkey; }
            set { _pirkey=value; }
        }

        private string _pubkey;
        /// <summary>
        /// 商户公钥
        /// </summary>
        public string Pubkey
        {
            get { return _pubkey; }
            set { _pubkey=value; }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public ChinaBaseInfo()
		{
		}
    }
}
