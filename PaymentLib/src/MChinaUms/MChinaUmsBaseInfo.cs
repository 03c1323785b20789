/*
 * Holds the settings and request fields for one MChinaUms request as eighteen plain string
 * properties, each backed by a private field with no validation or conversion. Every field starts
 * as an empty string, so a property read before it is set returns "" rather than null. A setter
 * stores whatever it is given, including null, and nothing here checks values against each other
 * or fills in defaults.
 */
namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// Callers fill the instance field by field and read it back later; the class keeps no other
    /// state and has no behaviour beyond storage.
    /// </summary>
    public class MChinaUmsBaseInfo
    {
        public MChinaUmsBaseInfo()
        {
        }

        #region private属性

        /// <summary>
        /// These start as empty strings so code that joins or signs the fields can skip null checks
        /// until a caller assigns null.
        /// </summary>
        private string _TransCode = "";
        private string _OrderTime = "";
        private string _OrderDate = "";
        private string _MerOrderId = "";
        private string _TransType = "";
        /// <summary>
        /// The amount is kept as text and is never parsed here, so its number format is whatever
        /// the caller writes.
        /// </summary>
        private string _TransAmt = "";
        private string _MerId = "";
        private string _MerTermId = "";
        private string _NotifyUrl = "";
        private string _Reserve = "";
        private string _OrderDesc = "";
        /// <summary>
        /// The signature is only stored; nothing in this class computes or checks it against the
        /// other fields.
        /// </summary>
        private string _MerSign = "";
        private string _EffectiveTime = "";
        /// <summary>
        /// Key material is held as plain strings in memory with no format or length check.
        /// </summary>
        private string _PublicKey = "";
        private string _PrivateKey = "";
        private string _URL = "";
        private string _SchUri = "";
        private string _FrontEndUrl = "";
        #endregion

        #region Public
        /// <summary>
        /// Each property only reads and writes its backing field, so setting one has no side
        /// effects on the others.
        /// </summary>
        public string PublicKey
        {
            get { return _PublicKey; }
            set { _PublicKey = value; }
        }
        public string PrivateKey
        {
            get { return _PrivateKey; }
            set { _PrivateKey = value; }
        }
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        public string SchUri
        {
            get { return _SchUri; }
            set { _SchUri = value; }
        }
        public string TransCode
        {
            get { return _TransCode; }
            set { _TransCode = value; }
        }
        public string OrderTime
        {
            get { return _OrderTime; }
            set { _OrderTime = value; }
        }
        public string OrderDate
        {
            get { return _OrderDate; }
            set { _OrderDate = value; }
        }
        public string MerOrderId
        {
            get { return _MerOrderId; }
            set { _MerOrderId = value; }
        }
        public string TransType
        {
            get { return _TransType; }
            set { _TransType = value; }
        }
        public string TransAmt
        {
            get { return _TransAmt; }
            set { _TransAmt = value; }
        }
        public string MerId
        {
            get { return _MerId; }
            set { _MerId = value; }
        }
        public string MerTermId
        {
            get { return _MerTermId; }
            set { _MerTermId = value; }
        }
        public string NotifyUrl
        {
            get { return _NotifyUrl; }
            set { _NotifyUrl = value; }
        }
        public string Reserve
        {
            get { return _Reserve; }
            set { _Reserve = value; }
        }
        public string OrderDesc
        {
            get { return _OrderDesc; }
            set { _OrderDesc = value; }
        }
        public string MerSign
        {
            get { return _MerSign; }
            set { _MerSign = value; }
        }
        public string EffectiveTime
        {
            get { return _EffectiveTime; }
            set { _EffectiveTime = value; }
        }
        public string FrontEndUrl
        {
            get { return _FrontEndUrl; }
            set { _FrontEndUrl = value; }
        }
        #endregion
    }
}
