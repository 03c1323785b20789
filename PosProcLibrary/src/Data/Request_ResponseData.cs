/*
 * Holds the request and response shapes that pass between point-of-sale callers and the payment
 * code, plus plain carrier classes for goods lists, vouchers, terminal data and gateway envelopes.
 * A PosO2ORequest bundles three sections: merchant settings, PrivoLix-side switches and endpoints,
 * and the per-transaction work data. ProjectPrivoLix reads PosId, Req_Base.LogPath and Attach from
 * it and may rewrite Attach in place. Classes marked DataContract serialize only their DataMember
 * properties, under the property names, while the attribute-free classes expose public fields
 * whose names become the keys for field-reading serializers. Int flags that are unset, or absent
 * from a deserialized payload, read 0.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace PosProcLibrary.Data
{
    //请求数据基类
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosO2ORequest
    {
        #region 对应PosProc类请求包里五位数
        /// <summary>
        /// Under the data contract the wire name is the property name Req_Base, not this field's
        /// name. Renaming the property changes the serialized shape.
        /// </summary>
        private PosO2ORequest_Base req_Base;
        /// <summary>
        ///对应PosProc类请求包里south61
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PosO2ORequest_Base Req_Base
        {
            get { return req_Base; }
            set { req_Base = value; }
        }

        /// <summary>
        /// The goods conversion in ProjectPrivoLix logs to Req_Base.LogPath, not to the LogPath
        /// held in this section, so the two paths may differ without affecting it.
        /// </summary>
        private PosPrivoLixBase reqPrivolixBase;
        /// <summary>
        /// 2020.09 对应PosProc类请求包里privolix
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PosPrivoLixBase ReqPrivolixBase
        {
            get { return reqPrivolixBase; }
            set { reqPrivolixBase = value; }
        }

        /// <summary>
        /// Per-transaction section: GetPrivoLixByHDYGGOODS reads PosId and Attach from it, and
        /// replaces Attach when the goods conversion returns non-empty text.
        /// </summary>
        private PosO2ORequest_Work req_Work;
        /// <summary>
        /// 对应PosProc类请求包里DATA
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PosO2ORequest_Work Req_Work
        {
            get { return req_Work; }
            set { req_Work = value; }
        }
        #endregion

        /// <summary>
        /// Sub-objects are created here so code using a newly constructed request can dereference
        /// Req_Base, Req_Work and ReqPrivolixBase. DataContractSerializer does not run constructors,
        /// so a deserialized request whose payload lacks a section still has that section null.
        /// </summary>
        public PosO2ORequest()
        {
            // Each section gets its own fresh instance, so a newly built request shares no section
            // object with another request unless a caller assigns one across.
            Req_Base = new PosO2ORequest_Base();
            Req_Work = new PosO2ORequest_Work();
            ReqPrivolixBase = new PosPrivoLixBase();
        }
    }

    #region 对应PosProc类请求包里south61

    /// <summary>
    /// 对应PosProc类请求包里south61的数据
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosO2ORequest_Base
    {
        /// <summary>
        /// 支付管理平台分配的对应客户端的商户号
        /// </summary>
        private string mch_Id;
        /// <summary>
        /// DataMember sits on the property, so the serialized name is Mch_Id. Payloads written
        /// under another name would no longer fill it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Mch_Id
        {
            get { return mch_Id; }
            set { mch_Id = value; }
        }
        /// <summary>
        /// 调用支付（c#）签名 key 值
        /// </summary>
        private string key_o2o;
        /// <summary>
        /// The signing key is an ordinary serialized member, so anything that logs or persists the
        /// whole request writes it out along with everything else.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Key_o2o
        {
            get { return key_o2o; }
            set { key_o2o = value; }
        }
        /// <summary>
        /// 卖家支付宝账号
        /// </summary>
        private string seller;
        [System.Runtime.Serialization.DataMember]
        public string Seller
        {
            get { return seller; }
            set { seller = value; }
        }

        /// <summary>
        /// 2020.09 日志路径
        /// </summary>
        private string logPath;
        /// <summary>
        /// This is the path the goods conversion passes to every CommonUtils.WriteVELLAVANLog call;
        /// the LogPath in PosPrivoLixBase is a separate value.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }
    }

    /// <summary>
    /// 2020.09 对应PosProc类请求包里 privolix 区段的数据
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosPrivoLixBase
    {
        /// <summary>
        /// 日志路径
        /// </summary>
        private string logPath;
        [System.Runtime.Serialization.DataMember]
        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 地址
        /// </summary>
        private string ip;
        [System.Runtime.Serialization.DataMember]
        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 端口
        /// </summary>
        private string port;
        [System.Runtime.Serialization.DataMember]
        public string Port
        {
            get { return port; }
            set { port = value; }
        }


        /// <summary>
        /// 对应PrivoLix 类 是否启用云端 PrivoLix 1是 0否
        /// </summary>
        private int isCloud;

        /// <summary>
        /// Kept as int rather than bool, with 1 and 0 as the described values. An unset or omitted
        /// member reads 0, so omission means the cloud choice is off.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsCloud
        {
            get { return isCloud; }
            set { isCloud = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 秘钥
        /// </summary>
        private string mchKey;
        [System.Runtime.Serialization.DataMember]
        public string MchKey
        {
            get { return mchKey; }
            set { mchKey = value; }
        }


        /// <summary>
        /// 对应PrivoLix 类 商户号
        /// </summary>
        private string mchId;

        [System.Runtime.Serialization.DataMember]
        public string MchId
        {
            get { return mchId; }
            set { mchId = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 erp机构码
        /// </summary>
        private string erpCode;
        [System.Runtime.Serialization.DataMember]
        public string ErpCode
        {
            get { return erpCode; }
            set { erpCode = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 是否与农行转换 1.是 0.否
        /// </summary>
        private int isNeedTransformation;
        /// <summary>
        /// Same 1/0 convention as IsCloud: left unset it reads 0, the "no" choice.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsNeedTransformation
        {
            get { return isNeedTransformation; }
            set { isNeedTransformation = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 是否 微信 支付宝直连 1.阿里 2.微信
        /// </summary>
        private int isWxZfb;
        /// <summary>
        /// Unlike the 1/0 flags, this one names a channel, 1 or 2 per its description. The unset
        /// value 0 matches neither listed choice, so code acting on it must handle 0 itself.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsWxZfb
        {
            get { return isWxZfb; }
            set { isWxZfb = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 支付宝门店id
        /// </summary>
        private string alipayStoreId;
        [System.Runtime.Serialization.DataMember]
        public string AlipayStoreId
        {
            get { return alipayStoreId; }
            set { alipayStoreId = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 机器类型 0=Android,1=DOS,2=WINDOWS, 3=定制设备，4=Android盒子， 5=银联tpdllNew， 6=工行自助设备7=ZBOS8=银联tpdllpos， 9=Android自助设备， 10=秒杀一体机。 11=快递终端，12=农行自助设备，13=安卓pos
        /// </summary>
        private int selfposType;
        /// <summary>
        /// 0 is both a listed device type and the default for an unset int. A request that never
        /// sets this cannot be told apart from one that chose the first type.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int SelfposType
        {
            get { return selfposType; }
            set { selfposType = value; }
        }

        /// <summary>
        /// 对应PrivoLix 类 商品数量标记
        /// </summary>
        private int isSPquantity;
        [System.Runtime.Serialization.DataMember]
        public int IsSPquantity
        {
            get { return isSPquantity; }
            set { isSPquantity = value; }
        }


        /// <summary>
        /// 对应PrivoLix 类 上传商品 0不上传 1上传
        /// </summary>
        private int isUploadSp;
        /// <summary>
        /// Unset reads 0, the "do not upload" choice.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsUploadSp
        {
            get { return isUploadSp; }
            set { isUploadSp = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 是否需要查询POS流水	1是 0否
        /// </summary>
        private int isQueryPos;
        /// <summary>
        /// Unset reads 0, so the POS record is not queried unless a caller sets 1.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsQueryPos
        {
            get { return isQueryPos; }
            set { isQueryPos = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 本地支付交易类型需要POS设备完成支付
        /// </summary>
        private int isLocalSpecial;
        [System.Runtime.Serialization.DataMember]
        public int IsLocalSpecial
        {
            get { return isLocalSpecial; }
            set { isLocalSpecial = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 微信支付时的商品标记
        /// </summary>
        private string goodTag;
        [System.Runtime.Serialization.DataMember]
        public string GoodTag
        {
            get { return goodTag; }
            set { goodTag = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 微信 退款时 1:查单后退  0：直接退	
        /// </summary>
        private int isWechatRefundShareCoupon;
        /// <summary>
        /// Unset reads 0, the direct-refund choice in its description.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsWechatRefundShareCoupon
        {
            get { return isWechatRefundShareCoupon; }
            set { isWechatRefundShareCoupon = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 支付宝 退款时 1:走退款列表  0：走其他退款列表
        /// </summary>
        private int isZFBRefundPayList;
        /// <summary>
        /// Unset reads 0, which selects the other refund list.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsZFBRefundPayList
        {
            get { return isZFBRefundPayList; }
            set { isZFBRefundPayList = value; }
        }

        /// <summary>
        /// 对应 PrivoLix 类 商品图片宽高标准
        /// </summary>
        private int picWidthHeight;
        [System.Runtime.Serialization.DataMember]
        public int PicWidthHeight
        {
            get { return picWidthHeight; }
            set { picWidthHeight = value; }
        }
 
    }

    /// <summary>
    /// 对应PosProc类请求包里DATA的数据
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosO2ORequest_Work
    {

        #region 微信，支付宝下单，订单轮询接口，订单撤消接口

        /// <summary>
        /// 应用编码，门店平台颁发给门店系统的唯一编码
        /// </summary>
        private string _appCode;
        [System.Runtime.Serialization.DataMember]
        public string AppCode
        {
            get { return _appCode; }
            set { _appCode = value; }
        }

        /// <summary>
        /// 备用应用编码，可用于存储上传时的appCode
        /// </summary>
        private string _appCode_old;
        /// <summary>
        /// There is no DataMember here, so DataContractSerializer leaves this value out when
        /// writing and never fills it when reading. Field-based serialization allowed by
        /// [Serializable] still carries the backing field.
        /// </summary>
        public string AppCode_old
        {
            get { return _appCode_old; }
            set { _appCode_old = value; }
        }
        /// <summary>
        /// 应用类型，默认值为MOBILEPAY，原Restful平台为主扫回调地址
        /// </summary>
        private string _appType;
        [System.Runtime.Serialization.DataMember]
        public string AppType
        {
            get { return _appType; }
            set { _appType = value; }
        }


        /// <summary>
        /// 机器号码
        /// </summary>
        private string _posId;
        /// <summary>
        /// The goods conversion also uses this value as the log identifier, passing it to every
        /// WriteVELLAVANLog call it makes.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string PosId
        {
            get { return _posId; }
            set { _posId = value; }
        }

        /// <summary>
        /// 小票号
        /// </summary>
        private string _receiptNo;
        [System.Runtime.Serialization.DataMember]
        public string ReceiptNo
        {
            get { return _receiptNo; }
            set { _receiptNo = value; }
        }
        /// <summary>
        /// 商户流水号
        /// </summary>
        private string _outTradeNo;
        /// <summary>
        /// Per the response field of the same name, this number is sent with the order and returned
        /// unchanged, which lets a caller pair a response with its request.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string OutTradeNo
        {
            get { return _outTradeNo; }
            set { _outTradeNo = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string _desc;
        [System.Runtime.Serialization.DataMember]
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        /// <summary>
        /// 收银员ID
        /// </summary>
        private string _personId;
        [System.Runtime.Serialization.DataMember]
        public string PersonId
        {
            get { return _personId; }
            set { _personId = value; }
        }

        /// <summary>
        /// 门店号
        /// </summary>
        private string _shopId;
        [System.Runtime.Serialization.DataMember]
        public string ShopId
        {
            get { return _shopId; }
            set { _shopId = value; }
        }

        private string _totalFee;
        /// <summary>
        /// Amounts in this section are strings, while the response classes hold fees as int. Moving
        /// a value between them needs a parse, and an empty or non-numeric string fails at that
        /// step.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string TotalFee
        {
            get { return _totalFee; }
            set { _totalFee = value; }
        }
        /// <summary>
        /// 客户端IP
        /// </summary>
        private string _clientIp;
        [System.Runtime.Serialization.DataMember]
        public string ClientIp
        {
            get { return _clientIp; }
            set { _clientIp = value; }
        }

        /// <summary>
        /// 扫码付款码
        /// </summary>
        private string _buyerCode;
        [System.Runtime.Serialization.DataMember]
        public string BuyerCode
        {
            get { return _buyerCode; }
            set { _buyerCode = value; }
        }

        #endregion

        #region  退款
        /// <summary>
        /// 原交易取消或退单需要提供, 原商户流水号
        /// </summary>
        private string _outTradeNo_Old;
        /// <summary>
        /// This member, OldPosId, TotalFee_Old, TransactionId_Old and OrderTime_Old describe the
        /// original transaction for cancel or refund. A new sale leaves them null unless a caller
        /// sets them.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string OutTradeNo_Old
        {
            get { return _outTradeNo_Old; }
            set { _outTradeNo_Old = value; }
        }

        /// <summary>
        /// 原交易取消或退单需要提供，原交易机器号
        /// </summary>
        private string _oldPosId;
        [System.Runtime.Serialization.DataMember]
        public string OldPosId
        {
            get { return _oldPosId; }
            set { _oldPosId = value; }
        }

        /// <summary>
        /// 原交易取消或退单需要提供，原总金额
        /// </summary>
        private string _totalFee_Old;
        [System.Runtime.Serialization.DataMember]
        public string TotalFee_Old
        {
            get { return _totalFee_Old; }
            set { _totalFee_Old = value; }
        }

        #endregion

        #region 云端可能新增字段
        /// <summary>
        /// 附加数
        /// </summary>
        private string attach;
        /// <summary>
        /// When the goods conversion runs, this holds the goods list as serialized text.
        /// GetPrivoLixByHDYGGOODS replaces it only when the conversion returns a non-empty string;
        /// otherwise the original text stays.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Attach
        {
            get { return attach; }
            set { attach = value; }
        }

        #endregion

        /// <summary>
        /// 2020.09 PrivoLix向外接口报文返回的交易单号
        /// </summary>

        private string transactionId;
        [System.Runtime.Serialization.DataMember]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }
        /// <summary>
        /// 2020.09 原交易的交易单号
        /// </summary>

        private string transactionId_Old;
        [System.Runtime.Serialization.DataMember]
        public string TransactionId_Old
        {
            get { return transactionId_Old; }
            set { transactionId_Old = value; }
        }
        /// <summary>
        /// 2020.09 原交易时间
        /// </summary>

        private string orderTime_Old;
        [System.Runtime.Serialization.DataMember]
        public string OrderTime_Old
        {
            get { return orderTime_Old; }
            set { orderTime_Old = value; }
        }

        /// <summary>
        /// This member has the same name as the Terminal_Params class below but is a string. A
        /// Terminal_Params object placed here must first be serialized to text.
        /// </summary>
        private string terminal_Params;
        [System.Runtime.Serialization.DataMember]
        public string Terminal_Params
        {
            get { return terminal_Params; }
            set { terminal_Params = value; }
        }

        /// <summary>
        /// 2020.09 channel渠道	1：支付宝，2：微信，3：银联扫码，4：农行碰付	必须
        /// </summary>

        private string channel;
        /// <summary>
        /// The described channel codes are numbers, but the member is a string, so "1" and "01" are
        /// different values here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// 2020.09 参数1，备用
        /// </summary>
        private string param1;
        [System.Runtime.Serialization.DataMember]
        public string Param1
        {
            get { return param1; }
            set { param1 = value; }
        }

        /// <summary>
        ///  2020.09 参数2，备用
        /// </summary>
        private string param2;
        [System.Runtime.Serialization.DataMember]
        public string Param2
        {
            get { return param2; }
            set { param2 = value; }
        }

        /// <summary>
        ///  2020.09 参数3，备用
        /// </summary>
        private string param3;
        [System.Runtime.Serialization.DataMember]
        public string Param3
        {
            get { return param3; }
            set { param3 = value; }
        }

    }
    #endregion
    //返回数据基类
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosO2OResponse
    {
        /// <summary>
        /// 交易时间
        /// </summary>
        private string orderTime;
        /// <summary>
        /// PosO2OResponse and PosO2OResponse2 share most members, and neither derives from the
        /// other. This class adds OrderTime, MerchantId, MerchantName and Memo; the second adds
        /// ReturnCode. Code written against one cannot read the other's extra members.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string OrderTime
        {
            get { return orderTime; }
            set { orderTime = value; }
        }
        /// <summary>
        /// 请求报文对应的商户号
        /// </summary>
        private string merchantId;
        [System.Runtime.Serialization.DataMember]
        public string MerchantId
        {
            get { return merchantId; }
            set { merchantId = value; }
        }
        /// <summary>
        /// 商户名
        /// </summary>
        private string merchantName;
        [System.Runtime.Serialization.DataMember]
        public string MerchantName
        {
            get { return merchantName; }
            set { merchantName = value; }
        }
        /// <summary>
        /// 返回信息
        /// </summary>
        private string returnMsg;
        [System.Runtime.Serialization.DataMember]
        public string ReturnMsg
        {
            get { return returnMsg; }
            set { returnMsg = value; }
        }
        /// <summary>
        /// 买家支付宝账号，对应快钱平台的buyerEmail，后续可能用的到
        /// </summary>
        private string userId;
        [System.Runtime.Serialization.DataMember]
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// 实际付款金额，例如改价之后的购买金额
        /// </summary>
        private int actTotalFee;
        /// <summary>
        /// An int has no null state, so 0 means both "zero paid" and "never set". Values above
        /// 2,147,483,647 cannot be held.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ActTotalFee
        {
            get { return actTotalFee; }
            set { actTotalFee = value; }
        }
        /// <summary>
        /// 商家支付的代金券金额
        /// </summary>
        private int couponFee_Shop;
        [System.Runtime.Serialization.DataMember]
        public int CouponFee_Shop
        {
            get { return couponFee_Shop; }
            set { couponFee_Shop = value; }
        }
        /// <summary>
        /// 和06接口的支付状态一样
        /// </summary>
        private int couponFee;
        [System.Runtime.Serialization.DataMember]
        public int CouponFee
        {
            get { return couponFee; }
            set { couponFee = value; }
        }
        /// <summary>
        /// 支付平台生成的预支付单号
        /// </summary>
        private string transactionId;
        [System.Runtime.Serialization.DataMember]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }
        /// <summary>
        /// 商户流水号，下单时候送入，原路返回
        /// </summary>
        private string outTradeNo;
        [System.Runtime.Serialization.DataMember]
        public string OutTradeNo
        {
            get { return outTradeNo; }
            set { outTradeNo = value; }
        }
        /// <summary>
        /// 交易状态 1，当前交易成功（TRADE_SUCCESS） 2，当前交易关闭（TRADE_CLOSED） 3，交易等待用户支付（WAIT_BUYER_PAY）
        /// </summary>
        private string tradeState;
        /// <summary>
        /// Held as a string. The description lists three states, each with a numeric and a word
        /// form; any other value, including null, falls outside them.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string TradeState
        {
            get { return tradeState; }
            set { tradeState = value; }
        }
        /// <summary>
        /// 此交易退单时提交，原路返回
        /// </summary>
        private string outRefundNo;
        [System.Runtime.Serialization.DataMember]
        public string OutRefundNo
        {
            get { return outRefundNo; }
            set { outRefundNo = value; }
        }
        /// <summary>
        /// 支付平台退款流水号
        /// </summary>
        private string refundId;
        [System.Runtime.Serialization.DataMember]
        public string RefundId
        {
            get { return refundId; }
            set { refundId = value; }
        }
        /// <summary>
        /// 返回的二进制图片，接口55011使用
        /// </summary>
        private byte[] rBytes;
        /// <summary>
        /// Null when no image is returned, so readers must check for null before using Length or
        /// the bytes.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public byte[] RBytes
        {
            get { return rBytes; }
            set { rBytes = value; }
        }
        /// <summary>
        /// 返回的二维码数据原文，接口55012使用
        /// </summary>
        private string qrString;
        [System.Runtime.Serialization.DataMember]
        public string QrString
        {
            get { return qrString; }
            set { qrString = value; }
        }

        /// <summary>
        /// 2020.09 备注字段
        /// </summary>
        private string memo;
        [System.Runtime.Serialization.DataMember]
        public string Memo
        {
            get { return memo; }
            set { memo = value; }
        }

        /// <summary>
        /// Array fields already start null, so this only restates the initial state. A deserialized
        /// instance ends up with null here by the same default, not through this constructor.
        /// </summary>
        public PosO2OResponse()
        {
            RBytes = null;
        }
    }

    //返回数据基类2
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PosO2OResponse2
    {
        /// <summary>
        /// 返回码,N4
        /// </summary>
        private int returnCode;
        /// <summary>
        /// Only PosO2OResponse2 carries a numeric return code. PosO2OResponse reports its outcome
        /// through ReturnMsg and TradeState alone. An unset code reads 0.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ReturnCode
        {
            get { return returnCode; }
            set { returnCode = value; }
        }
        /// <summary>
        /// 返回信息,X200
        /// </summary>
        private string returnMsg;
        [System.Runtime.Serialization.DataMember]
        public string ReturnMsg
        {
            get { return returnMsg; }
            set { returnMsg = value; }
        }
        /// <summary>
        /// 买家支付宝账号，对应快钱平台的buyerEmail，后续可能用的到，X20
        /// </summary>
        private string userId;
        [System.Runtime.Serialization.DataMember]
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// 实际付款金额，例如改价之后的购买金额，N12
        /// </summary>
        private int actTotalFee;
        [System.Runtime.Serialization.DataMember]
        public int ActTotalFee
        {
            get { return actTotalFee; }
            set { actTotalFee = value; }
        }
        /// <summary>
        /// 商家支付的代金券金额，N12
        /// </summary>
        private int couponFee_Shop;
        [System.Runtime.Serialization.DataMember]
        public int CouponFee_Shop
        {
            get { return couponFee_Shop; }
            set { couponFee_Shop = value; }
        }
        /// <summary>
        /// 和06接口的支付状态一样
        /// </summary>
        private int couponFee;
        [System.Runtime.Serialization.DataMember]
        public int CouponFee
        {
            get { return couponFee; }
            set { couponFee = value; }
        }
        /// <summary>
        /// 支付平台生成的预支付单号，X40
        /// </summary>
        private string transactionId;
        [System.Runtime.Serialization.DataMember]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }
        /// <summary>
        /// 商户流水号，下单时候送入，原路返回,X20
        /// </summary>
        private string outTradeNo;
        [System.Runtime.Serialization.DataMember]
        public string OutTradeNo
        {
            get { return outTradeNo; }
            set { outTradeNo = value; }
        }
        /// <summary>
        /// 交易状态，1，当前交易成功（TRADE_SUCCESS），2，当前交易关闭（TRADE_CLOSED），3，交易等待用户支付（WAIT_BUYER_PAY），X30
        /// </summary>
        private string tradeState;
        [System.Runtime.Serialization.DataMember]
        public string TradeState
        {
            get { return tradeState; }
            set { tradeState = value; }
        }
        /// <summary>
        /// 此交易退单时提交，原路返回,X20
        /// </summary>
        private string outRefundNo;
        [System.Runtime.Serialization.DataMember]
        public string OutRefundNo
        {
            get { return outRefundNo; }
            set { outRefundNo = value; }
        }
        /// <summary>
        /// 支付平台退款流水号,X40
        /// </summary>
        private string refundId;
        [System.Runtime.Serialization.DataMember]
        public string RefundId
        {
            get { return refundId; }
            set { refundId = value; }
        }
        /// <summary>
        /// 返回的二进制图片，接口55011使用
        /// </summary>
        private byte[] rBytes;
        [System.Runtime.Serialization.DataMember]
        public byte[] RBytes
        {
            get { return rBytes; }
            set { rBytes = value; }
        }
        /// <summary>
        /// 返回的二维码数据原文，接口55012使用
        /// </summary>
        private string qrString;
        [System.Runtime.Serialization.DataMember]
        public string QrString
        {
            get { return qrString; }
            set { qrString = value; }
        }


        /// <summary>
        /// Same as the other response's constructor: RBytes already starts null, so null means no
        /// image was attached.
        /// </summary>
        public PosO2OResponse2()
        {
            RBytes = null;
        }
    }

    /// <summary>
    /// Plain public fields with no serialization attributes. A field-reading serializer uses these
    /// exact names, promotion and other1 through other10, as keys. None of them is checked or typed
    /// beyond string.
    /// </summary>
    public class AddtionData
    {
        public string promotion;
        public string other1;
        public string other2;
        public string other3;
        public string other4;
        public string other5;
        public string other6;
        public string other7;
        public string other8;
        public string other9;
        public string other10;
    }

    /// <summary>
    /// Groups the settings for one payment call: endpoint url, signing key, seller account, order
    /// subject, log path and merchant number. Several fields match PosO2ORequest_Base members by
    /// description: key and Key_o2o, seller and Seller, log and LogPath, merchant and Mch_Id.
    /// </summary>
    public class MobilePayConfig
    {
        /// <summary>
        /// 调用的外部的支付接口（支付宝、微信、银联、后台POS支付）
        /// </summary>
        public string payChannel;

        public string url;//调用支付（c#）时请求的地址

        public string key;//调用支付（c#）签名 key 值

        public string seller;//卖家支付宝账号

        public string subject;//订单标题

        /// <summary>
        /// 日志
        /// </summary>
        public string log;//日志路径

        /// <summary>
        /// 支付管理平台分配的对应客户端的商户号
        /// </summary>
        public string merchant;
    }

    /// <summary>
    /// A goods record in which every value is a string, including the retail price and the
    /// quantity, so numeric checks fall to whoever parses them. isUsed is the only bool and starts
    /// false.
    /// </summary>
    public class RespDataWozf
    {
        /// <summary>
        /// spcode 系统自动分配的唯一 加上 校验位(必填)
        /// </summary>
        public string spcode;
        /// <summary>
        /// spbarcode 商品条码加校验位（必填）
        /// </summary>
        public string spbarcode;
        /// <summary>
        /// spname 商品名称(必填)
        /// </summary>
        public string spname;
        /// <summary>
        /// splm 编码(上传时指定)
        /// </summary>
        public string splm;
        /// <summary>
        /// splmmc 编码名称(上传时指定)
        /// </summary>
        public string splmmc;
        /// <summary>
        /// spsb 商品标识(上传时指定  0:直接商品 1:组合商品)
        /// </summary>
        public string spsb;
        /// <summary>
        /// lsdj 零售价格
        /// </summary>
        public string lsdj;
        /// <summary>
        /// quantity
        /// </summary>
        public string quantity;
        /// <summary>
        /// unit
        /// </summary>
        public string unit;
        /// <summary>
        /// obligate
        /// </summary>
        public string obligate;
        /// <summary>
        /// isUsed
        /// </summary>
        public bool isUsed;
    }

    /// <summary>
    /// One line of a goods list. GetPrivoLixGoodList deserializes a list of these from Attach,
    /// swaps goods_id for the code found for that barcode, and serializes the list back. It leaves
    /// quantity, goods_name and price as they were.
    /// </summary>
    public class ReqGoodsData
    {
        public string goods_id;
        public string quantity;

        public string goods_name;
        public string price;
    }
    /// <summary>
    /// Wraps a goods list together with a receipt id and a cost price. goods_detail starts null, so
    /// a caller creates the list before adding items.
    /// </summary>
    public class ReqGoodsData_CY
    {
        public List<ReqGoodsData> goods_detail;
        public string receipt_id;
        public string cost_price;
    }
     

    /// <summary>
    /// Device and signing data for a terminal. Every field is a string, including terminalType and
    /// the time stamp. signedKeys holds key material and is serialized like any other field.
    /// </summary>
    public class Terminal_Params
    {
        /// <summary>
        /// int当C端终端类型，终端类型枚举，已老APP 为准
        /// </summary>
        public string terminalType;

        /// <summary>
        /// 根据设备厂商约定规则计算的设备金丝签名
        /// </summary>
        public string signature;

        /// <summary>
        /// client侧通过协议获得的10001模块设备指纹，用于服务器鉴别token
        /// </summary>
        public string apdidToken;

        /// <summary>
        /// client侧获取的自研硬件特征，支付宝侧用于设备管理
        /// </summary>
        public string hardToken;

        /// <summary>
        /// 生成签名的时间戳，同时是销售端信息收集时间
        /// </summary>
        public string time;

        /// <summary>
        /// 默认SMAPP
        /// </summary>
        public string bizCode;

        /// <summary>
        /// 实名的店员标识
        /// </summary>
        public string bizTid;

        /// <summary>
        /// 设备厂商签名接入密钥
        /// </summary>
        public string signedKeys;
    }
    /// <summary>
    /// Four string fields making up one payment entry. Nothing here converts or validates them.
    /// </summary>
    public class payList
    {
        public string PayListData_code;


        public string PayListData_name;

        public string PayListData_je;

        public string PayListData_bz;
    }
    /// <summary>
    /// 转发必传的券节点数据
    /// </summary>
    public class VoucherItem
    {
        /// <summary>
        /// 券类型
        /// </summary>
        public string voucherType;
        /// <summary>
        /// 券名称
        /// </summary>
        public string voucherName;
        /// <summary>
        /// goodsCount, amount and coutributionAmount are int and default to 0. The remaining
        /// voucher fields are strings that default to null.
        /// </summary>
        public string goodsId;
        public string goodsName;
        public int goodsCount;
        public string promotionId;
        public int amount;
        public string contributionType;
        public string contributionName;
        public int coutributionAmount;
        public string addition;
    }
    /// <summary>
    /// 本地退银联单笔交易数组
    /// </summary>
    public class melnofenPayList
    {
        /// <summary>
        /// 平台账户号
        /// </summary>
        public string accountNo;
        /// <summary>
        /// 平台流水号
        /// </summary>
        public string id;
        /// <summary>
        /// 银行卡号
        /// </summary>
        public string cardNo;
        /// <summary>
        /// 授权码
        /// </summary>
        public string authCode;
        /// <summary>
        /// 批次号
        /// </summary>
        public string batchNo;
        /// <summary>
        /// 交易参考号
        /// </summary>
        public string serialNo;
        /// <summary>
        /// 卡类型
        /// </summary>
        public string cardType;
        /// <summary>
        /// 发卡方
        /// </summary>
        public string issueBank;
        /// <summary>
        /// 发卡行号
        /// </summary>
        public string issueNo;
        /// <summary>
        /// 系统参考号
        /// </summary>
        public string refNo;
        /// <summary>
        /// 计帐金额
        /// </summary>
        public string jzje;
        /// <summary>
        /// 券贴金额
        /// </summary>
        public string qdjfje;
        /// <summary>
        /// 实际计账金额
        /// </summary>
        public string actualRefundAmount;
        /// <summary>
        /// 门店优惠退款金额（优惠)计axort总和 shop
        /// </summary>
        public string preferentialRefundAmount_shop;
        /// <summary>
        /// 渠道优惠退款金额（优惠)计axort总和 channel
        /// </summary>
        public string preferentialRefundAmount_channel;
    }
    #region  新增 2020.09
    /// <summary>
    /// A request envelope with four string properties, turned to JSON by ToJson. The private fields
    /// are not emitted themselves; only the public properties are.
    /// </summary>
    public class MethodInput
    {
        private string appCode;
        /// <summary>
        /// 应用编码
        /// </summary>
        public string AppCode
        {
            get { return appCode; }
            set { appCode = value; }
        }

        private string ip;
        /// <summary>
        /// IP
        /// </summary>
        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }

        private string time;

        /// <summary>
        /// 时间
        /// </summary>
        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        private string input;

        /// <summary>
        /// 请求字符串
        /// </summary>
        public string Input
        {
            get { return input; }
            set { input = value; }
        }

        /// <summary>
        /// JavaScriptSerializer writes public properties under their names and keeps nulls. For
        /// example, an instance with only AppCode set to "A" produces JSON whose AppCode is "A" and
        /// whose Ip, Time and Input are null.
        /// </summary>
        public string ToJson()
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer.Serialize(this);
        }

    }

    /// <summary>
    /// The reply counterpart of MethodInput. It has the same AppCode, Ip and Time properties, plus
    /// ProcessTime, Result and ProcBack.
    /// </summary>
    public class MethodReturn
    {
        #region 以下和公共接口中的正常返回完全一致

        private string appCode;
        /// <summary>
        /// 应用编码
        /// </summary>
        public string AppCode
        {
            get { return appCode; }
            set { appCode = value; }
        }

        private string ip;
        /// <summary>
        /// IP
        /// </summary>
        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }

        private string time;

        /// <summary>
        /// 时间
        /// </summary>
        public string Time
        {
            get { return time; }
            set { time = value; }
        }


        private string processTime;

        /// <summary>
        /// 处理时间
        /// </summary>
        public string ProcessTime
        {
            get { return processTime; }
            set { processTime = value; }
        }
        /// <summary>
        /// An unset Result serializes as 0, so a reply built without assigning it reports 0.
        /// </summary>
        private int result;

        /// <summary>
        ///校验结果
        /// </summary>
        public int Result
        {
            get { return result; }
            set { result = value; }
        }
        private string procBack;

        /// <summary>
        /// 登录返回
        /// </summary>
        public string ProcBack
        {
            get { return procBack; }
            set { procBack = value; }
        }
        #endregion

        /// <summary>
        /// Serialized the same way as MethodInput.ToJson: Result appears as a JSON number, and the
        /// strings appear as strings or null.
        /// </summary>
        public string ToJson()
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer.Serialize(this);
        }
    }


    /// <summary>
    /// The property names are lowercase and the private fields capitalized, the reverse of most
    /// classes here. Because DataMember is on the properties, the wire names are the lowercase
    /// ones, such as channelId and authCode.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class InitRequest
    {
        /// <summary>
        /// 渠道类型，固定"1000000011"
        /// </summary>
        private string ChannelId;
        [System.Runtime.Serialization.DataMember]
        public string channelId
        {
            get { return ChannelId; }
            set { ChannelId = value; }
        }

        /// <summary>
        /// 商家ID，店铺ID
        /// </summary>
        private string ShopId;
        [System.Runtime.Serialization.DataMember]
        public string shopId
        {
            get { return ShopId; }
            set { ShopId = value; }
        }

        /// <summary>
        /// 收银机编号
        /// </summary>
        private string Sktno;
        [System.Runtime.Serialization.DataMember]
        public string sktno
        {
            get { return Sktno; }
            set { Sktno = value; }
        }

        /// <summary>
        /// PrivoLix系统，业务（扣款、退款、查询）流水号
        /// </summary>
        private string OutTradeNo;
        [System.Runtime.Serialization.DataMember]
        public string outTradeNo
        {
            get { return OutTradeNo; }
            set { OutTradeNo = value; }
        }

        /// <summary>
        /// 主扫条码，用户支付场景识别码
        /// </summary>
        private string AuthCode;
        [System.Runtime.Serialization.DataMember]
        public string authCode
        {
            get { return AuthCode; }
            set { AuthCode = value; }
        }
    }

    /// <summary>
    /// Two members are described as meaning success with "0000": rspCode and status. This class
    /// holds both but compares neither; that is left to its readers.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class InitResponse
    {

        /// <summary>
        /// 返回码，0000表示成功
        /// </summary>
        private string RspCode;
        [System.Runtime.Serialization.DataMember]
        public string rspCode
        {
            get { return RspCode; }
            set { RspCode = value; }
        }

        /// <summary>
        /// 状态:0000表示成功
        /// </summary>
        private string Status;
        [System.Runtime.Serialization.DataMember]
        public string status
        {
            get { return Status; }
            set { Status = value; }
        }

        /// <summary>
        /// 返回信息
        /// </summary>
        private string RspMessage;
        [System.Runtime.Serialization.DataMember]
        public string rspMessage
        {
            get { return RspMessage; }
            set { RspMessage = value; }
        }

        /// <summary>
        /// 门店编号
        /// </summary>
        private string ShopId;
        [System.Runtime.Serialization.DataMember]
        public string shopId
        {
            get { return ShopId; }
            set { ShopId = value; }
        }

        /// <summary>
        /// 收银机编号
        /// </summary>
        private string Sktno;
        [System.Runtime.Serialization.DataMember]
        public string sktno
        {
            get { return Sktno; }
            set { Sktno = value; }
        }


        /// <summary>
        /// 渠道类型
        /// </summary>
        private string ChannelId;
        [System.Runtime.Serialization.DataMember]
        public string channelId
        {
            get { return ChannelId; }
            set { ChannelId = value; }
        }

        /// <summary>
        /// PrivoLix系统，业务（扣款、退款、查询）流水号
        /// </summary>
        private string OutTradeNo;
        [System.Runtime.Serialization.DataMember]
        public string outTradeNo
        {
            get { return OutTradeNo; }
            set { OutTradeNo = value; }
        }

        /// <summary>
        /// 对支付宝或微信特殊字段的JSON转换： 
        /// 支付宝：
        /// {
        /// " doraemonTraceId": "",
        /// " authTraceId": "928964DDF9747DC78275E8682ECFEC26",
        ///  "trPlatform": "web",
        /// " actionName": "",
        ///  "deviceId": "of14cfc36d90eca8cf541f8e89e6374d",
        ///   "secondaryMerchantId": "",
        ///   "seq": "257",
        ///   "invokedTime": "1593495298176"
        ///  }
        /// 
        /// 微信公众号和APP支付唤醒 传一下字段
        /// {
        /// "prepay_id" :"fdfdfdfdfdfgdk"
        /// }
        /// </summary>
        private string PayParms;
        /// <summary>
        /// Channel-specific JSON is kept as a single string. This class neither parses nor checks
        /// its inner shape, which per the description differs by channel.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string payParms
        {
            get { return PayParms; }
            set { PayParms = value; }
        }
    }


    /// <summary>
    /// Only metaInfo has DataMember, so under DataContractSerializer this class serializes to that
    /// one member. appId, appKey, the key pair, signType and the other public fields are left out.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class FaceInitRequest
    {
        /// <summary>
        /// 调用支付宝。appId：是由蚂蚁官方分配的（此管理终端APPId）
        /// metaInfo.appName：应用名称, metaInfo.osVersion：操作系统版本, metaInfo.clientIp：客户端IP
        /// metaInfo.appVersion：应用版本, metaInfo.minAlipayVersion：支付宝最低版本, metaInfo.bizType：业务场景产品码
        /// metaInfo.product：产品标识, metaInfo.channelId：渠道标识, metaInfo.preDevice：设备标识, metaInfo.bizAppKey：业务APPKey
        /// 参考同一个项目下的demo包
        /// </summary>
        public String appId;


        /// <summary>
        /// 请求中财付通提供的appKey,长度为1个ASCII字符开头到64个ASCII字符的字符串
        /// </summary>
        public String appKey;

        /// <summary>
        /// 静默支付要继续等待支付时返回的 prepayId给APP或H5唤醒支付宝；
        /// </summary>
        public String partnerId;

        /// <summary>
        /// 扫脸初始化某些设备需要客户端信息报文
        /// 调用支付宝。appId：是由蚂蚁官方分配的（此管理终端APPId）
        /// metaInfo.appName：应用名称, metaInfo.osVersion：操作系统版本, metaInfo.clientIp：客户端IP
        /// metaInfo.appVersion：应用版本, metaInfo.minAlipayVersion：支付宝最低版本, metaInfo.bizType：业务场景产品码
        /// metaInfo.product：产品标识, metaInfo.channelId：渠道标识, metaInfo.preDevice：设备标识, metaInfo.bizAppKey：业务APPKey
        /// 参考同一个项目下的demo包
        /// </summary>
        private String MetaInfo;
        /// <summary>
        /// The property is lowercase and its private field capitalized, so the wire name is
        /// metaInfo.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String metaInfo
        {
            get { return MetaInfo; }
            set { MetaInfo = value; }
        }
        /// <summary>
        /// 私钥.
        /// </summary>
        public String privateKey;
        /// <summary>
        /// 公钥
        /// </summary>
        public String publicKey;

        /// <summary>
        /// 签名方式
        /// </summary>
        public String signType;
        /// <summary>
        /// 日志路径
        /// </summary>
        public String logPath;
        /// <summary>
        /// 收银机号
        /// </summary>
        public String sktno;
        /// <summary>
        /// app_auth_token
        /// </summary>
        public String appAuthToken;
    }
    /// <summary>
    /// Each value is reachable twice, as a public field and as a property whose name differs only
    /// in case: code and Code, msg and Msg, Result and result. Both forms share one storage, and
    /// the data contract serializes only the properties.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class FaceInitResponse
    {

        /// <summary>
        /// 返回码，0000表示成功
        /// </summary>
        public String code;
        [System.Runtime.Serialization.DataMember]
        public String Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// 状态:0000表示成功
        /// </summary>        
        public String msg;
        [System.Runtime.Serialization.DataMember]
        public String Msg
        {
            get { return msg; }
            set { msg = value; }
        }

        /// <summary>
        /// 返回信息
        /// </summary>
        public String Result;
        [System.Runtime.Serialization.DataMember]
        public String result
        {
            get { return Result; }
            set { Result = value; }
        }
    }
    #endregion
    #region 威发请求返回数据结构
    /// <summary>
    /// These five fields reappear with the same names at the end of PosO2ORequestWopay_Base, which
    /// adds charset, version, certificate, signature and service fields. The two classes are
    /// unrelated types, so one cannot be passed where the other is expected.
    /// </summary>
    public class PosO2ORequestPrivoLix_Base
    {
        /// <summary> 请求流水号, 32位安全随机数 </summary>
        public String requestId;

        /// <summary> 交易商户号 </summary>
        public String merchantId;

        /// <summary> 业务商户号 </summary>
        public String tradeMerchantId;

        /// <summary> 订单编号 </summary>
        public String orderId;

        /// <summary> 交易时间 </summary>
        public String orderTime;
    }
    /// <summary>
    /// status is a text code, SUCCESS or FAILED per its description, not a bool, so it is compared
    /// as a string. payType is also a short text code from the listed set.
    /// </summary>
    public class PosO2OResponsePrivoLix_Base
    {
        /// <summary>响应交易状态, SUCCESS 交易成功, FAILED 交易失败 </summary>
        public String status;

        /// <summary>响应状态码</summary>
        public String rspCode;

        /// <summary>响应信息</summary>
        public String rspMessage;

        /// <summary>威工生成的交易流水号 </summary>
        public String tradeNo;

        /// <summary>交易商户号 </summary>
        public String merchantId;

        /// <summary>订单编号 </summary>
        public String orderId;

        /// <summary>交易商户名称 </summary>
        public String merchantName;

        /// <summary> 支付方式, W01 微信, A01 支付宝, U01 银联二维码, U02 银联云闪付，X01 新零售，X02 用户账户余额 </summary>
        public String payType;

        /// <summary>威工用户账号或支持方式(例如微信openID,支付宝userId) </summary> 
        public String accountNo;

    }
    //返回数据-支付数据
    public class PosO2OResponsePrivoLix_Pay_Data : PosO2OResponsePrivoLix_Base
    {
        /// <summary> 交易时间 </summary>
        public String orderTime;

        /// <summary> 实际付款金额（包含支付方式优惠）</summary>
        public int payAmount;

        /// <summary>实际付款优惠总金额（包含支付方式优惠）</summary>
        public int preferentialAmount;

        /// <summary> 支付方交易成功的时间(唤醒模式下回传为空) </summary>
        public String payTime;

        /// <summary>实际付款优惠总金额（渠道方的优惠活动）</summary>
        public int preferentialAmount_QT;

        /// <summary>
        /// 二维码原文(当交易为用户扫商户码支付时返回) 
        /// </summary>
        public String qrString;
    }
    #endregion


    #region   威发
    /// <summary>
    /// Envelope shared by the pay, query, refund and cancel request types below. merchantSign and
    /// merchantCert are plain strings; nothing in this class computes or verifies them.
    /// </summary>
    public class PosO2ORequestWopay_Base
    {

        /// <summary>字符编码, UTF-8, GBK </summary>  
        public String charset;

        /// <summary>接口版本, V1.0 </summary>  
        public String version;

        /// <summary>商户证书</summary> 
        public String merchantCert;


        /// <summary>交易商户签名</summary> 
        public String merchantSign;

        /// <summary>签名方式, RSA, SM</summary> 
        public String signType;

        /// <summary>服务码(每个服务码对接不同的后台处理逻辑) </summary> 
        public String service;

        /// <summary>请求流水号, 32位安全随机数 </summary>
        public String requestId;

        /// <summary> 交易商户号 </summary>
        public String merchantId;

        /// <summary> 业务商户号 </summary>
        public String tradeMerchantId;

        /// <summary> 订单编号 </summary>
        public String orderId;

        /// <summary> 交易时间 </summary>
        public String orderTime;
    }
    /// <summary>
    /// 主扫，公众号，Native支付
    /// </summary>
    public class PosO2ORequestWopay_Pay : PosO2ORequestWopay_Base
    {
        /// <summary> 【主扫支付必传】支付完成后, 支付结果展示页面, 必须是 http:// 或https://, 端午商户不用传 </summary>

        public String pageReturnUrl;

        /// <summary>【主扫支付必传】 异步支付结果回调通知地址, 必须是 http:// 或https://, 50个字符</summary>

        public String offlineNotifyUrl;

        /// <summary>【任意支付必传】订单发起方的客户端IP, 15个字符</summary>

        public String clientIP;

        /// <summary>【公众号支付、Native支付必传】支付方用户账号(例如微信号等) </summary>

        public String purchaserId;

        /// <summary>【扫码支付必传】商户名称，商户名称去掉特殊字符 	</summary>

        public String merchantName;

        /// <summary>【任意支付必传】商户订单号 </summary>

        public String merchantOrderId;

        /// <summary>【任意支付必传】交易金额(分) </summary>

        public int totalAmount;

        /// <summary>【任意支付必传】货币种类(CNY) </summary>

        public String currency;

        /// <summary>【任意支付必传】订单有效期单位, 目前只支持(m-分钟)</summary>

        public String validUnit;

        /// <summary>【任意支付必传】订单有效期数量, 5分钟传5</summary>

        public int validNum;

        /// <summary>【微信Native支付建议传】商品展示页面 </summary>

        public String showUrl;

        /// <summary>【公众号支付必传】商品名称 </summary>

        public String productName;

        /// <summary>【任意支付必传】商品编号, 如果是购物车支付传特殊标识(CART)</summary>

        public String productId;

        /// <summary>【任意支付必传】商品描述 </summary>

        public String productDesc;

        /// <summary>【Native支付非必传】门店编号 </summary>

        public String storeId;

        /// <summary>【任意支付非必传（威工威发付款有则传)】扩展参数, 请求原样附带 </summary>
        public String backParam;
    }
    /// <summary>
    /// Adds no members. A query request is the base envelope alone, told apart by its type and by
    /// whatever service code the caller sets.
    /// </summary>
    public class PosO2ORequestWopay_Query : PosO2ORequestWopay_Base
    {
    }
    /// <summary>
    /// refundAmount is int and starts at 0, so a refund built without setting it carries a zero
    /// amount.
    /// </summary>
    public class PosO2ORequestWopay_Refund : PosO2ORequestWopay_Base
    {
        /// <summary>【任意支付退款必传】退款金额(分) </summary>
        public int refundAmount;

        /// <summary>【Native支付非必传】门店编号(与上送门店编码一致) </summary>
        public String storeId;
    }
    /// <summary>
    /// Like the query type, this adds nothing to the base envelope.
    /// </summary>
    public class PosO2ORequestWopay_Cancel : PosO2ORequestWopay_Base
    {

    }


    /// <summary>
    /// Per its description, status alone does not give the trade outcome; rspCode and rspMessage
    /// carry the detail, and rspCode is right-aligned text rather than a number.
    /// </summary>
    public class PosO2OResponseWopay_Base
    {

        /// <summary> 平台响应, UTF-8, GBK </summary>
        public String charset;

        /// <summary>平台版本号, V1.0 </summary>
        public String version;

        /// <summary> 威工证书</summary>
        public String serverCert;

        /// <summary>威工签名信息</summary> 
        public String serverSign;

        /// <summary>签名方式, RSA, SM </summary>
        public String signType;

        /// <summary> 服务码(每个服务码对接不同的后台处理逻辑) </summary>  
        public String service;

        /// <summary>返回结果, SUCCESS/FAIL, SUCCESS该值未能标示响应交易状态</summary>
        public String status;

        /// <summary>响应状态码, 右对齐 </summary>
        public String rspCode;

        /// <summary>响应信息</summary>
        public String rspMessage;

        /// <summary> 威工生成的流水号 </summary>
        public String tradeNo;

        /// <summary> 交易商户号 </summary>
        public String merchantId;

        /// <summary>订单编号 </summary>
        public String orderId;

        /// <summary> 交易商户名称 </summary>
        public String merchantName;

    }
    #endregion

}
