/*
 * Holds the merchant settings that UnionPay's constructor copies into the UPOPSDK configuration.
 * Version, charset, merchant and acquirer codes and the merchant short name go into the predefined
 * request parameters. The three gateway URLs, the security key and the sign method become
 * configuration fields. Each property is read once during construction, so changing a property
 * afterwards does not alter the values already handed to the SDK.
 */
using System;
using System.Web;

namespace PaymentLib.Union
{
    /// <summary>
    /// 银联相关配置
    /// </summary>
    public class UnionBaseInfo
    {
        /// <summary>
        /// Copied unchanged to the SDK configuration's signMethod; no default is applied, so an
        /// unset value passes as null.
        /// </summary>
        public string SignMethod
        {
            get { return _signMethod; }
            set { _signMethod = value; }
        }

        public string SecurityKey
        {
            get { return _securityKey; }
            set { _securityKey = value; }
        }

        public string QueryURL
        {
            get { return _queryURL; }
            set { _queryURL = value; }
        }

        public string BackPayURL
        {
            get { return _backPayURL; }
            set { _backPayURL = value; }
        }

        public string FrontPayURL
        {
            get { return _frontPayURL; }
            set { _frontPayURL = value; }
        }

        public string Mername
        {
            get { return _mername; }
            set { _mername = value; }
        }

        public string MerCode
        {
            get { return _merCode; }
            set { _merCode = value; }
        }

        public string Acqcode
        {
            get { return _acqcode; }
            set { _acqcode = value; }
        }

        /// <summary>
        /// Sent as the predefined merId, which the constructor also lists among the payment
        /// parameters that must not be empty.
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        /// <summary>
        /// 版本号 若为空则为 1.0.0
        /// </summary>
        public string Version
        {
            set { _version = value; }
            get
            {
                // A null or empty backing value both read back as "1.0.0", so assigning ""
                // restores the default rather than sending an empty version.
                if (!string.IsNullOrEmpty(_version))
                {
                    return _version;
                }
                return "1.0.0";
            }
        }
        /// <summary>
        /// 编码方式
        /// </summary>
        public string Charset
        {
            // Has no default: whatever is set, null included, goes to the SDK as the predefined
            // charset parameter.
            get { return _charset; }
            set { _charset = value; }
        }

        #region private

        private string _version;
        private string _charset;

        private string _merId;              //商户代码
        private string _acqcode;            //收单机构代码
        private string _merCode;            //商场代码
        private string _mername;            //商户简称
        private string _frontPayURL;        //前台处理URL
        private string _backPayURL;         //后台返回处理URL
        private string _queryURL;           //订单查询URL
        private string _securityKey;        //商户加密key
        private string _signMethod;         //签名方式

        #endregion
    }
}
