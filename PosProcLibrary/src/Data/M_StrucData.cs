/*
 * Holds the plain data-carrier classes that a point-of-sale payment layer passes around: a request
 * and a result type under the M_WX prefix, and a request and a response type under the ZFB prefix.
 * Apart from one public list field on ZFBResponse, each value sits in a private field behind a
 * public get/set property marked [DataMember]. DataContractSerializer therefore reads and writes
 * the values under the property names, and no member checks or converts a value. M_WXPayResult and
 * ZFBResponse create their lists in their constructors, and ZFBRequest adds a copy constructor.
 * The classes share no state and need no order of calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace PosProcLibrary.Data
{
    #region M_WXRequest 微信请求
    /// <summary>
    /// Request carrier for the M_WX calls. It mixes order fields with the refund-named fields, so a
    /// single instance can describe either a payment or a refund. No property checks which fields
    /// belong together, so the caller must fill the set each call needs.
    /// </summary>
    [DataContract]
    public class M_WXRequest
    {
        /// <summary>
        /// Order-side values are kept as strings and passed through untouched, including the time
        /// fields; their formats are never checked or parsed here.
        /// </summary>
        private string shopId;
        private string posId;
        private string desc;
        private string out_trade_no;
        private string auth_code;
        /// <summary>
        /// Unlike the string amounts in the other three classes, this fee is an int. An unset fee
        /// is therefore 0, not null, and it serializes as 0, so a missing amount looks the same as
        /// an explicit zero.
        /// </summary>
        private int total_Fee;
        private string attach;
        private string spbill_create_ip;
        private string time_start;
        private string time_expire;
        private string goods_tag;

        /// <summary>
        /// Fields named for refunds. refundFee is an int like total_Fee, so it also defaults to 0
        /// when a caller builds only a payment request.
        /// </summary>
        private string out_refund_no;
        private string transaction_id;
        private int refundFee;
        private string oldPosId;

        /// <summary>
        /// refund_id is declared apart from the other refund fields, but it is serialized and
        /// exposed exactly like them.
        /// </summary>
        private string refund_id;

        /// <summary>
        /// No [DataMember] here sets Name or Order, so each element is named after its property,
        /// such as "ShopId", and members are written in alphabetical order. Renaming a property
        /// changes the wire format that the other side must match.
        /// </summary>
        [DataMember]
        public string ShopId
        {
            set { shopId = value; }
            get { return shopId; }
        }
        [DataMember]
        public string PosId
        {
            set { posId = value; }
            get { return posId; }
        }
        [DataMember]
        public string Desc
        {
            set { desc = value; }
            get { return desc; }
        }
        [DataMember]
        public string Out_trade_no
        {
            set { out_trade_no = value; }
            get { return out_trade_no; }
        }
        [DataMember]
        public string Auth_code
        {
            set { auth_code = value; }
            get { return auth_code; }
        }
        /// <summary>
        /// The element name here is "Total_Fee", with a capital F. M_WXPayResult uses "Total_fee",
        /// and because DataContract element names are case-sensitive, serialized data of one class
        /// will not fill this member of the other.
        /// </summary>
        [DataMember]
        public int Total_Fee
        {
            set { total_Fee = value; }
            get { return total_Fee; }
        }
        [DataMember]
        public string Attach
        {
            set { attach = value; }
            get { return attach; }
        }
        [DataMember]
        public string Spbill_create_ip
        {
            set { spbill_create_ip = value; }
            get { return spbill_create_ip; }
        }
        [DataMember]
        public string Time_start
        {
            set { time_start = value; }
            get { return time_start; }
        }
        [DataMember]
        public string Time_expire
        {
            set { time_expire = value; }
            get { return time_expire; }
        }
        [DataMember]
        public string Goods_tag
        {
            set { goods_tag = value; }
            get { return goods_tag; }
        }
        [DataMember]
        public string Out_refund_no
        {
            set { out_refund_no = value; }
            get { return out_refund_no; }
        }
        [DataMember]
        public string Transaction_id
        {
            set { transaction_id = value; }
            get { return transaction_id; }
        }

        /// <summary>
        /// The serialized name is "RefundFee", with no underscore, unlike the underscore style of
        /// most other members in this class.
        /// </summary>
        [DataMember]
        public int RefundFee
        {
            set { refundFee = value; }
            get { return refundFee; }
        }
        [DataMember]
        public string OldPosId
        {
            set { oldPosId = value; }
            get { return oldPosId; }
        }
        /// <summary>
        /// The last settable member; like all the others it stores the value as given, null or
        /// empty included.
        /// </summary>
        [DataMember]
        public string Refund_id
        {
            set { refund_id = value; }
            get { return refund_id; }
        }

    }
    #endregion
    #region M_WXPayResult 短刷付款响应
    /// <summary>
    /// Result carrier whose scalar values are all strings, amounts and counts included, so callers
    /// must parse them before doing arithmetic. The lists hold the repeated refund entries
    /// separately from the single-value refund fields above them.
    /// </summary>
    [DataContract]
    public class M_WXPayResult
    {
        /// <summary>
        /// Every scalar field starts as null. Only the six list fields get a value in the
        /// constructor.
        /// </summary>
        private string return_code;
        private string error;
        private string return_msg;
        private string appid;
        private string mch_id;
        private string sub_mch_id;
        private string device_info;
        private string nonce_str;
        private string sign;
        private string result_code;
        private string err_code;
        private string err_code_des;
        private string openid;
        private string is_subscribe;
        private string trade_type;
        private string bank_type;
        /// <summary>
        /// Stored as a string even though M_WXRequest carries its amount as an int, so comparing a
        /// request with its result needs a conversion on one side.
        /// </summary>
        private string total_fee;
        private string coupon_fee;
        private string fee_type;
        private string transaction_id;
        private string out_trade_no;
        private string attach;
        private string time_end;
        private string trade_state;
        private string out_refund_no;
        private string refund_id;
        private string refund_channel;
        private string refund_fee;
        private string coupon_refund_fee;
        private string refund_count;
        /// <summary>
        /// Six parallel-looking lists for repeated refund data. Nothing in this class keeps their
        /// lengths equal or ties an index in one list to the same index in another; any pairing is
        /// up to the code that fills them.
        /// </summary>
        private List<string> out_refund_nos;
        private List<string> refund_channels;
        private List<string> refund_fees;
        private List<string> refund_ids;
        private List<string> coupon_refund_fees;
        private List<string> refund_status;
        /// <summary>
        /// SUCCESS/FAIL
        /// 此字段是通信标识，表示接口层是否成功，非trade_state,trade_state才是交易状态标识
        /// </summary>
        [DataMember]
        public string Return_code
        {
            set { return_code = value; }
            get { return return_code; }
        }
        /// <summary>
        /// 此字段是return_code 不为SUCCESS 时才会返回错误原因
        /// </summary>
        [DataMember]
        public string Error
        {
            // Set independently of Return_code and Return_msg; nothing here keeps the three values
            // consistent.
            set { error = value; }
            get { return error; }
        }
        /// <summary>
        /// 返回信息，如非空，为错误原因
        /// </summary>
        [DataMember]
        public string Return_msg
        {
            set { return_msg = value; }
            get { return return_msg; }
        }
        /// <summary>
        /// 微信分配的公众账号ID
        /// </summary>

        [DataMember]
        public string Appid
        {
            set { appid = value; }
            get { return appid; }
        }
        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        [DataMember]
        public string Mch_id
        {
            set { mch_id = value; }
            get { return mch_id; }
        }
        /// <summary>
        /// 微信支付分配的子商户号 服务商模式下才有此项
        /// </summary>
        [DataMember]
        public string Sub_mch_id
        {
            set { sub_mch_id = value; }
            get { return sub_mch_id; }
        }

        /// <summary>
        /// 自定义参数，可以为终端设备号(门店号或收银设备ID)，PC网页或公众号内支付可以传"WEB"
        /// </summary>
        [DataMember]
        public string Device_info
        {
            set { device_info = value; }
            get { return device_info; }
        }

        /// <summary>
        /// 随机字符串
        /// </summary>
        [DataMember]
        public string Nonce_str
        {
            set { nonce_str = value; }
            get { return nonce_str; }
        }

        /// <summary>
        /// 签名
        /// </summary>
        [DataMember]
        public string Sign
        {
            set { sign = value; }
            get { return sign; }
        }
        /// <summary>
        /// 业务结果 SUCCESS/FAIL
        /// 注意：此处SUCCESS/FAIL仅表示业务处理上是否成功,以及接口调用是否成功,不表示交易状态,交易状态以trade_state为准
        /// </summary>
        [DataMember]
        public string Result_code
        {
            set { result_code = value; }
            get { return result_code; }
        }
        /// <summary>
        /// 错误代码
        /// </summary>
        [DataMember]
        public string Err_code
        {
            set { err_code = value; }
            get { return err_code; }
        }
        /// <summary>
        /// 错误代码描述
        /// </summary>
        [DataMember]
        public string Err_code_des
        {
            set { err_code_des = value; }
            get { return err_code_des; }
        }


        /// <summary>
        /// 用户标识
        /// </summary>
        [DataMember]
        public string Openid
        {
            set { openid = value; }
            get { return openid; }
        }
        /// <summary>
        /// 是否关注公众账号 Y-关注，N-未关注,仅在公众账号类型支付有效
        /// </summary>
        [DataMember]
        public string Is_subscribe
        {
            set { is_subscribe = value; }
            get { return is_subscribe; }
        }
        /// <summary>
        /// 调用接口提交的交易类型，取值如下：JSAPI，NATIVE，APP， MICROPAY
        /// </summary>
        [DataMember]
        public string Trade_type
        {
            set { trade_type = value; }
            get { return trade_type; }
        }
        /// <summary>
        /// 银行类型，采用字符串类型的银行标识
        /// </summary>
        [DataMember]
        public string Bank_type
        {
            set { bank_type = value; }
            get { return bank_type; }
        }
        /// <summary>
        /// 标价金额
        /// </summary>
        [DataMember]
        public string Total_fee
        {
            set { total_fee = value; }
            get { return total_fee; }
        }
        /// <summary>
        /// 代金券或立减优惠金额<=订单总金额，订单总金额-代金券或立减优惠金额=现金支付金额
        /// </summary>
        [DataMember]
        public string Coupon_fee
        {
            set { coupon_fee = value; }
            get { return coupon_fee; }
        }
        /// <summary>
        /// 货币类型，符合ISO4217标准的三位字母代码，默认人民币：CNY
        /// </summary>
        [DataMember]
        public string Fee_type
        {
            set { fee_type = value; }
            get { return fee_type; }
        }
        /// <summary>
        /// 微信支付订单号
        /// </summary>
        [DataMember]
        public string Transaction_id
        {
            set { transaction_id = value; }
            get { return transaction_id; }
        }
        /// <summary>
        /// 商户系统的订单号，与请求一致
        /// </summary>
        [DataMember]
        public string Out_trade_no
        {
            set { out_trade_no = value; }
            get { return out_trade_no; }
        }
        /// <summary>
        /// 商家数据包，原样返回
        /// </summary>
        [DataMember]
        public string Attach
        {
            set { attach = value; }
            get { return attach; }
        }
        /// <summary>
        /// 支付完成时间
        /// </summary>
        [DataMember]
        public string Time_end
        {
            set { time_end = value; }
            get { return time_end; }
        }
        /// <summary>
        /// 交易状态
        /// SUCCESS—支付成功
        /// REFUND—转入退款
        /// NOTPAY—未支付
        /// CLOSED—已关闭
        /// REVOKED—已撤销(刷卡支付)
        /// USERPAYING--用户支付中
        /// NOPAY--未支付(输入密码或确认支付超时)
        /// PAYERROR--支付失败(其他原因，如银行返回失败)
        ///  </summary>
        [DataMember]
        public string Trade_state
        {
            set { trade_state = value; }
            get { return trade_state; }
        }
        [DataMember]
        public string Out_refund_no
        {
            set { out_refund_no = value; }
            get { return out_refund_no; }
        }
        [DataMember]
        public string Refund_id
        {
            set { refund_id = value; }
            get { return refund_id; }
        }

        [DataMember]
        public string Refund_channel
        {
            set { refund_channel = value; }
            get { return refund_channel; }
        }
        [DataMember]
        public string Refund_fee
        {
            set { refund_fee = value; }
            get { return refund_fee; }
        }
        [DataMember]
        public string Coupon_refund_fee
        {
            set { coupon_refund_fee = value; }
            get { return coupon_refund_fee; }
        }
        /// <summary>
        /// Refund_count is a string and is never checked against the lists. A value of "2" can sit
        /// beside a Refund_fees list with any number of entries.
        /// </summary>
        [DataMember]
        public string Refund_count
        {
            set { refund_count = value; }
            get { return refund_count; }
        }
        /// <summary>
        /// The setter accepts null, which replaces the list created in the constructor. Code that
        /// then calls Out_refund_nos.Add would throw a NullReferenceException.
        /// </summary>
        [DataMember]
        public List<string> Out_refund_nos
        {
            set { out_refund_nos = value; }
            get { return out_refund_nos; }
        }
        [DataMember]
        public List<string> Refund_channels
        {
            set { refund_channels = value; }
            get { return refund_channels; }
        }
        [DataMember]
        public List<string> Refund_fees
        {
            set { refund_fees = value; }
            get { return refund_fees; }
        }
        [DataMember]
        public List<string> Refund_ids
        {
            set { refund_ids = value; }
            get { return refund_ids; }
        }
        [DataMember]
        public List<string> Coupon_refund_fees
        {
            set { coupon_refund_fees = value; }
            get { return coupon_refund_fees; }
        }
        [DataMember]
        public List<string> Refund_status
        {
            set { refund_status = value; }
            get { return refund_status; }
        }

        /// <summary>
        /// Creates all six lists so that code building a result in memory can append refund entries
        /// without null checks. DataContractSerializer does not run constructors when it
        /// deserializes, so on that path the lists hold what the payload supplied and stay null if
        /// an element is absent.
        /// </summary>
        public M_WXPayResult()
        {
            // Assignment goes through the property setters, which simply store the new list in the
            // backing fields.
            Out_refund_nos = new List<string>();
            Refund_ids = new List<string>();
            Refund_channels = new List<string>();
            Refund_fees = new List<string>();

            Coupon_refund_fees = new List<string>();
            Refund_status = new List<string>();
        }
    }
    #endregion

    #region ZFBResponse 支付宝响应
    /// <summary>
    /// Carries both attributes. DataContractSerializer follows [DataContract] and the [DataMember]
    /// members. A formatter that honours [Serializable] instead writes all fields, private ones
    /// included, so ChannelItem must also be serializable on that path.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ZFBResponse
    {
        private string out_trade_no;  //订单号
        private string trade_no;      //支付宝交易号
        private string result;        //交易结果
        private string buyer_logon_id;   //买家支付宝账号
        private string buyer_user_id;   //买家支付宝账号对应的支付宝唯一用户号
        private string result_code;     //支付结果码
        private string return_sign;     //签名
        private string error;           //异常码（标识业务是否处理成功）
        private string detail_error_des;//异常详细描述
        private string trade_status;    // 交易状态
        private string partner;         //商户号
        private string retry_flag;      //支付是否重试
        private string display_message; //人可读的付款结果描述


        /// <summary>
        /// Fund-change flag as a string; nothing here derives it from fundList or compares it with
        /// fundList.
        /// </summary>
        private string fund_change;   //资金渠道是否有变化
        /// <summary>
        /// A public field, not a property, so its element name is "fundList" in lower camel case.
        /// With IsRequired = true, DataContractSerializer throws a SerializationException on
        /// deserialization when that element is missing, even if the list would be empty.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ChannelItem> fundList; //资金渠道明细


        private string qrstring;  //动态码
        private string bigurl;    //二维码大图url
        private string smallurl;  //二维码小图url
        private string url;       //30分钟直连短串，使用URL或二维码方式直接拉起支付宝
        private string voucher_type;
        private string fund_bill_list; //支付渠道列表
        /// <summary>
        /// Kept as a string and never recomputed from fundList or fund_bill_list, so any agreement
        /// between the total and the channel entries depends on whoever sets them.
        /// </summary>
        private string total_fee;    //支付的所有款项综合（等于所有渠道加总）

        /// <summary>
        /// Same pattern as the other classes: element names come from the property names, and the
        /// default alphabetical member order applies.
        /// </summary>
        [DataMember]
        public string Out_trade_no
        {
            set { out_trade_no = value; }
            get { return out_trade_no; }
        }
        [DataMember]
        public string Trade_no
        {
            set { trade_no = value; }
            get { return trade_no; }
        }
        [DataMember]
        public string Result
        {
            set { result = value; }
            get { return result; }
        }
        [DataMember]
        public string Buyer_logon_id
        {
            set { buyer_logon_id = value; }
            get { return buyer_logon_id; }
        }
        [DataMember]
        public string Buyer_user_id
        {
            set { buyer_user_id = value; }
            get { return buyer_user_id; }
        }
        [DataMember]
        public string Result_code
        {
            set { result_code = value; }
            get { return result_code; }
        }
        [DataMember]
        public string Return_sign
        {
            set { return_sign = value; }
            get { return return_sign; }
        }
        [DataMember]
        public string Error
        {
            set { error = value; }
            get { return error; }
        }
        [DataMember]
        public string Detail_error_des
        {
            set { detail_error_des = value; }
            get { return detail_error_des; }
        }
        [DataMember]
        public string Trade_status
        {
            set { trade_status = value; }
            get { return trade_status; }
        }
        [DataMember]
        public string Partner
        {
            set { partner = value; }
            get { return partner; }
        }
        [DataMember]
        public string Retry_flag
        {
            set { retry_flag = value; }
            get { return retry_flag; }
        }
        [DataMember]
        public string Display_message
        {
            set { display_message = value; }
            get { return display_message; }
        }

        [DataMember]
        public string Fund_change
        {
            set { fund_change = value; }
            get { return fund_change; }
        }

        [DataMember]
        public string Qrstring
        {
            set { qrstring = value; }
            get { return qrstring; }
        }

        [DataMember]
        public string Bigurl
        {
            set { bigurl = value; }
            get { return bigurl; }
        }
        [DataMember]
        public string Smallurl
        {
            set { smallurl = value; }
            get { return smallurl; }
        }
        [DataMember]
        public string Url
        {
            set { url = value; }
            get { return url; }
        }
        [DataMember]
        public string Voucher_type
        {
            set { voucher_type = value; }
            get { return voucher_type; }
        }
        [DataMember]
        public string Fund_bill_list
        {
            set { fund_bill_list = value; }
            get { return fund_bill_list; }
        }
        [DataMember]
        public string Total_fee
        {
            set { total_fee = value; }
            get { return total_fee; }
        }

        /// <summary>
        /// Creates fundList so Add works on objects built with new. After DataContractSerializer
        /// deserialization this constructor is skipped, and fundList comes from the required
        /// "fundList" element instead.
        /// </summary>
        public ZFBResponse()
        {
            fundList = new List<ChannelItem>();
        }
        /// <summary>
        /// Appends one channel entry to the public fundList field. Duplicates and null entries are
        /// accepted, because List&lt;T&gt;.Add stores whatever it is given.
        /// </summary>
        public void Add(ChannelItem obj)
        {
            // Uses the field directly. If a caller has assigned null to fundList, this line throws
            // a NullReferenceException.
            fundList.Add(obj);
        }
    }
    #endregion
    #region ZFBRequest 支付宝请求
    /// <summary>
    /// Request carrier for the ZFB calls. Amounts such as Refund_amount and Total_fee are strings
    /// passed through as given, while Dynamic_id_type is the only int.
    /// </summary>
    [DataContract]
    public class ZFBRequest
    {
        private string out_trade_no;
        private string trade_no;
        private string out_request_no;
        /// <summary>
        /// The refund amount is free text here; no format or range is enforced, so "0", "" or a
        /// negative value pass through unchanged.
        /// </summary>
        private string refund_amount;
        private string refund_reason;
        private string total_fee;
        private string body;

        private string operator_id;  //操作员id
        /// <summary>
        /// As an int this defaults to 0, so a request that never sets it serializes as 0, the same
        /// value as an explicit choice of 0.
        /// </summary>
        private int dynamic_id_type; //动态ID类型  0：bar_code 1：wav
        private string dynamic_id;    //条码信息或者语音口令
        private string terminal_id;  //商户入驻时，蚂蚁金服生成的90后8位数字的设备号
        private string store_id;    //业务标识 必填 （门店码识别）

        /// <summary>
        /// Every settable member accepts null and empty strings, and the copy constructor below
        /// relies on unset members being null.
        /// </summary>
        [DataMember]
        public string Out_trade_no
        {
            set { out_trade_no = value; }
            get { return out_trade_no; }
        }
        [DataMember]
        public string Trade_no
        {
            set { trade_no = value; }
            get { return trade_no; }
        }
        [DataMember]
        public string Out_request_no
        {
            set { out_request_no = value; }
            get { return out_request_no; }
        }
        [DataMember]
        public string Refund_amount
        {
            set { refund_amount = value; }
            get { return refund_amount; }
        }
        [DataMember]
        public string Refund_reason
        {
            set { refund_reason = value; }
            get { return refund_reason; }
        }
        [DataMember]
        public string Total_fee
        {
            set { total_fee = value; }
            get { return total_fee; }
        }
        [DataMember]
        public string Body
        {
            set { body = value; }
            get { return body; }
        }

        [DataMember]
        public string Operator_id
        {
            set { operator_id = value; }
            get { return operator_id; }
        }
        [DataMember]
        public int Dynamic_id_type
        {
            set { dynamic_id_type = value; }
            get { return dynamic_id_type; }
        }
        /// <summary>
        /// 条码信息或者语音口令
        /// </summary>
        [DataMember]
        public string Dynamic_id
        {
            set { dynamic_id = value; }
            get { return dynamic_id; }
        }
        [DataMember]
        public string Terminal_id
        {
            set { terminal_id = value; }
            get { return terminal_id; }
        }
        [DataMember]
        public string Store_id
        {
            set { store_id = value; }
            get { return store_id; }
        }

        /// <summary>
        /// Declaring the copy constructor removes the compiler's implicit parameterless one, so
        /// this empty constructor keeps new ZFBRequest() and object initializers working.
        /// </summary>
        public ZFBRequest() { }
        /// <summary>
        /// Builds a new request with the same values as zfbRequest_tmp. A null argument throws a
        /// NullReferenceException at the first property read. Every member is a string or an int,
        /// so the copy shares no mutable state with the source. Any new property must also be
        /// copied here, or copies will silently drop it.
        /// </summary>
        public ZFBRequest(ZFBRequest zfbRequest_tmp)
        {
            // The null checks do not change the result: the new object's fields already start as
            // null, so skipping null values leaves them null. For example, a source with
            // Out_trade_no "A1", a null Trade_no and a Dynamic_id_type of 1 gives a copy with
            // "A1", null and 1.
            if (zfbRequest_tmp.Out_trade_no != null)
            {
                this.Out_trade_no = zfbRequest_tmp.Out_trade_no;
            }
            if (zfbRequest_tmp.Trade_no != null)
            {
                this.Trade_no = zfbRequest_tmp.Trade_no;
            }
            if (zfbRequest_tmp.Out_request_no != null)
            {
                this.Out_request_no = zfbRequest_tmp.Out_request_no;
            }
            if (zfbRequest_tmp.Refund_amount != null)
            {
                this.Refund_amount = zfbRequest_tmp.Refund_amount;
            }
            if (zfbRequest_tmp.Refund_reason != null)
            {
                this.Refund_reason = zfbRequest_tmp.Refund_reason;
            }
            if (zfbRequest_tmp.Total_fee != null)
            {
                this.Total_fee = zfbRequest_tmp.Total_fee;
            }
            if (zfbRequest_tmp.Body != null)
            {
                this.Body = zfbRequest_tmp.Body;
            }
            if (zfbRequest_tmp.Operator_id != null)
            {
                this.Operator_id = zfbRequest_tmp.Operator_id;
            }

            // Copied without a check because an int cannot be null. A source value of 0 is
            // therefore carried over as 0.
            this.Dynamic_id_type = zfbRequest_tmp.Dynamic_id_type;
            if (zfbRequest_tmp.Dynamic_id != null)
            {
                this.Dynamic_id = zfbRequest_tmp.Dynamic_id;
            }
            if (zfbRequest_tmp.Terminal_id != null)
            {
                this.Terminal_id = zfbRequest_tmp.Terminal_id;
            }
            if (zfbRequest_tmp.Store_id != null)
            {
                // Store_id is the last member copied. After this line, every serialized member of
                // the source has been carried over.
                this.Store_id = zfbRequest_tmp.Store_id;
            }


        }
    }
    #endregion
}
